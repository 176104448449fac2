using System.Net;
using PrilaRen.Drivers.Helpers;

namespace PrilaRen.Drivers.Logic
{
    /// <summary>
    /// Signature every public Process method of FiscalizationResponseHandler matches, so callers can
    /// choose a handler per operation.
    /// </summary>
    public delegate Result FiscalizationResponseProcessor(HttpWebResponse response, string destFileName);
}
