using TalvoNix.DataAccess;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace TalvoNix.MiteTec.Service
{
    /// <summary>
    /// Utility for serializing and deserializing
    /// </summary>
    public static class XmlUtility
    {
        /// <summary>
        /// This is the value the DateTime helpers treat as empty and leave out; it is public and
        /// writable, so changing it changes what every caller skips.
        /// </summary>
        public static DateTime EmptyDateTime = DataAccessManager.EmptyDateTime;

        private static readonly char[] mProhibitedChars = new char[] { '&', '<', '>', '\'', '\"' };

        #region Format Strings

        /// <summary>
        /// "HH" is the 24-hour clock, so 14:30 is written as 14:30.
        /// </summary>
        private const string DateTimeFormat = @"yyyy-MM-ddTHH:mm:ss";
        private const string DateFormat = @"yyyy-MM-dd";

        #endregion
        #region Serialize and Deserialize DateTime

        /// <summary>
        /// Create an XML attribute from a <see cref="System.DateTime"/> value
        /// </summary>
        /// <param name="date"></param>
        /// <param name="name"> Given name </param>
        /// <param name="dateOnly"> If false, write the time offset as well </param>
        /// <returns></returns>
        public static XAttribute AsXmlAttribute(this DateTime date, string name, bool dateOnly)
        {
            // Returns null when the date equals EmptyDateTime; XAttribute and XElement
            // constructors drop null content, so the attribute just disappears.
            return AsXmlAttribute<DateTime>(date, name, dateOnly ? XmlUtility.DateFormat : XmlUtility.DateTimeFormat, (v) => EmptyDateTime.Equals(v));
        }

        /// <summary>
        /// Create a new xml element from the given <see cref="System.DateTime"/>
        /// </summary>
        /// <param name="date"> The date to write </param>
        /// <param name="name"> The name of the element to create </param>
        /// <param name="dateOnly"> If false, write the time offset as well </param>
        /// <returns></returns>
        public static XElement AsXmlElement(this DateTime date, string name, bool dateOnly)
        {
            return AsXmlElement<DateTime>(date, name, dateOnly ? XmlUtility.DateFormat : XmlUtility.DateTimeFormat, v => EmptyDateTime.Equals(v));
        }
        #endregion

        #region Serialize and Deserialize Simple Types

        /// <summary>
        /// Create an XML attribute from a .NET struct value
        /// </summary>
        /// <typeparam name="T"> An indicator that the given parameter is a struct type that supports <see cref="System.IFormattable"/> and <see cref="System.IEquatable{T}"/>interfaces </typeparam>
        /// <param name="value"> The value to serialize to XML </param>
        /// <param name="name"> Name of the created XML attribute </param>
        /// <returns></returns>
        /// <remarks> Generically assume default value of T type when evaluating the value against 'empty'.  Generally, a .NET struct type should implement a custom equality checker </remarks>
        public static XAttribute AsXmlAttribute<T>(this T value, string name) where T : struct, IFormattable, IEquatable<T>
        {
            return AsXmlAttribute<T>(value, name, true);
        }
        public static XAttribute AsXmlAttribute<T>(this T value, string name, bool skipIfEmpty) where T : struct, IFormattable, IEquatable<T>
        {
            // The predicate compares the captured value and ignores v; because it is the same
            // value passed in, a default(T) such as 0 or false is what gets skipped.
            return AsXmlAttribute<T>(value, name, (v) => object.Equals(value, default(T)), skipIfEmpty);
        }

        /// <summary>
        /// Create an XML attribute from a .NET struct value
        /// </summary>
        /// <typeparam name="T"> An indicator that the given parameter is a struct type that supports <see cref="IFormattable"/> and <see cref="IEquatable{T}"/> interfaces </typeparam>
        /// <param name="value"> The value to serialize to XML </param>
        /// <param name="name"> Name of the created XML attribute </param>
        /// <param name="isEmptyFunc"> Predicate used to determine if the value is empty or not it is empty, it will not be serialized </param>
        /// <returns></returns>
        public static XAttribute AsXmlAttribute<T>(this T value, string name, Func<T, bool> isEmptyFunc) where T : struct, IFormattable, IEquatable<T>
        {
            return AsXmlAttribute(value, name, isEmptyFunc, true);
        }
        public static XAttribute AsXmlAttribute<T>(this T value, string name, Func<T, bool> isEmptyFunc, bool skipIfEmpty) where T : struct, IFormattable, IEquatable<T>
        {
            return AsXmlAttribute(value, name, "G", isEmptyFunc, skipIfEmpty);
        }

        /// <summary>
        /// Create an XML attribute from a .NET struct value
        /// </summary>
        /// <typeparam name="T"> An indicator that the given parameter is a struct type that supports <see cref="System.IFormattable"/> and <see cref="System.IEquatable{T}"/> interfaces </typeparam>
        /// <param name="value"> The value to serialize to XML </param>
        /// <param name="name"> Name of the created XML attribute </param>
        /// <param name="format"> Format string for serialization </param>
        /// <returns></returns>
        public static XAttribute AsXmlAttribute<T>(this T value, string name, string format) where T : struct, IFormattable, IEquatable<T>
        {
            return AsXmlAttribute<T>(value, name, format, true);
        }
        public static XAttribute AsXmlAttribute<T>(this T value, string name, string format, bool skipIfEmpty) where T : struct, IFormattable, IEquatable<T>
        {
            return AsXmlAttribute<T>(value, name, format, (v) => object.Equals(value, default(T)), skipIfEmpty);
        }

        /// <summary>
        /// Create an XML attribute from a .NET struct value
        /// </summary>
        /// <typeparam name="T"> An indicator that the given parameter is a struct type that supports <see cref="IFormattable"/> and <see cref="IEquatable{T}"> interfaces </see></typeparam>
        /// <param name="value"> The value to serialize to XML </param>
        /// <param name="name"> Name of the created XML attribute </param>
        /// <param name="format"> Format string for serialization </param>
        /// <param name="isEmptyFunc"> Predicate used to determine if the value is empty or not if it is empty, it will not be serialized </param>
        /// <returns></returns>
        public static XAttribute AsXmlAttribute<T>(this T value, string name, string format, Func<T, bool> isEmptyFunc) where T : struct, IFormattable, IEquatable<T>
        {
            return AsXmlAttribute<T>(value, name, format, isEmptyFunc, true);
        }
        public static XAttribute AsXmlAttribute<T>(this T value, string name, string format, Func<T, bool> isEmptyFunc, bool skipIfEmpty) where T : struct, IFormattable, IEquatable<T>
        {
            // A null predicate or skipIfEmpty false always writes the attribute, and
            // InvariantCulture keeps decimal separators the same on every server.
            if (!skipIfEmpty || isEmptyFunc == null || !isEmptyFunc(value))
            {
                return new XAttribute(name, value.ToString(format, CultureInfo.InvariantCulture));
            }

            // Null is returned instead of an empty attribute, so callers can pass the result
            // straight into a container constructor and it is left out.
            return null;
        }

        /// <summary>
        /// Create an XML element from a .NET struct value
        /// </summary>
        /// <typeparam name="T"> An indicator that the given parameter is a struct type that supports <see cref="System.IFormattable"/> and <see cref="System.IEquatable{T}"/> interfaces </typeparam>
        /// <param name="value"> The value to serialize to XML </param>
        /// <param name="name"> Name of the created XML attribute </param>
        /// <returns></returns>
        /// <remarks> Generically assume default value of T type when evaluating the value against 'empty'.  Generally, a .NET struct type should implement a custom equality checker </remarks>
        public static XElement AsXmlElement<T>(this T value, string name) where T : struct, IFormattable, IEquatable<T>
        {
            return AsXmlElement<T>(value, name, true);
        }
        public static XElement AsXmlElement<T>(this T value, string name, bool skipIfEmpty) where T : struct, IFormattable, IEquatable<T>
        {
            return AsXmlElement<T>(value, name, (v) => object.Equals(value, default(T)), skipIfEmpty);
        }

        /// <summary>
        /// Create an XML element from a .NET struct value
        /// </summary>
        /// <typeparam name="T"> An indicator that the given parameter is a struct type that supports <see cref="IFormattable"/> and <see cref="IEquatable{T}"/> interfaces </typeparam>
        /// <param name="value"> The value to serialize to XML </param>
        /// <param name="name"> Name of the created XML attribute </param>
        /// <param name="isEmptyFunc"> Predicate used to determine if the value is empty or not it is empty, it will not be serialized </param>
        /// <returns></returns>
        public static XElement AsXmlElement<T>(this T value, string name, Func<T, bool> isEmptyFunc) where T : struct, IFormattable, IEquatable<T>
        {
            return AsXmlElement<T>(value, name, isEmptyFunc, true);
        }
        public static XElement AsXmlElement<T>(this T value, string name, Func<T, bool> isEmptyFunc, bool skipIfEmpty) where T : struct, IFormattable, IEquatable<T>
        {
            return AsXmlElement<T>(value, name, "G", isEmptyFunc, skipIfEmpty);
        }

        /// <summary>
        /// Create an XML element from a .NET struct value
        /// </summary>
        /// <typeparam name="T"> An indicator that the given parameter is a struct type that supports <see cref="System.IFormattable"/> and <see cref="System.IEquatable{T}"/> interfaces </typeparam>
        /// <param name="value"> The value to serialize to XML </param>
        /// <param name="name"> Name of the created XML attribute </param>
        /// <param name="format"> Format string for serialization </param>
        /// <returns></returns>
        public static XElement AsXmlElement<T>(this T value, string name, string format) where T : struct, IFormattable, IEquatable<T>
        {
            return AsXmlElement<T>(value, name, format, true);
        }
        public static XElement AsXmlElement<T>(this T value, string name, string format, bool skipIfEmpty) where T : struct, IFormattable, IEquatable<T>
        {
            return AsXmlElement<T>(value, name, format, (v) => object.Equals(value, default(T)), skipIfEmpty);
        }

        /// <summary>
        /// Create an XML element from a .NET struct value
        /// </summary>
        /// <typeparam name="T"> An indicator that the given parameter is a struct type that supports <see cref="IFormattable"/> and <see cref="IEquatable{T}"/> interfaces </typeparam>
        /// <param name="value"> The value to serialize to XML </param>
        /// <param name="name"> Name of the created XML attribute </param>
        /// <param name="format"> Format string for serialization </param>
        /// <param name="isEmptyFunc"> Predicate used to determine if the value is empty or not if it is empty, it will not be serialized </param>
        /// <returns></returns>
        public static XElement AsXmlElement<T>(this T value, string name, string format, Func<T, bool> isEmptyFunc) where T : struct, IFormattable, IEquatable<T>
        {
            return AsXmlElement(value, name, format, isEmptyFunc, true);
        }
        public static XElement AsXmlElement<T>(this T value, string name, string format, Func<T, bool> isEmptyFunc, bool skipIfEmpty) where T : struct, IFormattable, IEquatable<T>
        {
            if (!skipIfEmpty || isEmptyFunc == null || !isEmptyFunc(value))
            {
                return new XElement(name, value.ToString(format, CultureInfo.InvariantCulture));
            }

            return null;
        }

        /// <summary>
        /// Create an XML attribute from a boolean value
        /// </summary>
        /// <param name="value"> The value to serialize to XML </param>
        /// <param name="name"> Name of the created XML attribute </param>
        /// <returns></returns>
        public static XAttribute AsXmlAttribute(this bool value, string name)
        {
            // Lowercase literals match xs:boolean; bool.ToString would give "True" and "False".
            return new XAttribute(name, value ? "true" : "false");
        }

        /// <summary>
        /// Create an XML element from a Boolean value
        /// </summary>
        /// <param name="value"> The value to serialize to XML </param>
        /// <param name="name"> Name of the created XML element </param>
        /// <returns></returns>
        public static XElement AsXmlElement(this bool value, string name)
        {
            return new XElement(name, value ? "true" : "false");
        }

        /// <summary>
        /// Create an XML attribute from a string
        /// </summary>
        /// <param name="value"> The value to serialize to XML </param>
        /// <param name="name"> Name of the created XML attribute </param>
        /// <returns></returns>
        public static XAttribute AsXmlAttribute(this string value, string name)
        {
            return AsXmlAttribute(value, name, true);
        }
        public static XAttribute AsXmlAttribute(this string value, string name, bool skipIfEmpty)
        {
            // With skipIfEmpty false, null is written as an empty attribute, since new
            // XAttribute rejects a null value.
            if (!skipIfEmpty || !string.IsNullOrEmpty(value))
            {
                // XAttribute escapes & < > itself when written, so the text is passed as it is.
                return new XAttribute(name, value ?? string.Empty);
            }

            return null;
        }

        /// <summary>
        /// Create an XML element from a string 
        /// </summary>
        /// <param name="value"> The value to serialize to XML </param>
        /// <param name="name"> Name of the created XML element </param>
        /// <returns></returns>
        public static XElement AsXmlElement(this string value, string name)
        {
            return AsXmlElement(value, name, true);
        }
        public static XElement AsXmlElement(this string value, string name, bool skipIfEmpty)
        {
            if (!skipIfEmpty || !string.IsNullOrEmpty(value))
            {
                value = value ?? string.Empty;
                // Text holding any of & < > ' " goes into a CDATA section rather than being
                // entity-escaped.
                if (value.IndexOfAny(mProhibitedChars) >= 0)
                {
                    return new XElement(name, new XCData(value));
                }

                return new XElement(name, value);
            }

            return null;
        }

        #endregion
        #region Serialize XElement and XStreamingElement to UTF8
        public static string ToUTF8(this XDocument doc)
        {
            using (MemoryStream memStr = new MemoryStream())
            {
                // CloseOutput false keeps the MemoryStream open after the writer is disposed, so
                // it can still be read afterwards.
                using (XmlWriter xmlWriter = XmlWriter.Create(memStr, new XmlWriterSettings { Encoding = Encoding.UTF8, Indent = true, CloseOutput = false, OmitXmlDeclaration = false }))
                {
                    doc.Save(xmlWriter);

                    // Without the flush the buffered tail of the document would not yet be in the
                    // stream when it is rewound.
                    xmlWriter.Flush();
                    memStr.Seek(0, SeekOrigin.Begin);
                }

                // StreamReader detects and drops the UTF-8 byte order mark the writer emits, so
                // the returned string starts at the declaration.
                using (StreamReader stringReader = new StreamReader(memStr))
                {
                    return stringReader.ReadToEnd();
                }
            }
        }
        public static string ToUTF8(this XElement root)
        {
            // The declaration says utf-8 to match the writer's encoding, even though the result
            // here is a .NET string.
            return new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).ToUTF8();
        }
        public static string ToUTF8(this XStreamingElement root)
        {
            return new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).ToUTF8();
        }
        #endregion
        #region Serialize XElement and XStreamingElement to UTF8 and then write this as a byte stream

        public static byte[] ToByteArray(this XDocument doc)
        {
            using (MemoryStream memStr = new MemoryStream())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(memStr, new XmlWriterSettings { Encoding = Encoding.UTF8, Indent = true, CloseOutput = false, OmitXmlDeclaration = false }))
                {
                    doc.Save(xmlWriter);

                    xmlWriter.Flush();
                    memStr.Seek(0, SeekOrigin.Begin);
                }

                // ToArray copies the whole buffer whatever the position, and keeps the UTF-8 byte
                // order mark at the front.
                return memStr.ToArray();
            }
        }
        public static byte[] ToByteArray(this XElement root)
        {
            return new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).ToByteArray();
        }
        public static byte[] ToByteArray(this XStreamingElement root)
        {
            return new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).ToByteArray();
        }
        #endregion
        #region Serialization and deserialization with an XmlSerializer
        /// <summary>
        /// Serialize an object to a UTF8 string
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="useEmptyNamespace"></param>
        /// <returns></returns>
        public static string SerializeToUTF8<T>(this T obj, bool useEmptyNamespace)
        {
            // A null object gives null instead of a document with no root.
            if (obj != null)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                XmlSerializerNamespaces ns = null;
                if (useEmptyNamespace)
                {
                    ns = new XmlSerializerNamespaces();
                    // Adding the empty prefix mapped to the empty namespace stops the serializer
                    // from writing the default xsi and xsd declarations on the root.
                    ns.Add(string.Empty, string.Empty);
                }

                using (MemoryStream memStr = new MemoryStream())
                {
                    using (XmlWriter xmlWriter = XmlWriter.Create(memStr, new XmlWriterSettings { Encoding = Encoding.UTF8, Indent = true, CloseOutput = false, OmitXmlDeclaration = false }))
                    {
                        serializer.Serialize(xmlWriter, obj, ns);

                        xmlWriter.Flush();
                        memStr.Seek(0, SeekOrigin.Begin);
                    }

                    using (StreamReader stringReader = new StreamReader(memStr))
                    {
                        return stringReader.ReadToEnd();
                    }
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Deserialize an UTF8 formatted XML string into an object instance
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static T DeserializeFromUTF8<T>(this string xml) where T : class
        {
            // Null or empty text gives null; malformed XML still throws from Deserialize.
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }

            // Passing an empty default namespace means the root must have no namespace, which
            // matches output written with useEmptyNamespace true.
            XmlSerializer serializer = new XmlSerializer(typeof(T), string.Empty);
            using (StringReader stringReader = new StringReader(xml))
            {
                return serializer.Deserialize(stringReader) as T;
            }
        }
        /// <summary>
        /// Serialize an object instance into a byte array of UTF8 XML
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="useEmptyNamespace"></param>
        /// <returns></returns>
        public static byte[] SerializeToByteArray<T>(this T obj, bool useEmptyNamespace)
        {
            if (obj != null)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                XmlSerializerNamespaces ns = null;
                if (useEmptyNamespace)
                {
                    ns = new XmlSerializerNamespaces();
                    ns.Add(string.Empty, string.Empty);
                }

                using (MemoryStream memStr = new MemoryStream())
                {
                    using (XmlWriter xmlWriter = XmlWriter.Create(memStr, new XmlWriterSettings { Encoding = Encoding.UTF8, Indent = true, CloseOutput = false, OmitXmlDeclaration = false }))
                    {
                        serializer.Serialize(xmlWriter, obj, ns);

                        xmlWriter.Flush();
                        memStr.Seek(0, SeekOrigin.Begin);
                    }

                    return memStr.ToArray();
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Featch a stream of byte data from a byte array and use it to deserialize an object instance
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static T DeserializeFromByteArray<T>(this byte[] buffer) where T : class
        {
            // A null or empty buffer gives null before the serializer is built.
            if (buffer == null || buffer.Length == 0)
            {
                return null;
            }

            XmlSerializer serializer = new XmlSerializer(typeof(T), string.Empty);
            using (MemoryStream memStr = new MemoryStream(buffer))
            {
                // XmlReader reads the byte order mark and encoding declaration, so the byte arrays
                // made above can be read back directly.
                using (XmlReader xmlReader = XmlReader.Create(memStr, new XmlReaderSettings { CloseInput = false }))
                {
                    return serializer.Deserialize(xmlReader) as T;
                }
            }
        }
        #endregion

        /// <summary>
        /// Create XSD of given type.
        /// </summary>
        /// <typeparam name="T"> Type to evaluate </typeparam>
        /// <returns> A <see cref="byte[]"/> buffer containing the xsd of the given type </returns>
        public static byte[] CreateXsd<T>() where T : class
        {
            return CreateXsd<T>(null);
        }

        /// <summary>
        /// Create XSD of given type.
        /// </summary>
        /// <typeparam name="T"> Type to evaluate </typeparam>
        /// <param name="attributeOverrides"> The override information for XML serialization of the specified type </param>
        /// <returns> A <see cref="byte[]"/> buffer containing the xsd of the given type </returns>
        public static byte[] CreateXsd<T>(XmlAttributeOverrides attributeOverrides) where T : class
        {
            // A null overrides argument makes the importer use only the attributes on the type.
            XmlReflectionImporter impr = new XmlReflectionImporter(attributeOverrides);
            XmlTypeMapping map = impr.ImportTypeMapping(typeof(T));

            XmlSchemas schemas = new XmlSchemas();
            System.Xml.Schema.XmlSchema schema = new System.Xml.Schema.XmlSchema();

            // The schema must be in the set before export, because the exporter writes the types
            // into the schemas it already holds.
            schemas.Add(schema);

            XmlSchemaExporter exp = new XmlSchemaExporter(schemas);
            exp.ExportTypeMapping(map);
            // Compile reports through HandleValidation, whose empty body discards warnings and
            // errors, so a schema is returned even when it does not validate.
            schemas.Compile(HandleValidation, false);
            return schema.SerializeToByteArray(false);
        }

        private static void HandleValidation(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
        }
    }
}
