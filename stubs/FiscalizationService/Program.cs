// A plain stand-in for the fiscalization web service, which cannot be had here: it answers each
// request with a reply stored in a folder, so the library can be run against real HTTP replies.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace PrilaRen.Stubs.FiscalizationService
{
    public static class Program
    {
        /// <summary>
        /// Usage: FiscalizationService folder [port]. A request for /NAME gets NAME.json from the
        /// folder, read on each request so a reply can be edited while the stand-in runs.
        /// </summary>
        public static void Main(string[] args)
        {
            var folder = args[0];
            var port = args.Length > 1 ? int.Parse(args[1]) : 5080;

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                Console.WriteLine($"Listening on http://127.0.0.1:{port}/");

                while (true)
                {
                    var context = listener.GetContext();
                    var name = context.Request.Url.AbsolutePath.TrimStart('/');
                    var fileName = Path.Combine(folder, name + ".json");
                    string body;
                    if (File.Exists(fileName))
                    {
                        body = File.ReadAllText(fileName);
                    }
                    else
                    {
                        // The shape that the library's error path reads.
                        context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                        body = $"{{\"Message\":\"No reply stored for /{name}\",\"TraceId\":\"{Guid.NewGuid()}\"}}";
                    }

                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }
        }
    }
}
