/*
 * Runs each handler against a real HTTP reply from ReplyServer, then reads back the XML it wrote
 * and checks both that file and the Result's Success and Messages. The tests cover the success
 * replies of all five operations, a non-2xx reply with a JSON body and with plain text, and a 200
 * reply that cannot be parsed. The failure cases also check whether a file was left behind. xUnit
 * builds a new instance of the class for each test, so every test gets its own empty temporary
 * folder, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Serialization;
using PrilaRen.Drivers.Entities;
using PrilaRen.Drivers.Helpers;
using PrilaRen.Drivers.Logic;
using Xunit;

namespace PrilaRen.Drivers.Tests
{
    public class FiscalizationResponseHandlerTests : IDisposable
    {
        /// <summary>
        /// Created once per test instance, so files written by one test never show up in another.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            // Recursive delete, so the folder goes along with every XML file the test wrote into
            // it.
            Directory.Delete(folder, true);
        }

        private string FileIn(string name)
        {
            return Path.Combine(folder, name);
        }

        /// <summary>
        /// Deserializes with the type the test names rather than the type the handler wrote, so the
        /// mark-paid test can also read a success file as FiscalizationResponse.
        /// </summary>
        private static T Read<T>(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        [Fact]
        public void InboxWritesEachItemWithItsMessages()
        {
            var file = FileIn("inbox.xml");
            // Two items, where only the first carries Messages, which checks that order is kept
            // and that an item without messages still deserializes.
            var body = "[{\"ElectronicId\":11,\"SenderName\":\"Alpha\",\"Messages\":[{\"Status\":3,\"Message\":\"Received\"}]},"
                + "{\"ElectronicId\":12,\"SenderName\":\"Beta\"}]";

            var result = ReplyServer.Send(FiscalizationResponseHandler.ProcessInboxResponse, HttpStatusCode.OK, body, file);

            Assert.True(result.Success);
            Assert.Equal(new[] { "Fiscalization inbox retrieved successfully" }, result.Messages);
            var inbox = Read<FiscalizationInboxResponse>(file);
            Assert.Equal("ok", inbox.Status);
            Assert.Equal(new[] { 11, 12 }, inbox.Items.Select(item => item.ElectronicId));
            Assert.Equal(new[] { "Alpha", "Beta" }, inbox.Items.Select(item => item.SenderName));
            var message = Assert.Single(inbox.Items[0].Messages);
            Assert.Equal(3, message.Status);
            Assert.Equal("Received", message.Message);

            // A JSON null body still counts as an inbox success; Assert.Empty would throw on null,
            // so Items must come back as an empty, non-null list.
            ReplyServer.Send(FiscalizationResponseHandler.ProcessInboxResponse, HttpStatusCode.OK, "null", file);
            Assert.Empty(Read<FiscalizationInboxResponse>(file).Items);
        }

        [Fact]
        public void OutboxWritesTheRecipientFields()
        {
            var file = FileIn("outbox.xml");
            var body = "[{\"ElectronicId\":21,\"RecipientName\":\"Gamma\",\"RecipientIdentifierValue\":\"HR123\",\"ChannelType\":2}]";

            var result = ReplyServer.Send(FiscalizationResponseHandler.ProcessOutboxResponse, HttpStatusCode.OK, body, file);

            Assert.True(result.Success);
            Assert.Equal(new[] { "Fiscalization outbox retrieved successfully" }, result.Messages);
            var item = Assert.Single(Read<FiscalizationOutboxResponse>(file).Items);
            Assert.Equal(21, item.ElectronicId);
            Assert.Equal("Gamma", item.RecipientName);
            Assert.Equal("HR123", item.RecipientIdentifierValue);
            Assert.Equal(2, item.ChannelType);
        }

        [Fact]
        public void MarkPaidAndRejectWriteASuccessReplyThatAlsoReadsAsTheBase()
        {
            // Each key is both the message the handler is expected to return and the name of its
            // output file, so the two handlers never overwrite each other's file.
            var handlers = new Dictionary<string, FiscalizationResponseProcessor>
            {
                ["Mark paid completed successfully"] = FiscalizationResponseHandler.ProcessMarkPaidResponse,
                ["Reject completed successfully"] = FiscalizationResponseHandler.ProcessRejectResponse
            };
            var requestId = Guid.NewGuid();
            // The timestamp has no offset and is expected to come back as the same DateTime, and
            // EncodedXml is expected to pass through unchanged as text.
            var body = "{\"FiscalizationTimestamp\":\"2026-03-01T10:20:30\",\"FiscalizationRequestId\":\"" + requestId
                + "\",\"ElectronicId\":31,\"EncodedXml\":\"PGE+PC9hPg==\"}";

            foreach (var handler in handlers)
            {
                var file = FileIn(handler.Key + ".xml");

                var result = ReplyServer.Send(handler.Value, HttpStatusCode.OK, body, file);

                Assert.True(result.Success);
                Assert.Equal(new[] { handler.Key }, result.Messages);
                var reply = Read<FiscalizationSuccessResponse>(file);
                Assert.Equal(new DateTime(2026, 3, 1, 10, 20, 30), reply.FiscalizationTimestamp);
                Assert.Equal(requestId, reply.FiscalizationRequestId);
                Assert.Equal(31, reply.ElectronicId);
                Assert.Equal("PGE+PC9hPg==", reply.EncodedXml);
                // The same file must also read as the base reply with Status "ok", which checks
                // that a success reply keeps the base fields.
                Assert.Equal("ok", Read<FiscalizationResponse>(file).Status);
            }
        }

        [Fact]
        public void EReportingWritesItsFieldsAndANullBodyFails()
        {
            var file = FileIn("ereporting.xml");
            // Sent is left out of the body, and it is later expected to be null rather than a
            // default date.
            var body = "{\"ElectronicId\":41,\"DocumentNr\":\"7/1/1\",\"StatusId\":4,\"StatusName\":\"Delivered\","
                + "\"RecipientBusinessName\":\"Delta\",\"Delivered\":\"2026-03-02T08:00:00\"}";

            var result = ReplyServer.Send(FiscalizationResponseHandler.ProcessEReportingResponse, HttpStatusCode.OK, body, file);

            Assert.True(result.Success);
            Assert.Equal(new[] { "EReporting completed successfully" }, result.Messages);
            var reply = Read<FiscalizationEReportingResponse>(file);
            Assert.Equal(41, reply.ElectronicId);
            Assert.Equal("7/1/1", reply.DocumentNr);
            Assert.Equal(4, reply.StatusId);
            Assert.Equal("Delivered", reply.StatusName);
            Assert.Equal("Delta", reply.RecipientBusinessName);
            Assert.Equal(new DateTime(2026, 3, 2, 8, 0, 0), reply.Delivered);
            Assert.Null(reply.Sent);

            var missing = FileIn("null.xml");
            // Unlike the inbox, eReporting treats a JSON null as a parse failure; it uses a fresh
            // file name, so the earlier file cannot make the missing-file check pass.
            var failed = ReplyServer.Send(FiscalizationResponseHandler.ProcessEReportingResponse, HttpStatusCode.OK, "null", missing);

            Assert.False(failed.Success);
            Assert.StartsWith("Failed to parse eReporting response", Assert.Single(failed.Messages));
            Assert.False(File.Exists(missing));
        }

        [Fact]
        public void AnyOtherStatusWritesAnErrorReply()
        {
            var file = FileIn("error.xml");
            var traceId = Guid.NewGuid();

            var result = ReplyServer.Send(FiscalizationResponseHandler.ProcessInboxResponse, HttpStatusCode.BadRequest,
                "{\"Message\":\"Unknown document\",\"TraceId\":\"" + traceId + "\"}", file);

            Assert.False(result.Success);
            Assert.Equal(HttpStatusCode.BadRequest, result.StatusCode);
            Assert.Equal(new[] { "Unknown document" }, result.Messages);
            var error = Read<FiscalizationResponse>(file);
            Assert.Equal("error", error.Status);
            Assert.Equal("Unknown document", error.Message);
            Assert.Equal(traceId, error.TraceId);

            // A plain-text 500 body that is not JSON becomes the whole message, and TraceId stays
            // null; the error file from the previous call is overwritten.
            var plain = ReplyServer.Send(FiscalizationResponseHandler.ProcessEReportingResponse, HttpStatusCode.InternalServerError,
                "Service unavailable", file);

            Assert.False(plain.Success);
            Assert.Equal(new[] { "Service unavailable" }, plain.Messages);
            Assert.Equal("Service unavailable", Read<FiscalizationResponse>(file).Message);
            Assert.Null(Read<FiscalizationResponse>(file).TraceId);
        }

        [Fact]
        public void ASuccessReplyThatIsNotJsonFailsWithoutAFile()
        {
            var file = FileIn("markpaid.xml");

            // A 200 reply that is not JSON fails with a message naming the operation, and no file
            // may be written.
            var result = ReplyServer.Send(FiscalizationResponseHandler.ProcessMarkPaidResponse, HttpStatusCode.OK, "<html>", file);

            Assert.False(result.Success);
            Assert.StartsWith("Failed to parse Mark paid response", Assert.Single(result.Messages));
            Assert.False(File.Exists(file));
        }
    }
}
