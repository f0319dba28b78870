/*
 * Adds XML round-tripping to a Dictionary through IXmlSerializable: WriteXml emits one item
 * element per entry with nested key and value elements, and ReadXml walks the same layout back in
 * and adds each pair. Each call builds fresh serializers for keys and values. When AdditionalTypes
 * is set it goes to the value serializer, so values whose runtime types are subclasses of TValue
 * can be written and read.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
namespace SolviVia.Util
{
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public Type[] AdditionalTypes;

        #region IXmlSerializable Members
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer;
            // Reading picks its value serializer by the same rule as WriteXml, so types listed
            // when writing must also be listed when reading.
            if (AdditionalTypes != null)
            {
                valueSerializer = new XmlSerializer(typeof(TValue), AdditionalTypes);
            }
            else
            {
                valueSerializer = new XmlSerializer(typeof(TValue));
            }

            // An empty dictionary element has no end tag, so once Read moves past it nothing is
            // left to consume and nothing is added.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            // Entries are read until the reader reaches the dictionary's own closing tag.
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // Add throws if the XML holds the same key twice.
                this.Add(key, value);

                reader.ReadEndElement();
                // MoveToContent skips whitespace and comments so the loop test sees the next item
                // or the closing tag.
                reader.MoveToContent();
            }
            // Consumes the dictionary's closing tag, leaving the reader after this element for the
            // caller.
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));            
            XmlSerializer valueSerializer;
            if (AdditionalTypes != null)
            {
                valueSerializer = new XmlSerializer(typeof(TValue), AdditionalTypes);
            }
            else
            {
                valueSerializer = new XmlSerializer(typeof(TValue));
            }

            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");

                // Keys and values are each written by their own serializer inside wrapper
                // elements, matching the ReadStartElement calls in ReadXml.
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                TValue value = this[key];

                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
        #endregion
    }

}
