using System;
using System.IO;
using System.Linq;
using Selletec.ErpLink.Contracts;
using Selletec.ErpLink.Mamut.v12;
using Xunit;

namespace Selletec.ErpLink.Mamut.Tests
{
    [Collection("Mamut")]
    public class ExportTests
    {
        readonly StandIns _standIns;

        public ExportTests(StandIns standIns)
        {
            _standIns = standIns;
        }

        void Export(params MamutExportQuery[] queries)
        {
            _standIns.Reset(queries);
            // Both contacts are saved into a freshly reset database, so they get contid 1 and 2 in
            // order, which the 1.txt name below relies on.
            _standIns.Import("<import><contact><set name='Email'>a@b</set><invoke method='save'/></contact><contact><set name='Email'>c@d</set><invoke method='save'/></contact></import>");
            new Program().Start(ImportProgram.AlvaDor, new[] { "export", _standIns.SettingsFile });
        }

        string[] Uploads()
        {
            string folder = Path.Combine(_standIns.ShopFolder, "uploads", "erp");
            // Lists each upload as file name and text, sorted by name; no folder means nothing was
            // uploaded.
            return Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(file => file).Select(file => Path.GetFileName(file) + ": " + File.ReadAllText(file)).ToArray() : new string[0];
        }

        [Fact]
        public void ApiExportUploadsTheFirstRow()
        {
            Export(
                new MamutExportQuery { Name = "emails", UseApi = true, Query = "SELECT email FROM g_contac ORDER BY contid" },
                new MamutExportQuery { Name = "named", UseApi = true, Query = "SELECT contid || '.txt' AS file, email FROM g_contac", ContentColumn = "email", NameColumn = "file" },
                new MamutExportQuery { Name = "none", UseApi = true, Query = "SELECT email FROM g_contac WHERE contid < 0" });

            Assert.Equal(0, Environment.ExitCode);
            // Without NameColumn the file is the query name plus .xml; the named query takes its
            // file name from the first row's file column, 1.txt; the query with no rows uploads
            // nothing.
            Assert.Equal(new[] { "1.txt: a@b", "emails.xml: a@b" }, Uploads());
        }

        [Fact]
        public void ApiRecordsetMovesToTheNextRow()
        {
            Export();
            ComponentWrapper gba = ComponentWrapper.CreateGba();
            gba.Invoke("OpenConnection", ComponentWrapper.CreateConnectInfo().Component);
            object recordset = ApiHelper.ExecuteQuery(gba, "SELECT email FROM g_contac ORDER BY contid");

            // The recordset starts on the first row, so one MoveNext reaches c@d and a second
            // passes the end.
            ApiHelper.MoveNext(recordset);
            Assert.Equal("c@d", ApiHelper.GetFieldValue(recordset, 0));
            ApiHelper.MoveNext(recordset);
            Assert.True(ApiHelper.IsEof(recordset));
        }

        [Fact]
        public void DirectExportUploadsTheFirstRowAndAQueryErrorFailsThatQueryOnly()
        {
            Export(
                new MamutExportQuery { Name = "emails", Query = "SELECT email FROM g_contac ORDER BY contid", ConnectionString = _standIns.SqlConnectionString },
                new MamutExportQuery { Name = "broken", Query = "SELECT email FROM nowhere", ConnectionString = _standIns.SqlConnectionString },
                new MamutExportQuery { Name = "named", Query = "SELECT contid || '.txt' AS file, email FROM g_contac", ContentColumn = "email", NameColumn = "file", ConnectionString = _standIns.SqlConnectionString },
                new MamutExportQuery { Name = "none", Query = "SELECT email FROM g_contac WHERE contid < 0", ConnectionString = _standIns.SqlConnectionString });

            // The broken query makes the exit code 1, yet the queries after it still upload.
            Assert.Equal(1, Environment.ExitCode);
            Assert.Equal(new[] { "1.txt: a@b", "emails.xml: a@b" }, Uploads());
        }

        [Fact]
        public void DirectBinaryExportUploadsEveryRow()
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            // Console output is captured so the export count can be read, and it is restored in
            // finally so later tests write to the real console.
            Console.SetOut(output);
            try
            {
                Export(new MamutExportQuery { Name = "files", IsBinary = true, ContentColumn = "content", NameColumn = "name", ConnectionString = _standIns.SqlConnectionString,
                    Query = "SELECT email || '.bin' AS name, CAST(email AS BLOB) AS content FROM g_contac" });
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Equal(new[] { "a@b.bin: a@b", "c@d.bin: c@d" }, Uploads());
            Assert.Contains("2 files were exported.", output.ToString());
        }

        [Fact]
        public void ExportConfigurationErrorsThrow()
        {
            _standIns.Reset();
            var exporter = new Exporter(_standIns.Connection, new ExportSettings());
            exporter.Open();
            var query = new MamutExportQuery { Name = "files", IsBinary = true, Query = "SELECT 1 AS name", NameColumn = "name", ConnectionString = _standIns.SqlConnectionString };

            // ContentColumn is checked before NameColumn: this query has a name column but no
            // content column.
            Assert.Equal("Configuration error: ContentColumn not defined.", Assert.Throws<InvalidOperationException>(() => exporter.Export(query)).Message);
            query.ContentColumn = "name";
            query.NameColumn = null;
            Assert.Equal("Configuration error: NameColumn not defined.", Assert.Throws<InvalidOperationException>(() => exporter.Export(query)).Message);
            query.UseApi = true;
            // NameColumn is still null here, so the API path throws NotSupportedException for a
            // binary query before, or without, any NameColumn check.
            Assert.Throws<NotSupportedException>(() => exporter.Export(query));
        }
    }
}
