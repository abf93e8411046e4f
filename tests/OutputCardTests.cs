/*
 * Runs the output card window against the outputcard stub. One test uses hex firmware sent to two
 * fitted cards. The other uses a binary with a bootloader and checks the bootloader is written
 * before the firmware. Both close the summary window while messages are pumped.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ConnectorTool;
using Xunit;

namespace FirmwareUpdate.Tests
{
    public class OutputCardTests
    {
        // Closes the closing summary as a user would.
        private static void CloseResultBox()
        {
            // Looks the summary up by its title. Until it appears, this does nothing and is tried
            // again on the next pumping pass.
            Form result = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Firmware update result");
            if (result != null)
            {
                // Invoke runs Close on the thread that owns the form.
                result.Invoke((MethodInvoker)result.Close);
            }
        }

        [Fact]
        public void HexFirmwareGoesToEachFittedCard()
        {
            using (DeviceStandIn device = new DeviceStandIn("outputcard", "--cards 1,3"))
            using (VW_OutputCard window = new VW_OutputCard())
            {
                byte[] firmware = DeviceStandIn.Firmware(500);
                window.m_FileBox.Text = device.TempFile("fw.hex", DeviceStandIn.IntelHex(firmware));

                Assert.Equal("Complete!", device.Run(window, CloseResultBox));
                // Cards 1 and 3 map to indexes 0 and 2, so only those flags are true.
                Assert.Equal(new[] { true, false, true, false, false, false, false, false, false, false, false, false },
                    window.OutputCardUpdated);
                // The hex input must decode back to the same 500 bytes, written at 0x1000 on each
                // card.
                Assert.Equal(firmware, device.Image("card1_0x00001000.bin"));
                Assert.Equal(firmware, device.Image("card3_0x00001000.bin"));
                Assert.False(window.m_Port.IsOpen());
            }
        }

        [Fact]
        public void BootloaderIsWrittenBeforeTheFirmware()
        {
            using (DeviceStandIn device = new DeviceStandIn("outputcard", "--cards 2"))
            using (VW_OutputCard window = new VW_OutputCard())
            {
                // 0x588 is 1416 bytes and must arrive unchanged at address 0 on card 2.
                byte[] bootloader = DeviceStandIn.Firmware(0x588);
                window.m_FileBox.Text = device.TempFile("fw.bin", DeviceStandIn.Firmware(400));
                window.m_BootloaderCheck.Checked = true;
                window.m_BootloaderBox.Text = device.TempFile("boot.bin", bootloader);

                Assert.Equal("Complete!", device.Run(window, CloseResultBox));
                Assert.True(window.OutputCardUpdated[1]);
                Assert.Equal(bootloader, device.Image("card2_0x00000000.bin"));
                // A write time that is earlier or equal shows the bootloader file was finished no
                // later than the firmware at 0x1000.
                Assert.True(File.GetLastWriteTimeUtc(Path.Combine(device.OutDir, "card2_0x00000000.bin"))
                    <= File.GetLastWriteTimeUtc(Path.Combine(device.OutDir, "card2_0x00001000.bin")));
            }
        }
    }
}
