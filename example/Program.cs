using System;
using System.Collections.Generic;
using System.Net;
using PrilaRen.Drivers.Helpers;
using PrilaRen.Drivers.Logic;

namespace PrilaRen.Drivers.Example
{
    public static class Program
    {
        /// <summary>
        /// Usage: Example operation url file.xml. Requests the url and hands the reply to the
        /// handler of that operation, as a caller of the library does.
        /// </summary>
        public static int Main(string[] args)
        {
            var handlers = new Dictionary<string, FiscalizationResponseProcessor>
            {
                ["inbox"] = FiscalizationResponseHandler.ProcessInboxResponse,
                ["outbox"] = FiscalizationResponseHandler.ProcessOutboxResponse,
                ["markpaid"] = FiscalizationResponseHandler.ProcessMarkPaidResponse,
                ["reject"] = FiscalizationResponseHandler.ProcessRejectResponse,
                ["ereporting"] = FiscalizationResponseHandler.ProcessEReportingResponse
            };
            if (args.Length < 3 || !handlers.TryGetValue(args[0], out var handler))
            {
                Console.WriteLine("usage: Example inbox|outbox|markpaid|reject|ereporting <url> <file.xml>");
                return 2;
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)WebRequest.Create(args[1]).GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // A non-2xx reply still carries the body that the handler's error path reads.
                response = (HttpWebResponse)ex.Response;
            }

            using (response)
            {
                var result = handler(response, args[2]);
                Console.WriteLine($"Success {result.Success}");
                foreach (var message in result.Messages)
                {
                    Console.WriteLine(message);
                }
                return result.Success ? 0 : 1;
            }
        }
    }
}
