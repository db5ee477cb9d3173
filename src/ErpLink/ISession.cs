namespace Selletec.ErpLink
{
    /// <summary>
    /// A connection to the ERP that is opened before and closed after a job.
    /// </summary>
    public interface ISession
    {
        /// <summary>
        /// Opens the connection.
        /// </summary>
        void Open();

        /// <summary>
        /// Closes the connection.
        /// </summary>
        void Close();
    }
}
