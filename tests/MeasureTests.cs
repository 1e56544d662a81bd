/*
 * Tests the Evnolio.Measure unit registry on simple units, composite units and units of different
 * dimensions.
 */
using System;
using Evnolio.Measure;
using Xunit;

namespace Evnolio.Tests
{
    public class MeasureTests
    {
        [Fact]
        public void RegistryConvertsSimpleAndCompositeUnitsAndRefusesOtherDimensions()
        {
            var registry = new Registry();

            // 12 inches make 1 foot.
            Assert.Equal(1.0, registry.Convert(Registry.parseUnits("inches"), Registry.parseUnits("feet"), 12), 12);

            var acceleration = Registry.parseUnits("m/s^2");
            // parseUnits maps each unit to its exponent: "m/s^2" gives m to 1 and s to -2.
            Assert.Equal(1, acceleration["m"]);
            Assert.Equal(-2, acceleration["s"]);
            // Composite units convert factor by factor: 1 ft/s^2 is 0.3048 m/s^2.
            Assert.Equal(0.3048, registry.Convert(Registry.parseUnits("ft/s^2"), acceleration, 1), 12);

            // Metres and seconds differ in dimension, so Convert throws instead of returning a
            // number.
            Assert.Throws<Exception>(() => registry.Convert(Registry.parseUnits("m"), Registry.parseUnits("s"), 1));
        }
    }
}
