/*
 * Converts HTTP responses from a fiscalization service into a Result plus an XML file at
 * destFileName. Each public Process method reads the whole body into OutputString and sets Success
 * only for status 200. On success it deserializes the JSON into one of the internal DTO classes
 * below, copies the fields into an XML response type with Status "ok", and writes it through
 * WriteXmlResponse. On any other status, ProcessErrorResponse writes a Status "error" file
 * instead. Mark-paid and reject share ProcessSuccessResponse, and inbox and outbox items share
 * ConvertToMessageItems for their nested messages.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using PrilaRen.Drivers.Entities;
using PrilaRen.Drivers.Logic;

namespace PrilaRen.Drivers.Helpers
{
    public static class FiscalizationResponseHandler
    {
        /// <summary>
        /// Handles an inbox listing, whose body is a JSON array of items, each carrying its own
        /// list of message statuses.
        /// </summary>
        public static Result ProcessInboxResponse(HttpWebResponse response, string destFileName)
        {
            var result = new Result(response);
            // Only exactly 200 counts as success; a 201 or 204, for example, goes to the error
            // path.
            result.Success = response.StatusCode == HttpStatusCode.OK;
            
            // The body is read before branching so that both the success parse and
            // ProcessErrorResponse can work from OutputString.
            using (Stream responseStream = response.GetResponseStream())
            using (StreamReader streamReader = new StreamReader(responseStream))
            {
                result.OutputString = streamReader.ReadToEnd();
            }
            
            if (result.Success)
            {
                // The try covers deserialization, conversion and the file write, so a failure in
                // any of them ends here with Success false. If deserialization throws,
                // WriteXmlResponse is never reached and nothing at destFileName is deleted or
                // written.
                try
                {
                    // A body of the JSON literal null yields a null list, which
                    // ConvertToInboxItems turns into an empty list rather than failing.
                    var items = JsonConvert.DeserializeObject<List<FiscalizationInboxItemJson>>(result.OutputString);
                    var xmlResponse = new FiscalizationInboxResponse
                    {
                        Status = "ok",
                        Items = ConvertToInboxItems(items)
                    };
                    WriteXmlResponse(xmlResponse, destFileName);
                    result.Messages.Add("Fiscalization inbox retrieved successfully");
                }
                catch (Exception ex)
                {
                    result.Success = false;
                    result.Messages.Add($"Failed to parse inbox response: {ex.Message}");
                }
            }
            else
            {
                ProcessErrorResponse(result, destFileName);
            }
            
            return result;
        }
        
        /// <summary>
        /// Same flow as ProcessInboxResponse, but items describe recipients instead of senders.
        /// </summary>
        public static Result ProcessOutboxResponse(HttpWebResponse response, string destFileName)
        {
            var result = new Result(response);
            result.Success = response.StatusCode == HttpStatusCode.OK;
            
            using (Stream responseStream = response.GetResponseStream())
            using (StreamReader streamReader = new StreamReader(responseStream))
            {
                result.OutputString = streamReader.ReadToEnd();
            }
            
            if (result.Success)
            {
                try
                {
                    var items = JsonConvert.DeserializeObject<List<FiscalizationOutboxItemJson>>(result.OutputString);
                    var xmlResponse = new FiscalizationOutboxResponse
                    {
                        Status = "ok",
                        Items = ConvertToOutboxItems(items)
                    };
                    WriteXmlResponse(xmlResponse, destFileName);
                    result.Messages.Add("Fiscalization outbox retrieved successfully");
                }
                catch (Exception ex)
                {
                    result.Success = false;
                    result.Messages.Add($"Failed to parse outbox response: {ex.Message}");
                }
            }
            else
            {
                ProcessErrorResponse(result, destFileName);
            }
            
            return result;
        }
        
        /// <summary>
        /// Shares ProcessSuccessResponse with reject, since both reply with the same JSON shape;
        /// "Mark paid" only changes the text, giving "Mark paid completed successfully".
        /// </summary>
        public static Result ProcessMarkPaidResponse(HttpWebResponse response, string destFileName)
        {
            return ProcessSuccessResponse(response, destFileName, "Mark paid");
        }
        
        public static Result ProcessRejectResponse(HttpWebResponse response, string destFileName)
        {
            return ProcessSuccessResponse(response, destFileName, "Reject");
        }
        
        /// <summary>
        /// Maps a single JSON object, not a list, field by field into the eReporting XML response.
        /// </summary>
        public static Result ProcessEReportingResponse(HttpWebResponse response, string destFileName)
        {
            var result = new Result(response);
            result.Success = response.StatusCode == HttpStatusCode.OK;
            
            using (Stream responseStream = response.GetResponseStream())
            using (StreamReader streamReader = new StreamReader(responseStream))
            {
                result.OutputString = streamReader.ReadToEnd();
            }
            
            if (result.Success)
            {
                try
                {
                    // If the body is the JSON literal null, data is null and reading
                    // data.ElectronicId throws, so the catch reports "Failed to parse eReporting
                    // response" with Success false.
                    var data = JsonConvert.DeserializeObject<FiscalizationEReportingJsonResponse>(result.OutputString);
                    var xmlResponse = new FiscalizationEReportingResponse
                    {
                        Status = "ok",
                        ElectronicId = data.ElectronicId,
                        DocumentNr = data.DocumentNr,
                        DocumentTypeId = data.DocumentTypeId,
                        DocumentTypeName = data.DocumentTypeName,
                        StatusId = data.StatusId,
                        StatusName = data.StatusName,
                        RecipientBusinessNumber = data.RecipientBusinessNumber,
                        RecipientBusinessUnit = data.RecipientBusinessUnit,
                        RecipientBusinessName = data.RecipientBusinessName,
                        Created = data.Created,
                        Sent = data.Sent,
                        Modified = data.Modified,
                        Delivered = data.Delivered
                    };
                    WriteXmlResponse(xmlResponse, destFileName);
                    result.Messages.Add("EReporting completed successfully");
                }
                catch (Exception ex)
                {
                    result.Success = false;
                    result.Messages.Add($"Failed to parse eReporting response: {ex.Message}");
                }
            }
            else
            {
                ProcessErrorResponse(result, destFileName);
            }
            
            return result;
        }
        
        /// <summary>
        /// operationName appears only in the messages added to result; the parsing and the XML
        /// written are the same for every caller.
        /// </summary>
        private static Result ProcessSuccessResponse(HttpWebResponse response, string destFileName, string operationName)
        {
            var result = new Result(response);
            result.Success = response.StatusCode == HttpStatusCode.OK;
            
            using (Stream responseStream = response.GetResponseStream())
            using (StreamReader streamReader = new StreamReader(responseStream))
            {
                result.OutputString = streamReader.ReadToEnd();
            }
            
            if (result.Success)
            {
                try
                {
                    // The nullable properties of FiscalizationSuccessJsonResponse stay null when
                    // the JSON omits those keys, and they are copied into the XML as they are.
                    var data = JsonConvert.DeserializeObject<FiscalizationSuccessJsonResponse>(result.OutputString);
                    var xmlResponse = new FiscalizationSuccessResponse
                    {
                        Status = "ok",
                        FiscalizationTimestamp = data.FiscalizationTimestamp,
                        FiscalizationRequestId = data.FiscalizationRequestId,
                        ElectronicId = data.ElectronicId,
                        EncodedXml = data.EncodedXml
                    };
                    WriteXmlResponse(xmlResponse, destFileName);
                    result.Messages.Add($"{operationName} completed successfully");
                }
                catch (Exception ex)
                {
                    result.Success = false;
                    result.Messages.Add($"Failed to parse {operationName} response: {ex.Message}");
                }
            }
            else
            {
                ProcessErrorResponse(result, destFileName);
            }
            
            return result;
        }
        
        /// <summary>
        /// Writes an error XML file and adds a message to result. It first tries the JSON error
        /// shape, then falls back to the raw body text.
        /// </summary>
        private static void ProcessErrorResponse(Result result, string destFileName)
        {
            try
            {
                // The null-conditional reads below handle a body that deserializes to null, such
                // as the literal null, by using "Unknown error" with no TraceId.
                var errorResponse = JsonConvert.DeserializeObject<FiscalizationErrorJsonResponse>(result.OutputString);
                var xmlResponse = new FiscalizationResponse
                {
                    Status = "error",
                    Message = errorResponse?.Message ?? "Unknown error",
                    TraceId = errorResponse?.TraceId
                };
                WriteXmlResponse(xmlResponse, destFileName);
                // The same text goes into both the file's Message and result.Messages, so callers
                // reading either one see the same error.
                result.Messages.Add(errorResponse?.Message ?? "Unknown error");
            }
            catch
            {
                var xmlResponse = new FiscalizationResponse
                {
                    Status = "error",
                    Message = result.OutputString
                };
                WriteXmlResponse(xmlResponse, destFileName);
                result.Messages.Add(result.OutputString);
            }
        }
        
        /// <summary>
        /// Takes any of the XML response types as object and passes it on to XmlExtensions.Write
        /// with the same path.
        /// </summary>
        private static void WriteXmlResponse(object response, string destFileName)
        {
            // Removes a file left at destFileName before writing, so the new response is written
            // into a path with no prior file.
            if (File.Exists(destFileName))
            {
                File.Delete(destFileName);
            }
            
            XmlExtensions.Write(response, destFileName);
        }
        
        /// <summary>
        /// Maps items one to one in their original order. A null input list gives an empty list, so
        /// the XML always gets an Items collection. A null element in the list would throw on
        /// item.ElectronicId, and the caller's catch turns that into a parse failure.
        /// </summary>
        private static List<FiscalizationInboxItem> ConvertToInboxItems(List<FiscalizationInboxItemJson> items)
        {
            var result = new List<FiscalizationInboxItem>();
            if (items == null) return result;
            
            foreach (var item in items)
            {
                result.Add(new FiscalizationInboxItem
                {
                    ElectronicId = item.ElectronicId,
                    SenderName = item.SenderName,
                    SenderIdentifierValue = item.SenderIdentifierValue,
                    ChannelType = item.ChannelType,
                    ChannelTypeDescription = item.ChannelTypeDescription,
                    BusinessStatusReason = item.BusinessStatusReason,
                    Messages = ConvertToMessageItems(item.Messages)
                });
            }
            
            return result;
        }
        
        /// <summary>
        /// Mirrors ConvertToInboxItems field for field, except that recipient name and identifier
        /// take the place of sender name and identifier.
        /// </summary>
        private static List<FiscalizationOutboxItem> ConvertToOutboxItems(List<FiscalizationOutboxItemJson> items)
        {
            var result = new List<FiscalizationOutboxItem>();
            if (items == null) return result;
            
            foreach (var item in items)
            {
                result.Add(new FiscalizationOutboxItem
                {
                    ElectronicId = item.ElectronicId,
                    RecipientName = item.RecipientName,
                    RecipientIdentifierValue = item.RecipientIdentifierValue,
                    ChannelType = item.ChannelType,
                    ChannelTypeDescription = item.ChannelTypeDescription,
                    BusinessStatusReason = item.BusinessStatusReason,
                    Messages = ConvertToMessageItems(item.Messages)
                });
            }
            
            return result;
        }
        
        /// <summary>
        /// Shared by inbox and outbox conversion for each item's nested Messages. A null list again
        /// becomes empty, so an item whose JSON has no messages still converts.
        /// </summary>
        private static List<FiscalizationMessageStatusItem> ConvertToMessageItems(List<FiscalizationMessageStatusItemJson> items)
        {
            var result = new List<FiscalizationMessageStatusItem>();
            if (items == null) return result;
            
            foreach (var item in items)
            {
                result.Add(new FiscalizationMessageStatusItem
                {
                    Status = item.Status,
                    StatusDescription = item.StatusDescription,
                    FiscalizationRequestId = item.FiscalizationRequestId,
                    DateOfFiscalization = item.DateOfFiscalization,
                    Message = item.Message,
                    EncodedXml = item.EncodedXml,
                    ErrorCode = item.ErrorCode,
                    ErrorCodeDescription = item.ErrorCodeDescription,
                    MessageType = item.MessageType,
                    MessageTypeDescription = item.MessageTypeDescription
                });
            }
            
            return result;
        }
    }
    
    /// <summary>
    /// Target type for mark-paid and reject bodies. Newtonsoft fills properties by matching JSON
    /// keys to property names, and keys that are absent leave the nullable values null.
    /// </summary>
    internal class FiscalizationSuccessJsonResponse
    {
        public DateTime? FiscalizationTimestamp { get; set; }
        public string EncodedXml { get; set; }
        public Guid? FiscalizationRequestId { get; set; }
        public int? ElectronicId { get; set; }
    }
    
    /// <summary>
    /// Target type for error bodies. It only supplies Message and TraceId to ProcessErrorResponse,
    /// and other keys in the body are ignored.
    /// </summary>
    internal class FiscalizationErrorJsonResponse
    {
        public string Message { get; set; }
        public Guid? TraceId { get; set; }
    }
    
    internal class FiscalizationInboxItemJson
    {
        /// <summary>
        /// Unlike the nullable fields, ElectronicId is a plain int. A missing key leaves 0, while a
        /// JSON null makes deserialization throw, which ends in the inbox parse-failure message.
        /// </summary>
        public int ElectronicId { get; set; }
        public string SenderName { get; set; }
        public string SenderIdentifierValue { get; set; }
        public int? ChannelType { get; set; }
        public string ChannelTypeDescription { get; set; }
        public string BusinessStatusReason { get; set; }
        /// <summary>
        /// May deserialize as null when the key is absent; ConvertToMessageItems turns that into an
        /// empty list.
        /// </summary>
        public List<FiscalizationMessageStatusItemJson> Messages { get; set; }
    }
    
    internal class FiscalizationOutboxItemJson
    {
        /// <summary>
        /// Same rule as the inbox ElectronicId: a missing key leaves 0 and an explicit null throws
        /// during deserialization.
        /// </summary>
        public int ElectronicId { get; set; }
        public string RecipientName { get; set; }
        public string RecipientIdentifierValue { get; set; }
        public int? ChannelType { get; set; }
        public string ChannelTypeDescription { get; set; }
        public string BusinessStatusReason { get; set; }
        public List<FiscalizationMessageStatusItemJson> Messages { get; set; }
    }
    
    internal class FiscalizationMessageStatusItemJson
    {
        /// <summary>
        /// Status is a non-nullable int, so a JSON null here makes the whole inbox or outbox parse
        /// fail rather than only this message.
        /// </summary>
        public int Status { get; set; }
        public string StatusDescription { get; set; }
        public Guid? FiscalizationRequestId { get; set; }
        public DateTime? DateOfFiscalization { get; set; }
        public string Message { get; set; }
        public string EncodedXml { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorCodeDescription { get; set; }
        public int? MessageType { get; set; }
        public string MessageTypeDescription { get; set; }
    }
    
    /// <summary>
    /// Every field is nullable or a string, so a body missing any of these keys still deserializes
    /// and the matching XML fields stay null.
    /// </summary>
    internal class FiscalizationEReportingJsonResponse
    {
        public int? ElectronicId { get; set; }
        public string DocumentNr { get; set; }
        public int? DocumentTypeId { get; set; }
        public string DocumentTypeName { get; set; }
        public int? StatusId { get; set; }
        public string StatusName { get; set; }
        public string RecipientBusinessNumber { get; set; }
        public string RecipientBusinessUnit { get; set; }
        public string RecipientBusinessName { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? Sent { get; set; }
        public DateTime? Modified { get; set; }
        public DateTime? Delivered { get; set; }
    }
}
