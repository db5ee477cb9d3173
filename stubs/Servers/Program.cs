// Starts a stand-in until it is killed: `shop <prefix> <folder>` (the web shop).
using System;
using System.Threading;

namespace Selletec.ErpLink.Mamut.StandIns
{
    static class Program
    {
        static void Main(string[] args)
        {
            new WebShop(args[1], args[2]).Start();
            Console.WriteLine("{0} stand-in started.", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
