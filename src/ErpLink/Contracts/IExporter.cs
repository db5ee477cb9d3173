namespace Selletec.ErpLink.Contracts
{
    /// <summary>
    /// Exports the results of ERP queries to the web shop.
    /// </summary>
    public interface IExporter
    {
        /// <summary>
        /// Runs the query and uploads what it finds.
        /// </summary>
        void Export(ExportQuery query);
    }
}
