using System.Collections.Generic;
using System.Net;

namespace PrilaRen.Drivers.Helpers
{
    /// <summary>
    /// What a handler hands back besides the file: whether the call counts as a success, the raw
    /// body for callers that need more than the XML, and the messages meant for the user.
    /// </summary>
    public class Result
    {
        public Result(HttpWebResponse response)
        {
            StatusCode = response.StatusCode;
        }

        /// <summary>
        /// Kept apart from Success, since a 200 reply that cannot be parsed is still a failure.
        /// </summary>
        public HttpStatusCode StatusCode { get; }
        public bool Success { get; set; }
        public string OutputString { get; set; }
        public List<string> Messages { get; } = new List<string>();
    }
}
