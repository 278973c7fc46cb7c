/*
 * Names the three edit operations: paste, undo and redo.
 */
namespace calvaVan
{
    /// <summary>編集系操作タイプ</summary>
    public enum EditMode
    {
        Paste, Undo, Redo
    }
}
