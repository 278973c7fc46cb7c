namespace calvaVan.Common.Data
{
    /// <summary>
    /// ストリームのプロパティ (名前と値)
    /// </summary>
    public class StreamProperty
    {
        public string Name { get; }

        public string Value { get; }

        public StreamProperty(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
