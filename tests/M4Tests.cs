/*
 * Runs the TI_M4 window against the m4 stub: a 1000-byte image must land at 0x2800 with the window
 * reset afterwards, and a 255-byte file must be refused.
 */
using FirmwareUpdateLib;
using Xunit;

namespace FirmwareUpdate.Tests
{
    public class M4Tests
    {
        [Fact]
        public void UpdateWritesTheImageAt0x2800()
        {
            using (DeviceStandIn device = new DeviceStandIn("m4", ""))
            using (TI_M4 window = new TI_M4())
            {
                byte[] firmware = DeviceStandIn.Firmware(1000);
                window.m_FileBox.Text = device.TempFile("fw.bin", firmware);

                Assert.Equal("Complete!", device.Run(window));
                Assert.Equal(firmware, device.Image("m4_0x00002800.bin"));
                // After a completed run, Start must be usable again and the port released.
                Assert.True(window.m_StartBn.Enabled);
                Assert.False(window.m_Port.IsOpen());
            }
        }

        [Fact]
        public void FileUnder256BytesIsRefused()
        {
            using (DeviceStandIn device = new DeviceStandIn("m4", ""))
            using (TI_M4 window = new TI_M4())
            {
                // 255 bytes is one below the 256-byte minimum the test name gives.
                window.m_FileBox.Text = device.TempFile("fw.bin", DeviceStandIn.Firmware(255));

                Assert.Equal("Fail to programming.", device.Run(window));
            }
        }
    }
}
