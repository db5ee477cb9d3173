/*
 * Checks that an unknown command writes the usage line to standard error and sets the process exit
 * code to 1.
 */
using System;
using System.IO;
using Selletec.ErpLink.Mamut.v12;
using Xunit;

namespace Selletec.ErpLink.Mamut.Tests
{
    [Collection("Mamut")]
    public class ProgramTests
    {
        [Fact]
        public void WrongCommandPrintsUsageAndFails()
        {
            // The original error writer is restored in finally, so later tests do not write into
            // this StringWriter even if Start throws.
            TextWriter error = Console.Error;
            var output = new StringWriter();
            Console.SetError(output);
            try
            {
                // ExitCode is process-wide, so it is cleared before the call and again after the
                // assert to keep 1 from leaking into other tests.
                Environment.ExitCode = 0;
                new Program().Start(ImportProgram.AlvaDor, new[] { "sync" });
            }
            finally
            {
                Console.SetError(error);
            }

            Assert.StartsWith("Usage: ErpLink.Mamut import|export [settings file]", output.ToString());
            Assert.Equal(1, Environment.ExitCode);
            Environment.ExitCode = 0;
        }
    }
}
