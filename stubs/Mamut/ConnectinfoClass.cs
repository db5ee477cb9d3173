// Stand-in for Mamut's API: connection info. The stand-in has one database, so nothing is read.
namespace Interop.GBA
{
    /// <summary>
    /// Where to connect.
    /// </summary>
    public class ConnectinfoClass
    {
        /// <summary>
        /// Sets the server, instance and databases.
        /// </summary>
        public void SetConnectBasicInfo(string server, string instance, int systemDb, int companyDb)
        {
        }
    }
}
