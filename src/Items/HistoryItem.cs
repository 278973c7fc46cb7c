namespace calvaVan.Items
{
    /// <summary>
    /// 履歴の1件
    /// </summary>
    public class HistoryItem<T>
    {
        public int Index { get; }

        public T Value { get; }

        public HistoryItem(int index, T value)
        {
            Index = index;
            Value = value;
        }
    }
}
