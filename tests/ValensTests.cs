using System.Linq;
using FirmwareUpdateLib;
using Xunit;

namespace FirmwareUpdate.Tests
{
    public class ValensTests
    {
        [Theory]
        [InlineData("fw.bin")]
        [InlineData("fw.hex")]
        public void UpdateSendsTheImageInPagesPaddedWithFF(string name)
        {
            using (DeviceStandIn device = new DeviceStandIn("valens", ""))
            using (Valens window = new Valens())
            {
                byte[] firmware = DeviceStandIn.Firmware(300);
                byte[] file = name.EndsWith(".hex") ? DeviceStandIn.IntelHex(firmware) : firmware;
                window.m_FileBox.Text = device.TempFile(name, file);

                Assert.Equal("Complete !", device.Run(window));
                Assert.Equal(firmware.Concat(Enumerable.Repeat((byte)0xFF, 84)), device.Image("valens.bin"));
            }
        }

        [Fact]
        public void WrongChecksumEndsInFailed4()
        {
            using (DeviceStandIn device = new DeviceStandIn("valens", "--corrupt"))
            using (Valens window = new Valens())
            {
                window.m_FileBox.Text = device.TempFile("fw.bin", DeviceStandIn.Firmware(300));

                Assert.Equal("Failed4", device.Run(window));
            }
        }
    }
}
