/*
 * Provides the shared xUnit collection fixture for the "Mamut" tests, built once and disposed
 * after the last test of the collection. The constructor starts a WebShop HTTP server and a
 * TdsServer on loopback. Each test then calls Reset, which points MAMUT_STANDIN_DB at a new SQLite
 * file, recreates the shop folder and writes a settings file. Import and Sql both act on the
 * database that Reset chose, so Reset must run first. Dispose stops both servers and deletes the
 * temporary folder holding every database and shop file.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Data.Sqlite;
using Selletec.ErpLink.Contracts;
using Selletec.ErpLink.Mamut.StandIns;
using Selletec.ErpLink.Mamut.v12;
using Xunit;

namespace Selletec.ErpLink.Mamut.Tests
{
    /// <summary>
    /// The stand-in servers on free loopback ports, shared by all tests, and a new Mamut
    /// database and shop folder for each test that asks.
    /// </summary>
    [CollectionDefinition("Mamut")]
    public class StandIns : ICollectionFixture<StandIns>, IDisposable
    {
        /// <summary>
        /// A random folder under the temp path, deleted recursively in Dispose.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly WebShop _shop;
        readonly TdsServer _tds = new TdsServer(0);

        public StandIns()
        {
            // Binding to port 0 lets the OS pick a free port. The listener is stopped right away
            // so that WebShop can bind the same port through Url.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = String.Format("http://127.0.0.1:{0}/shop/", ((IPEndPoint)listener.LocalEndpoint).Port);
            listener.Stop();
            _shop = new WebShop(Url, Path.Combine(_folder, "shop"));
            _shop.Start();
            _tds.Start();
        }

        public string Url { get; private set; }

        public string SqlConnectionString
        {
            // Uses the "host,port" form of Data Source to reach the TdsServer's port.
            get { return String.Format("Data Source=127.0.0.1,{0};User ID=mamut;Password=mamut", _tds.Port); }
        }

        public string ShopFolder
        {
            get { return Path.Combine(_folder, "shop", "AlvaDor"); }
        }

        public string SettingsFile
        {
            get { return Path.Combine(_folder, "Settings.xml"); }
        }

        public ConnectionSettings Connection
        {
            get
            {
                // A new object on each get, so callers can change it freely.
                return new ConnectionSettings
                {
                    Server = "127.0.0.1", Instance = "", SystemDatabaseID = 1, CompanyDatabaseID = 1,
                    GbaPath = Path.Combine(AppContext.BaseDirectory, "gbaapi.dll")
                };
            }
        }

        /// <summary>
        /// Starts a test on an empty database and shop, with a settings file of these queries.
        /// </summary>
        public void Reset(params MamutExportQuery[] queries)
        {
            // Each Reset picks a new file name, so tests never share a database; old files remain
            // until Dispose removes the folder.
            Environment.SetEnvironmentVariable("MAMUT_STANDIN_DB", Path.Combine(_folder, Path.GetRandomFileName() + ".db"));
            if (Directory.Exists(ShopFolder))
            {
                Directory.Delete(ShopFolder, true);
            }
            // Recreating the folder also restores the empty orders subfolder.
            Directory.CreateDirectory(Path.Combine(ShopFolder, "orders"));
            Environment.ExitCode = 0;

            var settings = new Settings { ServiceUrl = Url, ImportDelayMs = 0, ImportTransform = Path.Combine(AppContext.BaseDirectory, "v12", "Import.xslt"), Connection = Connection };
            // One export with the "erp" upload handler, whose query list is typed as the base
            // ExportQuery.
            settings.Exports.Add(new ExportSettings { UploadHandlerName = "erp", Queries = queries.Cast<ExportQuery>().ToList() });
            using (var stream = File.Create(SettingsFile))
            {
                // MamutExportQuery is passed as an extra type so XmlSerializer can write those
                // derived items in the base-typed list.
                new XmlSerializer(typeof(Settings), new[] { typeof(MamutExportQuery) }).Serialize(stream, settings);
            }
        }

        /// <summary>
        /// Imports a script through a new importer, as one order.
        /// </summary>
        public string Import(string script)
        {
            // A new importer per call, opened before Import; the returned string is the imported
            // order's id.
            var importer = new Importer(Connection);
            importer.Open();
            var document = new XmlDocument();
            document.LoadXml(script);
            return importer.Import(document);
        }

        /// <summary>
        /// Runs SQL on the test's database and gives the first value.
        /// </summary>
        public object Sql(string sql)
        {
            // Reads the same variable Reset set, so it queries the current test's file.
            // ExecuteScalar returns the first column of the first row, or null when there are no
            // rows.
            using (var connection = new SqliteConnection("Data Source=" + Environment.GetEnvironmentVariable("MAMUT_STANDIN_DB")))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            _shop.Stop();
            _tds.Stop();
            // Pooled SQLite connections would keep the .db files open and block the folder delete
            // below.
            SqliteConnection.ClearAllPools();
            Directory.Delete(_folder, true);
        }
    }
}
