using System.Xml;

namespace Selletec.ErpLink.Xml
{
    /// <summary>
    /// Imports an order script into the ERP.
    /// </summary>
    public interface IImporter
    {
        /// <summary>
        /// Imports the order script made by the import transform.
        /// </summary>
        /// <param name="orderXml">The import script of one order.</param>
        /// <returns>The ERP order id, or <c>null</c> when the script made no order.</returns>
        string Import(XmlDocument orderXml);
    }
}
