namespace calvaVan.Apps.Encode
{
    public class FFMpegGPU: FFMpegCpu
    {
        /// <summary>
        /// The base constructor runs first, so all format strings and the audio come from
        /// FFMpegCpu.
        /// </summary>
        public FFMpegGPU(bool audioCopy = false) :
            base(audioCopy)
        {
            _selectedCodec = "h264_nvenc";
            _additional = null;
        }
    }
}
