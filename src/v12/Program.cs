/*
 * Console entry point that starts the shared program base with the AlvaDor program id and supplies
 * an importer and an exporter, both built from the settings' connection details.
 */
using Selletec.ErpLink.Contracts;
using Selletec.ErpLink.Xml;

namespace Selletec.ErpLink.Mamut.v12
{
    class Program : ProgramBase<Settings>
    {
        static void Main(string[] args)
        {
            new Program().Start(ImportProgram.AlvaDor, args);
        }

        protected override IImporter CreateImporter()
        {
            return new Importer(Settings.Connection);
        }

        protected override IExporter CreateExporter(ExportSettings settings)
        {
            return new Exporter(Settings.Connection, settings);
        }
    }
}
