using System.Xml.Xsl;

namespace Selletec.ErpLink.Xml
{
    /// <summary>
    /// Gives extension objects to the import transform.
    /// </summary>
    public interface IExtensionProvider
    {
        /// <summary>
        /// Adds the extension objects to the transform's arguments.
        /// </summary>
        void AddXsltExtensions(XsltArgumentList argumentList);
    }
}
