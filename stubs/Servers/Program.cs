// Starts a stand-in until it is killed: `shop <prefix> <folder>` (the web shop) or
// `tds <port>` (Mamut's SQL Server).
using System;
using System.Threading;

namespace Selletec.ErpLink.Mamut.StandIns
{
    static class Program
    {
        static void Main(string[] args)
        {
            if (args[0] == "shop")
            {
                new WebShop(args[1], args[2]).Start();
            }
            else
            {
                new TdsServer(Int32.Parse(args[1])).Start();
            }
            Console.WriteLine("{0} stand-in started.", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
