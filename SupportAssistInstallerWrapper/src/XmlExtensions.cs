using System;
using System.Collections.Concurrent;
using System.IO;
using System.Xml.Serialization;

namespace Torritix.SupportAssist.Client.SupportAssistInstallerWrapper
{
    public static class XmlExtensions
    {
        /// <summary>
        /// Serializers by type: this constructor builds a new serialization assembly on each call.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, XmlSerializer> serializers = new ConcurrentDictionary<Type, XmlSerializer>();

        #region Public methods

        /// <summary>
        /// Parse the string based on owner class and validate the output.
        /// </summary>
        /// <param name="input">Xml string input</param>
        /// <returns>True if parsing succeeds, else false.</returns>
        public static bool TryXmlDeserialize<T>(this string input, out T value)
        {
            bool status = false;
            try
            {
                // Nested types are registered so that members whose types are declared inside T
                // can be deserialized.
                XmlSerializer serializer = serializers.GetOrAdd(typeof(T), type => new XmlSerializer(type, type.GetNestedTypes()));
                using (StringReader reader = new StringReader(input))
                {
                    value = (T)serializer.Deserialize(reader);
                    // A successful parse that yields null still returns false.
                    if (value != null)
                    {
                        status = true;
                    }
                }
            }
            catch
            {
                // Any malformed input or type error ends here and returns false with a default
                // value.
                value = default;
            }

            return status;
        }

        #endregion
    }
}
