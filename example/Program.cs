using System;
using System.Globalization;
using Evnolio.Measure;

namespace Evnolio.Example
{
    /// <summary>
    /// Short uses of the project's parts. The first argument names the example, the rest are its input.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                switch (args.Length > 0 ? args[0] : string.Empty)
                {
                    case "measure":
                        return Measure(args);
                    default:
                        Console.Error.WriteLine("usage: Evnolio.Example measure <value> <from units> <to units>");
                        return 2;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("error: " + e.Message);
                return 1;
            }
        }

        /// <summary>
        /// Converts a value between two unit expressions, e.g. "measure 12 inches feet" or "measure 1 ft/s^2 m/s^2".
        /// </summary>
        private static int Measure(string[] args)
        {
            var value = double.Parse(args[1], CultureInfo.InvariantCulture);
            var result = new Registry().Convert(Registry.parseUnits(args[2]), Registry.parseUnits(args[3]), value);
            Console.WriteLine("{0} {1} = {2} {3}", args[1], args[2], result.ToString("R", CultureInfo.InvariantCulture), args[3]);
            return 0;
        }
    }
}
