using System;
using System.Globalization;
using System.IO;

namespace Peltania.Electronics
{
    /// <summary>
    /// Starts the program: checks the licence, then loads a design, validates it and, when an
    /// output file is named and the design has no error, exports it.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Numbers become formula and file text in the current culture, so the program runs
            // under the invariant one.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            if (!new LicenseGateway().Validate())
            {
                Console.WriteLine("No valid licence was found.");
                return 1;
            }
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: Electronics <design.fpx> [<output.sNp|output.csv|output.txt>]");
                return 2;
            }

            // Load validates the design and posts its errors as messages; a design with errors
            // is not exported.
            HFDiagram diagram = (HFDiagram)CircuitDiagram.Load(args[0]);
            if (args.Length > 1 && !diagram.HasError)
            {
                string extension = Path.GetExtension(args[1]);
                ExportType type = TouchstoneHelper.IsTouchstone(extension) ? ExportType.Touchstone
                    : extension.Equals(".csv", StringComparison.OrdinalIgnoreCase) ? ExportType.Csv : ExportType.Ascii;
                new FileExporter(type, diagram).Export(args[1]);
            }
            foreach (Message message in diagram.Messages)
            {
                Console.WriteLine(message.Type + ": " + message.Content);
            }
            return diagram.HasError ? 1 : 0;
        }
    }
}
