/*
 * Runs one import or export job of an ERP link, chosen by the command-line arguments. Start sets
 * up logging, loads the settings and sets the shared ServiceAgent.Current, which Import, Export
 * and ExportQuery.SaveFile all depend on, so it must come before either job runs. Import turns
 * each pending web shop order into an import script with XSLT, hands it to the importer and
 * reports the ERP order id back. Export runs every query of every export through a new exporter.
 * Both wrap their work in InSession, and a failing order or query is logged and sets exit code 1
 * without stopping the rest.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using log4net;
using log4net.Config;
using log4net.Repository;
using Selletec.ErpLink.Contracts;
using Selletec.ErpLink.Xml;

namespace Selletec.ErpLink
{
    /// <summary>
    /// Starts the import and export jobs of an ERP link.
    /// </summary>
    /// <typeparam name="TSettings">The link's settings.</typeparam>
    public abstract class ProgramBase<TSettings> where TSettings : SettingsBase
    {
        /// <summary>
        /// Keyed on the open generic type, so every closed ProgramBase shares one logger.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(ProgramBase<>));
        private const string DEFAULT_SETTINGS_FILE = "Settings.xml";

        /// <summary>
        /// The loaded settings.
        /// </summary>
        protected TSettings Settings { get; private set; }

        /// <summary>
        /// Creates the importer of orders.
        /// </summary>
        protected abstract IImporter CreateImporter();

        /// <summary>
        /// Creates the exporter of one export.
        /// </summary>
        protected abstract IExporter CreateExporter(ExportSettings settings);

        /// <summary>
        /// Runs the job named by the arguments: <c>import|export [settings file]</c>.
        /// </summary>
        public void Start(ImportProgram program, string[] args)
        {
            ILoggerRepository repository = LogManager.GetRepository(typeof(ProgramBase<>).Assembly);
            // An existing log4net configuration is kept; console logging is added only when none
            // was loaded.
            if (!repository.Configured)
            {
                BasicConfigurator.Configure(repository);
            }

            // Exactly one or two arguments, and the first must be "import" or "export" in lower
            // case; for example, "Import" is rejected with exit code 1.
            if (args.Length < 1 || args.Length > 2 || (args[0] != "import" && args[0] != "export"))
            {
                Console.Error.WriteLine("Usage: ErpLink.Mamut import|export [settings file]");
                Environment.ExitCode = 1;
                return;
            }

            // The settings supply ServiceUrl, so they must load before the agent is built.
            Settings = LoadSettings(args.Length > 1 ? args[1] : DEFAULT_SETTINGS_FILE);
            ServiceAgent.Current = new ServiceAgent(Settings.ServiceUrl, program);

            if (args[0] == "import")
            {
                Import();
            }
            else
            {
                Export();
            }
        }

        private static TSettings LoadSettings(string fileName)
        {
            // XmlSerializer can read derived query types, such as MamutExportQuery, only when it
            // is told about them; only the settings type's own assembly is scanned.
            Type[] queryTypes = typeof(TSettings).Assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(ExportQuery))).ToArray();
            using (var stream = File.OpenRead(fileName))
            {
                return (TSettings)new XmlSerializer(typeof(TSettings), queryTypes).Deserialize(stream);
            }
        }

        private void Import()
        {
            IImporter importer = CreateImporter();
            InSession(importer, () =>
            {
                // Compiled once and reused for every order.
                var transform = new XslCompiledTransform();
                transform.Load(Settings.ImportTransform);
                var arguments = new XsltArgumentList();
                var extensionProvider = importer as IExtensionProvider;
                if (extensionProvider != null)
                {
                    extensionProvider.AddXsltExtensions(arguments);
                }

                foreach (XmlDocument order in ServiceAgent.Current.GetOrders())
                {
                    // Read outside the try, so the error log can still name the order.
                    string orderId = order.DocumentElement.GetAttribute("id");
                    try
                    {
                        var script = new XmlDocument();
                        // Disposing the writer completes the appended nodes before the script is
                        // passed to the importer.
                        using (XmlWriter writer = script.CreateNavigator().AppendChild())
                        {
                            transform.Transform(order, arguments, writer);
                        }

                        string erpOrderId = importer.Import(script);
                        // The order is marked only after the importer succeeds, so a failed order
                        // stays pending for the next run.
                        ServiceAgent.Current.SetOrderImported(orderId, erpOrderId);
                        _log.InfoFormat("Order \"{0}\" imported as \"{1}\".", orderId, erpOrderId);
                        // The pause follows only successful imports.
                        Thread.Sleep(Settings.ImportDelayMs);
                    }
                    catch (Exception ex)
                    {
                        _log.Error(String.Format("Import of order \"{0}\" failed.", orderId), ex);
                        Environment.ExitCode = 1;
                    }
                }
            });
        }

        private void Export()
        {
            foreach (ExportSettings exportSettings in Settings.Exports)
            {
                // Each export gets its own exporter and its own Open and Close.
                IExporter exporter = CreateExporter(exportSettings);
                InSession(exporter, () =>
                {
                    foreach (ExportQuery query in exportSettings.Queries)
                    {
                        try
                        {
                            exporter.Export(query);
                        }
                        catch (Exception ex)
                        {
                            _log.Error(String.Format("Export of query \"{0}\" failed.", query.Name), ex);
                            Environment.ExitCode = 1;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Runs the work between Open and Close when the job is an <see cref="ISession"/>.
        /// </summary>
        private static void InSession(object job, Action work)
        {
            // A job that is not an ISession runs without Open or Close.
            var session = job as ISession;
            if (session != null)
            {
                session.Open();
            }

            // Open sits outside the try, so a failed Open skips Close and its exception leaves the
            // job. Once Open succeeds, Close runs even when the work throws.
            try
            {
                work();
            }
            finally
            {
                if (session != null)
                {
                    session.Close();
                }
            }
        }
    }
}
