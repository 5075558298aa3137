using System;
using System.Net;
using System.Text;

namespace UIComponents.HelperClasses
{
    /// <summary>
    /// What ServerRequest got back from the server: the transport status, the HTTP status and the
    /// body as sent.
    /// </summary>
    public class RequestResponse
    {
        public WebExceptionStatus Status { get; set; }
        public string StatusMessage { get; set; }
        public Exception Error { get; set; }
        public HttpStatusCode? StatusCode { get; set; }
        public string StatusCodeDescription { get; set; }
        public string ContentType { get; set; }
        public byte[] Contents { get; set; }
        public TimeSpan TimeTaken { get; set; }

        /// <summary>
        /// The contents read as UTF-8 text; null when nothing came back.
        /// </summary>
        public string Body => Contents == null ? null : Encoding.UTF8.GetString(Contents);
    }
}
