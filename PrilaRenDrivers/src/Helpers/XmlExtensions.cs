using System.IO;
using System.Xml.Serialization;

namespace PrilaRen.Drivers.Helpers
{
    public static class XmlExtensions
    {
        /// <summary>
        /// Serializes by the run-time type, so each reply class is written under its own root
        /// element even when the caller holds it as object.
        /// </summary>
        public static void Write(this object value, string fileName)
        {
            var serializer = new XmlSerializer(value.GetType());
            using (var stream = File.Create(fileName))
            {
                serializer.Serialize(stream, value);
            }
        }
    }
}
