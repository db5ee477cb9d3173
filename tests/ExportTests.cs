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
            _standIns.Import("<import><contact><set name='Email'>a@b</set><invoke method='save'/></contact><contact><set name='Email'>c@d</set><invoke method='save'/></contact></import>");
            new Program().Start(ImportProgram.AlvaDor, new[] { "export", _standIns.SettingsFile });
        }

        string[] Uploads()
        {
            string folder = Path.Combine(_standIns.ShopFolder, "uploads", "erp");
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
            Assert.Equal(new[] { "1.txt: a@b", "emails.xml: a@b" }, Uploads());
        }

        [Fact]
        public void BinaryExportThroughTheApiIsNotSupported()
        {
            var query = new MamutExportQuery { Name = "files", UseApi = true, IsBinary = true };
            var exporter = new Exporter(_standIns.Connection, new ExportSettings { Queries = { query } });
            exporter.Open();

            Assert.Throws<NotSupportedException>(() => exporter.Export(query));
        }
    }
}
