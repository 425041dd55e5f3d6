/*
 * xUnit checks of CMPlot built from raw (x, y) pairs: YValueAtX must interpolate linearly between
 * neighbouring points in either point order and clamp to the end values outside them, while
 * YMaxInRange uses inclusive bounds and treats (0, 0) as the whole plot.
 */
using System.Collections.Generic;
using System.Windows;
using CMControlLibrary;
using Xunit;

namespace CMControlLibrary.Tests
{
    public class PlotTests
    {
        /// <summary>
        /// Takes the arguments as x, y pairs, so an odd count runs past the array's end.
        /// </summary>
        private static CMPlot Plot(params double[] xy)
        {
            CMPlot plot = new CMPlot();
            for (int i = 0; i < xy.Length; i += 2)
                plot.Points.Add(new Point(xy[i], xy[i + 1]));
            return plot;
        }

        [Fact]
        public void YValueAtXInterpolatesBetweenNeighbours()
        {
            CMPlot plot = Plot(0, 0, 10, 10, 20, 40, 90, 40, 100, 0);
            // Halfway between (10, 10) and (20, 40), x 15 gives 10 + 0.5 × 30 = 25; halfway from
            // (90, 40) to (100, 0), x 95 gives 20.
            Assert.Equal(25.0, plot.YValueAtX(15), 9);
            Assert.Equal(10.0, plot.YValueAtX(10), 9);
            Assert.Equal(20.0, plot.YValueAtX(95), 9);
            Assert.Equal(40.0, plot.YValueAtX(50), 9);
            Assert.Equal(25.0, Plot(100, 0, 90, 40, 20, 40, 10, 10, 0, 0).YValueAtX(15), 9);
        }

        [Fact]
        public void YValueAtXClampsToTheEndsInEitherOrder()
        {
            CMPlot ascending = Plot(0, 1, 10, 2, 20, 3);
            Assert.Equal(1.0, ascending.YValueAtX(-5));
            Assert.Equal(3.0, ascending.YValueAtX(25));

            CMPlot descending = Plot(20, 3, 10, 2, 0, 1);
            Assert.Equal(1.0, descending.YValueAtX(-5));
            Assert.Equal(3.0, descending.YValueAtX(25));

            Assert.Equal(0.0, Plot(5, 7).YValueAtX(5));
        }

        [Fact]
        public void YMaxInRangeHasInclusiveBoundsAndZeroMeansAll()
        {
            CMPlot plot = Plot(0, 1, 10, 5, 20, 3, 30, 9);
            Assert.Equal(5.0, plot.YMaxInRange(10, 20));
            Assert.Equal(9.0, plot.YMaxInRange(0, 0));
            Assert.Equal(3.0, plot.YMaxInRange(15, 25));
            // No point lies between 11 and 19, and the expected result is then 0.
            Assert.Equal(0.0, plot.YMaxInRange(11, 19));
        }
    }
}
