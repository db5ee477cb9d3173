using System;
using System.Collections.Generic;
using Selletec.ErpLink.Contracts;

namespace Selletec.ErpLink
{
    /// <summary>
    /// Settings that every ERP link has.
    /// </summary>
    [Serializable]
    public class SettingsBase
    {
        /// <summary>
        /// Pause after each imported order, in milliseconds.
        /// </summary>
        public int ImportDelayMs { get; set; }

        /// <summary>
        /// The web shop address, ending in '/'.
        /// </summary>
        public string ServiceUrl { get; set; }

        /// <summary>
        /// Path of the XSLT that makes the import script of an order.
        /// </summary>
        public string ImportTransform { get; set; }

        /// <summary>
        /// The exports.
        /// </summary>
        public List<ExportSettings> Exports { get; set; }

        public SettingsBase()
        {
            Exports = new List<ExportSettings>();
        }

        /// <summary>
        /// Gets the folder of 32-bit programs.
        /// </summary>
        public static string Get32BitProgramFilesDir()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        }
    }
}
