using System.IO;
using System.Xml.Serialization;

namespace Torritix.SupportAssist.Client.SupportAssistInstallerWrapper
{
    public static class XmlExtensions
    {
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
                XmlSerializer serializer = new XmlSerializer(typeof(T), typeof(T).GetNestedTypes());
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
