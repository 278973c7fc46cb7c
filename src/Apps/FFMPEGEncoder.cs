/*
 * Holds one codec entry read from ffmpeg's codec list: its flags field, its name and the
 * description text.
 */
namespace calvaVan.Apps
{
    public class FFMPEGEncoder
    {
        #region Constructors
        public FFMPEGEncoder() { }

        public FFMPEGEncoder(string type, string name, string sumally)
        {
            Type = type;
            Name = name;
            Sumally = sumally;
        }
        #endregion

        public string Type { get; }
        public string Name { get; }
        public string Sumally { get; }
        /// <summary>
        /// No constructor in this class sets this property.
        /// </summary>
        public string Encoders { get; }

        public override string ToString()
        {
            return Type + " : " + Name + " => " + Sumally;
        }
    }

}
