/*
 * Checks the order in which ConnectionSettings.Validate names a missing setting, and how
 * GetConnectionString builds the SQL Server data source and the client database name.
 */
using System;
using Selletec.ErpLink.Mamut.v12;
using Xunit;

namespace Selletec.ErpLink.Mamut.Tests
{
    [Collection("Mamut")]
    public class ConnectionSettingsTests
    {
        [Fact]
        public void ValidateNamesTheMissingSetting()
        {
            var settings = new ConnectionSettings { GbaPath = null, ClientPath = "client" };
            Assert.Equal("GbaPath is not defined in the connection settings.", Assert.Throws<InvalidOperationException>(() => settings.Validate()).Message);

            // Defaults pass the GbaPath check, so GbaPath has a default; with Server set, as
            // below, ClientPath is no longer asked for.
            settings = new ConnectionSettings();
            Assert.Equal("ClientPath is not defined in the connection settings.", Assert.Throws<InvalidOperationException>(() => settings.Validate()).Message);

            settings = new ConnectionSettings { Server = "erp", SystemDatabaseID = 1 };
            Assert.Equal("CompanyDatabaseID is not defined in the connection settings.", Assert.Throws<InvalidOperationException>(() => settings.Validate()).Message);

            settings.CompanyDatabaseID = 2;
            settings.Validate();
        }

        [Fact]
        public void ConnectionStringNamesServerInstanceAndClientDatabase()
        {
            var settings = new ConnectionSettings { Server = "erp", SystemDatabaseID = 1, CompanyDatabaseID = 23 };
            // The catalog is client plus SystemDatabaseID and CompanyDatabaseID, four digits each:
            // 1 and 23 give client00010023; the default instance is Mamut.
            Assert.Equal(@"Data Source=erp\Mamut;Initial Catalog=client00010023;Integrated Security=SSPI", settings.GetConnectionString());

            // An empty instance drops the backslash along with the instance name.
            settings.Instance = String.Empty;
            Assert.Equal("Data Source=erp;Initial Catalog=client00010023;Integrated Security=SSPI", settings.GetConnectionString());

            settings.CompanyDatabaseID = null;
            Assert.Throws<InvalidOperationException>(() => settings.GetConnectionString());
        }
    }
}
