/*
 * Tests of CMColor's HSV and HSL constructors, blending, grey value and tolerance checks, and of
 * cloning CMGradient and CMReflectivity.
 */
using CymeTec;
using Xunit;

namespace CymeTec.Tests
{
    public class ColorTests
    {
        private static void AssertColor(double r, double g, double b, CMColor c)
        {
            Assert.True(c.AreWithinTolerance(new CMColor(r, g, b), 1e-6), c.ToString());
        }

        [Fact]
        public void FromHsvCoversEverySectorAndWrapsTheHue()
        {
            // Hue is in degrees and selects one of six 60-degree sectors; each case here sits
            // mid-sector, so one channel is 0.5.
            AssertColor(1, 0, 0, CMColor.FromHSV(0, 1, 1, 1));
            AssertColor(0.5, 1, 0, CMColor.FromHSV(90, 1, 1, 1));
            AssertColor(0, 1, 0.5, CMColor.FromHSV(150, 1, 1, 1));
            AssertColor(0, 0.5, 1, CMColor.FromHSV(210, 1, 1, 1));
            AssertColor(0.5, 0, 1, CMColor.FromHSV(270, 1, 1, 1));
            AssertColor(1, 0, 0.5, CMColor.FromHSV(330, 1, 1, 1));
            // Hue wraps, so -30 gives the same as 330 and 810 the same as 90.
            AssertColor(1, 0, 0.5, CMColor.FromHSV(-30, 1, 1, 1));
            AssertColor(0.5, 1, 0, CMColor.FromHSV(810, 1, 1, 1));
            // Zero saturation gives grey at the value, and zero value gives black for any hue.
            AssertColor(0.4, 0.4, 0.4, CMColor.FromHSV(123, 0, 0.4, 1));
            AssertColor(0, 0, 0, CMColor.FromHSV(123, 1, 0, 1));
            Assert.Equal(0.25, CMColor.FromHSV(0, 1, 1, 0.25).Alpha);
        }

        [Fact]
        public void FromHslTakesPercentsAndGivesLinearChannels()
        {
            // Saturation, lightness and alpha are percents, so alpha 50 becomes 0.5.
            CMColor red = CMColor.FromHSL(0, 100, 50, 50);
            AssertColor(1, 0, 0, red);
            Assert.Equal(0.5, red.Alpha, 6);
            // sRGB 0.5 grey is about 0.214 in linear terms.
            AssertColor(0.21404114, 0.21404114, 0.21404114, CMColor.FromHSL(200, 0, 50, 100));
            // Hue 120 at 25% lightness is sRGB (0, 0.5, 0); the low part of the curve is linear.
            AssertColor(0, 0.21404114, 0, CMColor.FromHSL(120, 100, 25, 100));
            // A 2% grey is below the sRGB cutoff of 0.04045, so it is only divided by 12.92.
            AssertColor(0.02 / 12.92, 0.02 / 12.92, 0.02 / 12.92, CMColor.FromHSL(0, 0, 2, 100));
            AssertColor(0, 0, 1, CMColor.FromHSL(240, 100, 50, 100));
        }

        [Fact]
        public void BlendAtAndBetweenTheEnds()
        {
            CMColor a = new CMColor(1.0, 0.0, 0.5, 1.0);
            CMColor b = new CMColor(0.0, 1.0, 0.5, 0.0);
            CMColor quarter = CMColor.BlendColors(a, b, 0.25);
            // The weight belongs to the first color: 0.25 × a + 0.75 × b gives red 0.25 and green
            // 0.75.
            AssertColor(0.25, 0.75, 0.5, quarter);
            Assert.Equal(0.25, quarter.Alpha, 9);

            // Weights outside 0 to 1 clamp, -1 giving b and 2 giving a, returned as new instances.
            CMColor low = CMColor.BlendColors(a, b, -1);
            CMColor high = CMColor.BlendColors(a, b, 2);
            Assert.True(CMColor.AreEqual(b, low));
            Assert.True(CMColor.AreEqual(a, high));
            Assert.NotSame(b, low);
            Assert.NotSame(a, high);
        }

        [Fact]
        public void GrayscaleEqualityAndTolerance()
        {
            // Red weighs 0.299 in the grey value, and mid grey is expected as 127 / 255 rather
            // than 0.5.
            Assert.Equal(0.299, new CMColor(1.0, 0.0, 0.0).ToGrayscale(), 9);
            Assert.Equal(127 / 255.0, new CMColor(0.5, 0.5, 0.5).ToGrayscale(), 9);

            CMColor c = new CMColor(0.5, 0.5, 0.5, 0.1);
            // AreEqual ignores alpha and allows channel differences under 0.001: 0.0009 passes,
            // 0.001 fails.
            Assert.True(CMColor.AreEqual(c, new CMColor(0.5009, 0.5, 0.4991, 1.0)));
            Assert.False(CMColor.AreEqual(c, new CMColor(0.501, 0.5, 0.5)));
            Assert.True(c.AreWithinTolerance(new CMColor(0.55, 0.45, 0.5), 0.06));
            Assert.False(c.AreWithinTolerance(new CMColor(0.55, 0.45, 0.5), 0.05));
        }

        [Fact]
        public void GradientAverageAndClone()
        {
            CMGradient g = new CMGradient(new CMColor(0.2, 0.4, 0.6, 0.2), new CMColor(0.4, 0.8, 1.0, 0.4), 2, 45, CMGradientStyle.kGradientStyleRadial);
            CMColor average = g.AverageColor();
            // The result is the mean of the two end colors, with alpha 1 instead of their mean
            // 0.3.
            AssertColor(0.3, 0.6, 0.8, average);
            Assert.Equal(1.0, average.Alpha);

            CMGradient copy = g.Clone();
            // Clone copies the end colors, so editing the copy's start color leaves the original
            // alone.
            copy.StartColor.Red = 0.9;
            Assert.Equal(0.2, g.StartColor.Red);
            Assert.Equal(CMGradientStyle.kGradientStyleRadial, copy.Style);
            Assert.Equal(45.0, copy.Angle);
        }

        [Fact]
        public void ReflectivityEqualityNeedsTheSameFocus()
        {
            CMReflectivity r = new CMReflectivity();
            // The doubles may differ by under 0.001, but the focus must match exactly.
            Assert.True(r.AreEqual(new CMReflectivity(0.7505, 0.4995, 1.0, 30)));
            Assert.False(r.AreEqual(new CMReflectivity(0.75, 0.5, 1.0, 31)));
            Assert.False(r.AreEqual(new CMReflectivity(0.75, 0.5, 1.002, 30)));
            CMReflectivity copy = r.Clone();
            copy.Focus = 5;
            Assert.Equal(30, r.Focus);
        }
    }
}
