using System;
using System.Xml;

namespace Selletec.ErpLink.Xml
{
    /// <summary>
    /// Reads attributes of import script elements.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// Gets an attribute's value.
        /// </summary>
        /// <returns>The value, or <c>null</c> when the attribute is absent and not required.</returns>
        /// <exception cref="ApplicationException">A required attribute is absent.</exception>
        public static string GetAttribute(XmlElement element, string name, bool required)
        {
            XmlAttribute attribute = element.Attributes[name];
            if (attribute == null && required)
            {
                throw new ApplicationException(String.Format("Attribute '{1}' is missing in element '{0}'.", element.Name, name));
            }
            return attribute != null ? attribute.Value : null;
        }

        /// <summary>
        /// Gets a boolean attribute's value, or the default value when the attribute is absent.
        /// </summary>
        public static bool GetBoolAttribute(XmlElement element, string name, bool defaultValue)
        {
            string value = GetAttribute(element, name, false);
            return value != null ? XmlConvert.ToBoolean(value) : defaultValue;
        }
    }
}
