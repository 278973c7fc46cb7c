/*
 * Names eight request methods, the seven HTTP verbs plus Upload, valued 0 through 7.
 */
namespace calvaVan.Net
{
    public enum Methods
    {
        Get, Put, Post, Delete, Head, Options, Trace, Upload
    }
}
