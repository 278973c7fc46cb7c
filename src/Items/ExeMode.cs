/*
 * Two-valued flags enum where No is 0 and Yes is 1.
 */
namespace calvaVan.Items
{
    [System.Flags]
    public enum ExeMode
    {
        No,
        Yes
    }
}
