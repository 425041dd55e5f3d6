/*
 * Tests of VMSiteOccupancy over VMOccupant rows. When one share is edited, the difference is taken
 * from, or given to, the other shares in equal parts, keeping the total at 1 (or at the given
 * maximum) while LockOccupancyTotal is on, and only cutting a surplus while it is off. Commands
 * equalize, zero, add and delete occupants, and the last occupant is never deleted.
 */
using System.Collections.Generic;
using System.Linq;
using CMControlLibrary;
using Xunit;

namespace CMControlLibrary.Tests
{
    public class SiteOccupancyTests
    {
        /// <summary>
        /// max is the total to keep, and with null the tests expect 1; the factory supplies the
        /// occupant that AddNewOccupantCommand appends.
        /// </summary>
        private static VMSiteOccupancy<VMOccupant> Sites(double? max, params double[] shares)
        {
            List<VMOccupant> occupants = shares.Select((s, i) => new VMOccupant { Site = "S" + i, Occupancy = s }).ToList();
            return new VMSiteOccupancy<VMOccupant>(occupants, max, () => new VMOccupant { Site = "new" });
        }

        private static double[] Shares(VMSiteOccupancy<VMOccupant> vm)
        {
            // Rounding to nine places lets whole arrays compare despite floating-point error.
            return vm.Occupancy.Select(o => System.Math.Round(o.Occupancy, 9)).ToArray();
        }

        [Fact]
        public void EditingOneShareRebalancesTheOthersWhileLocked()
        {
            VMSiteOccupancy<VMOccupant> vm = Sites(null, 0.5, 0.3, 0.2);
            Assert.True(vm.LockOccupancyTotal);
            vm.Occupancy[0].Occupancy = 0.7;
            // Raising the first share by 0.2 takes 0.1 from each other share, an equal split
            // rather than one in proportion to size.
            Assert.Equal(new[] { 0.7, 0.2, 0.1 }, Shares(vm));

            vm.Occupancy[0].Occupancy = 0.4;
            Assert.Equal(new[] { 0.4, 0.35, 0.25 }, Shares(vm));
            Assert.Equal(1.0, vm.TotalOccupancy, 9);

            VMSiteOccupancy<VMOccupant> withMax = Sites(100, 50, 30, 20);
            withMax.Occupancy[0].Occupancy = 70;
            Assert.Equal(new[] { 70.0, 20.0, 10.0 }, Shares(withMax));
        }

        [Fact]
        public void UnlockedOnlyASurplusIsCut()
        {
            VMSiteOccupancy<VMOccupant> vm = Sites(null, 0.5, 0.3, 0.2);
            vm.LockOccupancyTotal = false;
            vm.Occupancy[0].Occupancy = 0.3;
            // Unlocked, the 0.2 freed by lowering a share goes nowhere, so the total falls to 0.8.
            Assert.Equal(new[] { 0.3, 0.3, 0.2 }, Shares(vm));

            vm.Occupancy[0].Occupancy = 0.9;
            // Raising to 0.9 would make 1.4, so the 0.4 surplus is cut as 0.2 from each other
            // share.
            Assert.Equal(new[] { 0.9, 0.1, 0.0 }, Shares(vm));
        }

        [Fact]
        public void AShareStopsAtZeroAndTheRestComesFromTheOthers()
        {
            VMSiteOccupancy<VMOccupant> vm = Sites(null, 0.4, 0.1, 0.5);
            vm.Occupancy[0].Occupancy = 0.7;
            // Of the 0.3 to cut, 0.15 each, the second share holds only 0.1, so it stops at zero
            // and the third gives the other 0.2.
            Assert.Equal(new[] { 0.7, 0.0, 0.3 }, Shares(vm));
        }

        [Fact]
        public void EqualizeSpreadsTheTotalOrTheMaximum()
        {
            VMSiteOccupancy<VMOccupant> vm = Sites(null, 0.7, 0.2, 0.1);
            vm.EqualizeOccupanciesCommand.Execute(null);
            Assert.Equal(Enumerable.Repeat(System.Math.Round(1.0 / 3, 9), 3), Shares(vm));

            VMSiteOccupancy<VMOccupant> withMax = Sites(100, 10, 20, 30, 0);
            withMax.Equalize();
            // The shares sum to 60, yet each becomes 25, so the maximum is divided rather than the
            // current total.
            Assert.Equal(new[] { 25.0, 25.0, 25.0, 25.0 }, Shares(withMax));
        }

        [Fact]
        public void ZeroReleasesTheLock()
        {
            VMSiteOccupancy<VMOccupant> vm = Sites(null, 0.5, 0.5);
            vm.ZeroOccupanciesCommand.Execute(null);
            Assert.Equal(new[] { 0.0, 0.0 }, Shares(vm));
            Assert.False(vm.LockOccupancyTotal);

            vm.Occupancy[0].Occupancy = 0.4;
            Assert.Equal(new[] { 0.4, 0.0 }, Shares(vm));
        }

        [Fact]
        public void AddAndDeleteKeepTheLastOccupant()
        {
            VMSiteOccupancy<VMOccupant> vm = Sites(null, 0.5, 0.5);
            vm.AddNewOccupantCommand.Execute(null);
            Assert.Equal(3, vm.Occupancy.Count);
            Assert.Equal("new", vm.Occupancy[2].Site);
            Assert.Equal(Enumerable.Repeat(System.Math.Round(1.0 / 3, 9), 3), Shares(vm));

            Assert.False(vm.DeleteOccupantCommand.CanExecute(null));
            int changes = 0;
            vm.DeleteOccupantCommand.CanExecuteChanged += (s, e) => changes++;
            vm.SelectedOccupancy = vm.Occupancy[0];
            Assert.Equal(1, changes);
            Assert.True(vm.DeleteOccupantCommand.CanExecute(null));
            vm.DeleteOccupantCommand.Execute(null);
            Assert.Equal(new[] { "S1", "new" }, vm.Occupancy.Select(o => o.Site));
            // The remaining total is spread again.
            Assert.Equal(Enumerable.Repeat(System.Math.Round(1.0 / 3, 9), 2), Shares(vm));
            Assert.True(vm.LockOccupancyTotal);

            vm.DeleteOccupant(vm.Occupancy[1]);
            Assert.Single(vm.Occupancy);
            // Down to one occupant the lock is released, and deleting that last one leaves it in
            // place.
            Assert.False(vm.LockOccupancyTotal);
            vm.DeleteOccupant(vm.Occupancy[0]);
            Assert.Single(vm.Occupancy);
        }
    }
}
