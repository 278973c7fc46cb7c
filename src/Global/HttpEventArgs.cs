/*
 * Progress event data carrying an HTTP request message and status code, initialized to an empty
 * request and Continue.
 */
using System.Net.Http;
using System.Net;

namespace calvaVan.Global {
    public class HttpEventArgs : ProgressEventArgs {
        public HttpEventArgs() { }

        public HttpRequestMessage RequestMessage { get; set; } = new HttpRequestMessage();
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.Continue;
    }
}
