using System;
using System.Collections.Generic;

namespace Selletec.ErpLink.Contracts
{
    /// <summary>
    /// One export: its queries and the web shop handler that receives their files.
    /// </summary>
    [Serializable]
    public class ExportSettings
    {
        /// <summary>
        /// The web shop handler that receives the exported files.
        /// </summary>
        public string UploadHandlerName { get; set; }

        /// <summary>
        /// The queries to export.
        /// </summary>
        public List<ExportQuery> Queries { get; set; }

        public ExportSettings()
        {
            Queries = new List<ExportQuery>();
        }
    }
}
