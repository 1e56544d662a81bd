// Stand-in of the Evnolio SDK's unit conversion (Evnolio.SDK.Units): hands on to Evnolio.Measure's unit registry.
using System.Collections.Generic;
using System.Linq;
using Evnolio.Measure;

namespace Evnolio.SDK
{
    /// <summary>
    /// Converts values between unit expressions such as "m", "meters", "feet" or "ft/s^2".
    /// </summary>
    public static class Units
    {
        private static readonly Registry registry = new Registry();

        public static double Convert(string fromUnit, string toUnit, double value)
        {
            return registry.Convert(Registry.parseUnits(fromUnit), Registry.parseUnits(toUnit), value);
        }

        public static List<double> Convert(string fromUnit, string toUnit, List<double> values)
        {
            var converter = registry.GetConverterFor(Registry.parseUnits(fromUnit), Registry.parseUnits(toUnit));
            return values.Select(converter.apply).ToList();
        }
    }
}
