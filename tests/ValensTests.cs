/*
 * Runs the Valens window against the valens stub with binary and hex input, with a stub that
 * corrupts checksums, and with a hex file that lacks its end record.
 */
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
                // 300 bytes plus 84 bytes of 0xFF make 384, so the padding must fill the last page
                // with 0xFF.
                Assert.Equal(firmware.Concat(Enumerable.Repeat((byte)0xFF, 84)), device.Image("valens.bin"));
            }
        }

        // The first page, and the last page when it is a partial one.
        [Theory]
        [InlineData("--corrupt")]
        [InlineData("--corrupt 2")]
        public void WrongChecksumEndsInFailed4AndClosesThePort(string options)
        {
            using (DeviceStandIn device = new DeviceStandIn("valens", options))
            using (Valens window = new Valens())
            {
                window.m_FileBox.Text = device.TempFile("fw.bin", DeviceStandIn.Firmware(300));

                Assert.Equal("Failed4", device.Run(window));
                // The port must be released after the failure as well as after success.
                Assert.False(window.m_Port.IsOpen());
            }
        }

        [Fact]
        public void HexWithoutEndRecordIsRefused()
        {
            using (DeviceStandIn device = new DeviceStandIn("valens", ""))
            using (Valens window = new Valens())
            {
                byte[] hex = DeviceStandIn.IntelHex(DeviceStandIn.Firmware(300));
                // Cutting the last 13 characters, ":" plus 10 digits plus CR LF, removes exactly
                // the end-of-file record.
                window.m_FileBox.Text = device.TempFile("fw.hex", hex.Take(hex.Length - ":00000001FF\r\n".Length).ToArray());

                Assert.Equal("Fail to convert the input from hex to bin!", device.Run(window));
            }
        }
    }
}
