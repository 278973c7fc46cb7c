/*
 * Lists identifiers of drop-down menu entries, valued 0 through 12 in declaration order.
 */
namespace calvaVan.Items
{
    enum DropDownItem
    {
        DirectoryOpen,
        Foldering,
        RandomView,
        EncodeView,
        FavoriteItems,
        AutoDuration,
        RollBack,
        GenerateHtml,
        GenerateDummy,
        DirectoryClean,
        GenerateTVDB,
        GenerateTVDBFromLocal,
        GenerateTVDBFromIndex
    }
}
