/*
 * Checks that Program.Main, given a design file but no valid licence, fails with a non-zero code
 * and prints the licence message instead of usage help.
 */
using System;
using System.IO;
using Xunit;

namespace Peltania.Electronics.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void StartRefusesWithoutLicence()
        {
            // Console output is redirected for the assertions and restored in finally so later
            // tests still write to the real console.
            TextWriter original = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                int code = Program.Main(new[] { "design.fpx" });

                Assert.NotEqual(0, code);
                Assert.Contains("No valid licence was found.", output.ToString());
                Assert.DoesNotContain("Usage", output.ToString());
            }
            finally
            {
                Console.SetOut(original);
            }
        }
    }
}
