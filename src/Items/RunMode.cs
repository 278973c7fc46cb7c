/*
 * Two-valued flags enum where Single is 0 and CommandLine is 1.
 */
namespace calvaVan.Items
{
    [System.Flags]
    public enum RunMode
    {
        Single,
        CommandLine
    }
}
