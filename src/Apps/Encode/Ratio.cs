namespace calvaVan.Apps.Encode
{
    /// <summary>
    /// 縦横比 ("16:9")
    /// </summary>
    public class Ratio
    {
        private readonly int _width;
        private readonly int _height;

        public Ratio(int width, int height)
        {
            _width = width;
            _height = height;
        }

        public override string ToString() => $"{_width}:{_height}";
    }
}
