/*
 * Runs a one-shot HTTP server on a loopback port that answers with the given status and body. It
 * fetches that reply through WebRequest, taking the response from the WebException when the status
 * is non-2xx, and hands it to the handler. It returns only after the server side has finished.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using PrilaRen.Drivers.Helpers;
using PrilaRen.Drivers.Logic;

namespace PrilaRen.Drivers.Tests
{
    /// <summary>
    /// Hands a handler a real HttpWebResponse, as a caller of the library would get it from the
    /// service: a non-2xx reply arrives as WebException.Response.
    /// </summary>
    internal static class ReplyServer
    {
        public static Result Send(FiscalizationResponseProcessor handler, HttpStatusCode status, string body, string destFileName)
        {
            // Binding to port 0 lets the system pick a free port; the probe is stopped so that the
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // Accepts exactly one request, and starts before the client call because
                // GetResponse blocks until the reply arrives.
                var serving = listener.GetContextAsync().ContinueWith(task =>
                {
                    var reply = task.Result.Response;
                    var bytes = Encoding.UTF8.GetBytes(body);
                    reply.StatusCode = (int)status;
                    reply.OutputStream.Write(bytes, 0, bytes.Length);
                    reply.Close();
                });

                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)WebRequest.Create($"http://127.0.0.1:{port}/").GetResponse();
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    response = (HttpWebResponse)ex.Response;
                }

                using (response)
                {
                    var result = handler(response, destFileName);
                    // Waiting surfaces any exception from the serving task and keeps the listener
                    // from being disposed while it is still replying.
                    serving.Wait();
                    return result;
                }
            }
        }
    }
}
