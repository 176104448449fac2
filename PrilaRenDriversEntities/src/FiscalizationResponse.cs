/*
 * Describes the XML shapes of fiscalization service replies for XmlSerializer: a base reply with
 * status, message and trace id, and derived replies for a success result, inbox and outbox
 * listings, and e-reporting details. Inbox and outbox replies nest items, and each item holds a
 * list of per-message status entries. Properties without attributes map to child elements named
 * after the property.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrilaRen.Drivers.Entities
{
    [XmlRoot("FiscalizationResponse")]
    public class FiscalizationResponse
    {
        public string? Status { get; set; }
        public string? Message { get; set; }
        public Guid? TraceId { get; set; }
    }

    /// <summary>
    /// Uses the same root element name as the base class, so the XML alone does not tell the two
    /// apart; the type given when the XmlSerializer is built decides which properties are read.
    /// </summary>
    [XmlRoot("FiscalizationResponse")]
    public class FiscalizationSuccessResponse : FiscalizationResponse
    {
        public DateTime? FiscalizationTimestamp { get; set; }
        public Guid? FiscalizationRequestId { get; set; }
        public int? ElectronicId { get; set; }
        public string? EncodedXml { get; set; }
    }

    public class FiscalizationMessageStatusItem
    {
        /// <summary>
        /// Not nullable, so it is always written on serialization, and a missing Status element
        /// deserializes as 0.
        /// </summary>
        public int Status { get; set; }
        public string? StatusDescription { get; set; }
        public Guid? FiscalizationRequestId { get; set; }
        public DateTime? DateOfFiscalization { get; set; }
        public string? Message { get; set; }
        public string? EncodedXml { get; set; }
        public string? ErrorCode { get; set; }
        public string? ErrorCodeDescription { get; set; }
        public int? MessageType { get; set; }
        public string? MessageTypeDescription { get; set; }
    }

    public class FiscalizationInboxItem
    {
        /// <summary>
        /// Not nullable, like Status in the message entries: an absent element leaves 0.
        /// </summary>
        public int ElectronicId { get; set; }
        public string? SenderName { get; set; }
        public string? SenderIdentifierValue { get; set; }
        public int? ChannelType { get; set; }
        public string? ChannelTypeDescription { get; set; }
        public string? BusinessStatusReason { get; set; }

        /// <summary>
        /// Serialized as a Messages wrapper with one Message element per entry; without these
        /// attributes each entry would be named after its type.
        /// </summary>
        [XmlArray("Messages")]
        [XmlArrayItem("Message")]
        public List<FiscalizationMessageStatusItem>? Messages { get; set; }
    }

    [XmlRoot("FiscalizationInboxResponse")]
    public class FiscalizationInboxResponse : FiscalizationResponse
    {
        /// <summary>
        /// Written as an Items wrapper with one Item element per entry; a null list omits the
        /// wrapper, while an empty list writes an empty Items element.
        /// </summary>
        [XmlArray("Items")]
        [XmlArrayItem("Item")]
        public List<FiscalizationInboxItem>? Items { get; set; }
    }

    public class FiscalizationOutboxItem
    {
        public int ElectronicId { get; set; }
        public string? RecipientName { get; set; }
        public string? RecipientIdentifierValue { get; set; }
        public int? ChannelType { get; set; }
        public string? ChannelTypeDescription { get; set; }
        public string? BusinessStatusReason { get; set; }

        [XmlArray("Messages")]
        [XmlArrayItem("Message")]
        public List<FiscalizationMessageStatusItem>? Messages { get; set; }
    }

    [XmlRoot("FiscalizationOutboxResponse")]
    public class FiscalizationOutboxResponse : FiscalizationResponse
    {
        [XmlArray("Items")]
        [XmlArrayItem("Item")]
        public List<FiscalizationOutboxItem>? Items { get; set; }
    }

    /// <summary>
    /// Holds one reported document's details directly on the reply rather than in an Items list.
    /// </summary>
    [XmlRoot("FiscalizationEReportingResponse")]
    public class FiscalizationEReportingResponse : FiscalizationResponse
    {
        public int? ElectronicId { get; set; }
        public string? DocumentNr { get; set; }
        public int? DocumentTypeId { get; set; }
        public string? DocumentTypeName { get; set; }
        public int? StatusId { get; set; }
        public string? StatusName { get; set; }
        public string? RecipientBusinessNumber { get; set; }
        public string? RecipientBusinessUnit { get; set; }
        public string? RecipientBusinessName { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? Sent { get; set; }
        public DateTime? Modified { get; set; }
        public DateTime? Delivered { get; set; }
    }
}
