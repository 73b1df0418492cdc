/*
 * Checks that DeviceRepository keeps devices sorted by address, keeps the first device added at an
 * address when a second one arrives, returns null for an empty address and ignores removal of an
 * address it does not hold.
 */
using System.Linq;
using RemoteModel.Business;
using RemoteModel.Model;
using Xunit;

namespace RemoteModel.Tests
{
    public class DeviceRepositoryTests
    {
        [Fact]
        public void AddsFindsKeepsSortedAndRemovesByAddress()
        {
            var repository = new DeviceRepository();
            repository.AddDevice(new TelrovexDetector(5));
            repository.AddDevice(new MultisenseDetector(2));
            repository.AddDevice(new TelrovexDetector(3));
            repository.AddDevice(new MultisenseDetector(3));

            Assert.Equal(new byte[] { 2, 3, 5 }, repository.DeviceCollection.Select(d => d.Address).ToArray());
            // The second add at address 3 did not replace the first one.
            Assert.IsType<TelrovexDetector>(repository.GetDevice(3));
            Assert.Null(repository.GetDevice(4));

            repository.RemoveDevice(5);
            // Removing an address that holds no device leaves the collection unchanged.
            repository.RemoveDevice(9);

            Assert.Equal(new byte[] { 2, 3 }, repository.DeviceCollection.Select(d => d.Address).ToArray());
        }
    }
}
