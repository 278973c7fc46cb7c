/*
 * Declares request method kinds and a data shape; Invalid, at 0, is Method's default.
 */
namespace calvaVan.Net
{
    public enum Method
    {
        Invalid,
        Get,
        Put,
        Post,
        Delete,
        Head,
        Options,
        Trace,
        Upload
    }

    public enum DataType
    {
        ScoLar,

        Multi,
    }
}
