/*
 * Defines the XML request that DataProvider sends, plus generic helpers that turn objects into
 * UTF-8 XML strings or bytes and back. With the attributes shown, a work order with RequestType
 * "GetData", EntityName "Project" and one ProjectCode parameter serializes to an
 * IntegrationWorkOrder element carrying those two attributes. Inside it, a Parameters element
 * holds a Parameter element with a Name attribute and a Value child element. The serializers pass
 * an empty namespace mapping, so no xsi or xsd declarations are written.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace TalvoNix.LormeZa.Service
{
    public class IntegrationWorkOrder
    {
        [XmlAttribute]
        public string RequestType { get; set; }

        [XmlAttribute]
        public string EntityName { get; set; }

        [XmlArray(ElementName = "Parameters")]
        [XmlArrayItem(ElementName = "Parameter")]
        public List<EntityParameter> EntityParameters { get; set; }
    }

    public class EntityParameter
    {
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Without an XmlAttribute this is written as a child element rather than an attribute.
        /// </summary>
        public string Value { get; set; }
    }

    public static class Extensions
    {
        /// <summary>
        /// Returns null for a null object. CloseOutput is false, so the MemoryStream stays open
        /// after the writer is disposed and can be rewound and read; StreamReader drops a UTF-8
        /// byte-order mark if one is present.
        /// </summary>
        public static string SerializeToUTF8<T>(this T obj)
        {
            if (obj != null)
            {
                var serializer = new XmlSerializer(typeof(T));

                var ns = new XmlSerializerNamespaces();
                ns.Add("", "");

                using (var stream = new MemoryStream())
                {
                    var settings = new XmlWriterSettings
                    {
                        Encoding = Encoding.UTF8,
                        Indent = false,
                        CloseOutput = false,
                        OmitXmlDeclaration = false
                    };

                    using (var writer = XmlWriter.Create(stream, settings))
                    {
                        serializer.Serialize(writer, obj, ns);

                        writer.Flush();

                        stream.Seek(0, SeekOrigin.Begin);
                    }

                    using (var reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Null or empty input gives null, and so does XML whose root deserializes to something
        /// other than T; malformed XML makes Deserialize throw.
        /// </summary>
        public static T DeserializeFromUTF8<T>(this string xml) where T : class
        {
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }

            var serializer = new XmlSerializer(typeof(T), "");

            T deserialized;

            using (var stringReader = new StringReader(xml))
            {
                deserialized = serializer.Deserialize(stringReader) as T;
            }

            return deserialized;
        }

        /// <summary>
        /// Unlike SerializeToUTF8, a null object gives an empty array rather than null. The bytes
        /// include the XML declaration and are what DataProvider posts as the request body.
        /// </summary>
        public static byte[] SerializeToByteArray<T>(this T obj)
        {
            if (obj != null)
            {
                var serializer = new XmlSerializer(typeof(T));

                var ns = new XmlSerializerNamespaces();
                ns.Add("", "");

                using (var stream = new MemoryStream())
                {
                    var settings = new XmlWriterSettings
                    {
                        Encoding = Encoding.UTF8,
                        Indent = false,
                        CloseOutput = false,
                        OmitXmlDeclaration = false
                    };

                    using (var writer = XmlWriter.Create(stream, settings))
                    {
                        serializer.Serialize(writer, obj, ns);

                        writer.Flush();

                        stream.Seek(0, SeekOrigin.Begin);
                    }

                    return stream.ToArray();
                }
            }

            return new byte[0];
        }

        /// <summary>
        /// A null or empty buffer gives null; whitespace-only nodes are skipped while reading.
        /// </summary>
        public static T DeserializeFromByteArray<T>(this byte[] buffer) where T : class
        {
            if (buffer == null || buffer.Length == 0)
            {
                return null;
            }

            var serializer = new XmlSerializer(typeof(T), "");

            T deserialized;

            using (var stream = new MemoryStream(buffer))
            {
                var settings = new XmlReaderSettings
                {
                    CloseInput = false,
                    IgnoreWhitespace = true,
                };

                using (var reader = XmlReader.Create(stream, settings))
                {
                    deserialized = serializer.Deserialize(reader) as T;
                }
            }

            return deserialized;
        }

        /// <summary>
        /// The text is decoded from a fresh copy of the written bytes.
        /// </summary>
        public static string ToUTF8(this XDocument doc)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new XmlTextWriter(stream, Encoding.UTF8))
                {
                    doc.Save(writer);

                    writer.Flush();

                    stream.Seek(0, SeekOrigin.Begin);
                }
                
                using (var reader = new StreamReader(new MemoryStream(stream.ToArray())))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Wraps the element in a new document with a version 1.0, utf-8, standalone "yes"
        /// declaration before writing it out.
        /// </summary>
        public static string ToUTF8(this XElement root)
        {
            return new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).ToUTF8();
        }

        /// <summary>
        /// Same wrapping as the XElement overload, for a streaming element.
        /// </summary>
        public static string ToUTF8(this XStreamingElement root)
        {
            return new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).ToUTF8();
        }
    }
}
