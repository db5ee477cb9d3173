using System;
using Selletec.ErpLink.Contracts;

namespace Selletec.ErpLink.Mamut.v12
{
    /// <summary>
    /// A Mamut export query.
    /// </summary>
    [Serializable]
    public class MamutExportQuery : ExportQuery
    {
        /// <summary>
        /// Runs the query through the Mamut API instead of reading the database directly.
        /// </summary>
        public bool UseApi { get; set; }

        /// <summary>
        /// Every row is a binary file.
        /// </summary>
        public bool IsBinary { get; set; }

        /// <summary>
        /// The column of the file content; the first column when not set.
        /// </summary>
        public string ContentColumn { get; set; }

        /// <summary>
        /// The column of the file name; the query name with ".xml" when not set.
        /// </summary>
        public string NameColumn { get; set; }

        /// <summary>
        /// The database connection string; the one of the connection settings when not set.
        /// </summary>
        public string ConnectionString { get; set; }
    }
}
