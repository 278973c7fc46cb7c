namespace calvaVan.Items
{
    /// <summary>
    /// 番組ごとの件数と合計サイズ
    /// </summary>
    public class ProgramInfo
    {
        public string Program { get; }

        public string Tag { get; }

        /// <summary>
        /// 合計サイズ (バイト)
        /// </summary>
        public long TotalLength { get; set; }

        public int Count { get; set; }

        public ProgramInfo(string program, string tag, int count)
        {
            Program = program;
            Tag = tag;
            Count = count;
        }
    }
}
