using System;
using System.IO;

namespace Selletec.ErpLink.Mamut.v12
{
    /// <summary>
    /// Mamut Business connection settings.
    /// </summary>
    [Serializable]
    public class ConnectionSettings
    {
        const string DEFAULT_INSTANCE = "Mamut";
        const string DEFAULT_GBA_PATH = @"Mamut\gbaapi.dll";

        /// <summary>
        /// Mamut11 application server network name.
        /// Keep <c>null</c> for direct database access.
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// SQL Server instance name. 
        /// </summary>
        public string Instance { get; set; }

        /// <summary>
        /// Mamut11 system database ID.
        /// </summary>
        public int? SystemDatabaseID { get; set; }

        /// <summary>
        /// Mamut11 system company database ID.
        /// </summary>
        public int? CompanyDatabaseID { get; set; }

        public ConnectionSettings()
        {
            Instance = DEFAULT_INSTANCE;
            GbaPath = Path.Combine(SettingsBase.Get32BitProgramFilesDir(), DEFAULT_GBA_PATH);
        }

        /// <summary>
        /// GBA driver path.
        /// </summary>
        public string GbaPath { get; set; }

        /// <summary>
        /// Verifies the current settings.
        /// </summary>
        /// <exception cref="InvalidOperationException">Something is wrong.</exception>
        public void Validate()
        {
            AssertNotNull(GbaPath, "GbaPath");

            if (Server != null)
            {
                AssertNotNull(Server, "Server");
                AssertNotNull(SystemDatabaseID, "SystemDatabaseID");
                AssertNotNull(CompanyDatabaseID, "CompanyDatabaseID");
            }
            else
            {
                AssertNotNull(ClientPath, "ClientPath");
            }
        }

        private static void AssertNotNull(string value, string name)
        {
            if (String.IsNullOrEmpty(value))
            {
                throw new InvalidOperationException(String.Format("{0} is not defined in the connection settings.", name));
            }
        }

        private static void AssertNotNull(int? value, string name)
        {
            if (!value.HasValue)
            {
                throw new InvalidOperationException(String.Format("{0} is not defined in the connection settings.", name));
            }
        }

        /// <summary>
        /// Gets the configured connection string.
        /// </summary>
        /// <returns></returns>
        public string GetConnectionString()
        {
            if (!SystemDatabaseID.HasValue || !CompanyDatabaseID.HasValue)
            {
                throw new InvalidOperationException("SystemDatabaseID or CompanyDatabaseID not configured.");
            }

            return String.Format(
                "Data Source={0}{1};Initial Catalog=client{2:0000}{3:0000};Integrated Security=SSPI",
                Server, !String.IsNullOrEmpty(Instance) ? @"\" + Instance : String.Empty, SystemDatabaseID.Value, CompanyDatabaseID.Value);
        }

        /// <summary>
        /// Mamut Business application files path.
        /// </summary>
        public string ClientPath { get; set; }
    }
}
