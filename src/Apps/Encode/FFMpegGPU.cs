namespace calvaVan.Apps.Encode
{
    public class FFMpegGPU: FFMpegCpu
    {
        /// <summary>
        /// The base constructor runs first with audioCopy false, so all format strings and AAC
        /// audio come from FFMpegCpu.
        /// </summary>
        public FFMpegGPU() :
            base()
        {
            _selectedCodec = "h264_nvenc";
            _additional = null;
        }
    }
}
