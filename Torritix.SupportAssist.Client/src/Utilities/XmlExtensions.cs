using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Torritix.SupportAssist.Client.Logger;

namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// This class takes care of Xml serialization/deserialization
    /// </summary>
    public static class XmlExtensions
    {
        #region Private Variable
        /// <summary>
        /// This is the logger
        /// </summary>
        private static readonly ILogger logger = LogManager.GetLogger(typeof(XmlExtensions));

        /// <summary>
        /// Deserializers by type: this constructor builds a new serialization assembly on each call
        /// </summary>
        private static readonly ConcurrentDictionary<Type, XmlSerializer> deserializers = new ConcurrentDictionary<Type, XmlSerializer>();
        #endregion

        #region Public Methods
        /// <summary>
        /// Serializes the given object to its equivalent xml
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <param name="value">Object</param>
        /// <param name="requiredXmlNamespace">Whether Required namespace is required</param>
        /// <param name="requiredXmlDeclaration">Whether Omit xml declaration is required</param>
        /// <returns></returns>
        public static string ToSerializedXml<T>(this T value, bool requiredXmlNamespace = false, bool requiredXmlDeclaration = false) where T : class
        {
            if (value == null)
                return string.Empty;

            try
            {
                // Avoid generating unnecessary namespaces if not needed
                XmlSerializerNamespaces ns = null;
                // An empty prefix mapping stops the serializer from adding its default xsi and xsd
                // namespace declarations.
                if (requiredXmlNamespace)
                    ns = new XmlSerializerNamespaces(new XmlQualifiedName[] { XmlQualifiedName.Empty });
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                using (StringWriter stringWriter = new StringWriter())
                {
                    // A StringWriter always reports UTF-16, so the declaration, when written, says
                    // utf-16 whatever Encoding is set here.
                    var xmlWriterSettings = new XmlWriterSettings
                    {
                        Encoding = new UTF8Encoding(false),//avoid BOM character
                        OmitXmlDeclaration = requiredXmlDeclaration
                    };
                    using (var xmlWriter = XmlWriter.Create(stringWriter, xmlWriterSettings))
                    {
                        // Serialize object -- optionally shed unnecessary namespaces
                        xmlSerializer.Serialize(xmlWriter, value, ns);
                    }

                    return stringWriter.ToString();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Deserializes the given string to a specific type of object
        /// </summary>
        /// <typeparam name="T">Specific Object type</typeparam>
        /// <param name="input">String</param>
        /// <param name="value">Object</param>
        /// <param name="removeNamespaces">Whether Namespace should be removed or not</param>
        /// <returns></returns>
        public static bool TryXmlDeserialize<T>(this string input, out T value, bool removeNamespaces = false)
        {
            try
            {
                // Nested types of T are passed as extra types so that they can also be
                // deserialized.
                XmlSerializer xmlSerializer = deserializers.GetOrAdd(typeof(T), type => new XmlSerializer(type, type.GetNestedTypes()));

                if (removeNamespaces)
                {
                    input = RemoveXmlNamespaces(input);
                }
                using (StringReader stringReader = new StringReader(input))
                {
                    // If parsing fails, value is set to default and the method returns false.
                    value = (T)xmlSerializer.Deserialize(stringReader);
                    if (value != null)
                        return true;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                value = default(T);
            }
            return false;
        }

        /// <summary>
        /// Parse SOAP response from a HTTP response message
        /// </summary>
        /// <returns>Core SOAP response</returns>
        public static bool TryParseSoapEnvelope<T>(this string inputXml, out T value, bool removeNamespaces = true)
        {
            value = default(T);
            try
            {
                // Extract XML from SOAP message
                XDocument soapXml = XDocument.Parse(inputXml);
                XNamespace soapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
                XNode bodyNode = soapXml.Descendants(soapNamespace + "Body").First().FirstNode;

                // Convert the body node to a string
                string bodyString = bodyNode.ToString();
                // Namespaces are stripped by default, because the body keeps the xmlns
                // declarations of the service.
                return TryXmlDeserialize(bodyString, out value, removeNamespaces);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Removes the namespace and namespace prexies(if any) from the xml text string.
        /// </summary>
        /// <param name="xml">Xml string</param>
        /// <returns>Xml string with namespaces removed</returns>
        public static string RemoveXmlNamespaces(string xml)
        {
            // This removes only xmlns declarations. Prefixes on element names such as ns:Item are
            // left in place, so prefixed XML will still hold them.
            const string matchString = @"\sxmlns(:\w+)?='([^']+)'|\sxmlns(:\w+)?=""([^""]+)""";

            return Regex.Replace(xml, matchString, "", RegexOptions.IgnoreCase | RegexOptions.Multiline, TimeSpan.FromMinutes(1));
        }
        #endregion
    }
}
