using System;
using System.Data;
using System.Linq;
using Selletec.ErpLink.Contracts;

namespace Selletec.ErpLink.Mamut.v12
{
    internal class Exporter : IExporter, ISession
    {
        static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(Exporter));
        const int CONTENT_COLUMN_INDEX = 0;

        readonly ConnectionSettings _connection;
        readonly ExportSettings _settings;

        ComponentWrapper _gba;

        bool HasApiQueries
        {
            get { return _settings.Queries.Cast<MamutExportQuery>().Any(query => query.UseApi); }
        }

        public Exporter(ConnectionSettings connection, ExportSettings settings)
        {
            if (connection == null) { throw new ArgumentNullException("connection"); }
            if (settings == null) { throw new ArgumentNullException("settings"); }

            _connection = connection;
            _settings = settings;
        }

        public void Open()
        {
            _connection.Validate();

            if (!HasApiQueries) { return; } // Skips API initialization if there are no query using it.

            ComponentWrapper.InitializeLibrary(_connection.GbaPath);
            _gba = ComponentWrapper.CreateGba();
            _gba.SetProperty("Raiseexceptiononerror", true);

            // Connects to Mamut database
            var connectInfo = ComponentWrapper.CreateConnectInfo();
            connectInfo.Invoke(
                "SetConnectBasicInfo",
                _connection.Server, _connection.Instance, _connection.SystemDatabaseID.GetValueOrDefault(), _connection.CompanyDatabaseID.GetValueOrDefault()
                );
            _gba.Invoke("OpenConnection", connectInfo.Component);

            _log.Debug(String.Format("ApiVersion: \"{0}\" MamutVersion: \"{1}\"", _gba.GetProperty("APIVersion", false), _gba.GetProperty("Mamutversion", false)));

        }

        public void Close()
        {
            _gba = null;
        }

        public void Export(ExportQuery query)
        {
#pragma warning disable CSE0003 // Use expression-bodied members
            Export((MamutExportQuery)query);
#pragma warning restore CSE0003 // Use expression-bodied members
        }

        private void Export(MamutExportQuery exportQuery)
        {
            _log.InfoFormat("Processing query: \"{0}\".", exportQuery.Name);

            if (exportQuery.UseApi)
            {
                MamutAdoExport(exportQuery);
            }
            else
            {
                DirectExport(exportQuery);
            }
        }

        void MamutAdoExport(MamutExportQuery exportQuery)
        {
            if (exportQuery.IsBinary)
            {
                throw new NotSupportedException(String.Format("Export of binary data via Mamut API is not supported. [Query: \"{0}\"]", exportQuery.Name));
            }
            else
            {
                var recordset = ApiHelper.ExecuteQuery(_gba, exportQuery.Query);
                if (ApiHelper.IsEof(recordset))
                {
                    return; // Nothing to export.
                }

                string content = ApiHelper.GetFieldValue(recordset, (object)exportQuery.ContentColumn ?? CONTENT_COLUMN_INDEX).ToString();
                string fileName = exportQuery.NameColumn != null ?
                    ApiHelper.GetFieldValue(recordset, exportQuery.NameColumn).ToString() : exportQuery.Name + ".xml";

                exportQuery.SaveFile(content, fileName, _settings.UploadHandlerName);
            }
        }

        void DirectExport(MamutExportQuery query)
        {
            using (IDataReader reader = new SqlReader(query.ConnectionString ?? _connection.GetConnectionString()).Open(query.Query))
            {
                if (query.IsBinary)
                {
                    DirectReadBinaryFiles(reader, query);
                }
                else
                {
                    DirectReadContent(reader, query);
                }
            }
        }

        void DirectReadContent(IDataReader reader, MamutExportQuery exportQuery)
        {
            if (!reader.Read()) { return; }

            string content = exportQuery.ContentColumn != null ?
                reader[exportQuery.ContentColumn].ToString() :
                reader[CONTENT_COLUMN_INDEX].ToString();

            string fileName = exportQuery.NameColumn != null ?
                (string)reader[exportQuery.NameColumn] : exportQuery.Name + ".xml";
            exportQuery.SaveFile(content, fileName, _settings.UploadHandlerName);
        }

        void DirectReadBinaryFiles(IDataReader reader, MamutExportQuery exportQuery)
        {
            if (String.IsNullOrEmpty(exportQuery.ContentColumn)) { throw new InvalidOperationException("Configuration error: ContentColumn not defined."); }
            if (String.IsNullOrEmpty(exportQuery.NameColumn)) { throw new InvalidOperationException("Configuration error: NameColumn not defined."); }

            int exportCount = 0;
            while (reader.Read())
            {
                byte[] content = (byte[])reader[exportQuery.ContentColumn];

                string name = (string)reader[exportQuery.NameColumn];

                exportQuery.SaveFile(content, name, _settings.UploadHandlerName);
                exportCount++;
            }

            if (exportCount > 0)
            {
                Console.WriteLine("{0} files were exported.", exportCount);
            }
        }
    }
}
