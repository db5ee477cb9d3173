using System;
using System.Text;

namespace Selletec.ErpLink.Contracts
{
    /// <summary>
    /// A query whose result is exported as a file.
    /// </summary>
    [Serializable]
    public class ExportQuery
    {
        /// <summary>
        /// The query name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The query text.
        /// </summary>
        public string Query { get; set; }

        /// <summary>
        /// Uploads the text as a UTF-8 file.
        /// </summary>
        public void SaveFile(string content, string fileName, string uploadHandlerName)
        {
            SaveFile(Encoding.UTF8.GetBytes(content), fileName, uploadHandlerName);
        }

        /// <summary>
        /// Uploads the file to the web shop handler.
        /// </summary>
        public void SaveFile(byte[] content, string fileName, string uploadHandlerName)
        {
            ServiceAgent.Current.Upload(uploadHandlerName, fileName, content);
        }
    }
}
