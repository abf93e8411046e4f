/*
 * Checks the main window's four buttons and each device window's handling of a port that does not
 * exist, including that Start works again after a failure.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ConnectorTool;
using FirmwareUpdateLib;
using Xunit;

namespace FirmwareUpdate.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowButtonsOpenEachDeviceWindow()
        {
            using (MainForm main = new MainForm())
            {
                main.Show();
                main.m_BeagleBoneBn.PerformClick();
                main.m_M4Bn.PerformClick();
                main.m_OutputCardBn.PerformClick();
                main.m_ValensBn.PerformClick();
                Application.DoEvents();

                Form[] open = Application.OpenForms.Cast<Form>().ToArray();
                // Each button is clicked once, so exactly one window of each type is expected.
                Assert.Single(open.OfType<BeagleBone>());
                Assert.Single(open.OfType<TI_M4>());
                Assert.Single(open.OfType<VW_OutputCard>());
                Assert.Single(open.OfType<Valens>());
                foreach (DeviceForm window in open.OfType<DeviceForm>())
                {
                    window.Close();
                }
            }
        }

        [Fact]
        public void PortThatCannotBeOpenedIsReportedAndStartWorksAgain()
        {
            string firmware = Path.GetTempFileName();
            File.WriteAllBytes(firmware, DeviceStandIn.Firmware(300));
            // Expected messages pair by index; the BeagleBone window reports its own wording.
            DeviceForm[] windows = { new TI_M4(), new VW_OutputCard(), new Valens(), new BeagleBone() };
            string[] expected = { "Fail to open COM port!", "Fail to open COM port!", "Fail to open COM port!", "Com port occupied" };
            for (int i = 0; i < windows.Length; i++)
            {
                // A window without a file box skips the firmware path.
                if (windows[i].m_FileBox != null)
                {
                    windows[i].m_FileBox.Text = firmware;
                }
                Assert.Equal(expected[i], DeviceStandIn.Run(windows[i], "/dev/no-such-port"));
                // Clearing the status before the second run means a matching message can only come
                // from a new run. If Start stayed disabled, PerformClick would do nothing and the
                // status would stay empty.
                windows[i].m_StatusLabel.Text = "";
                Assert.Equal(expected[i], DeviceStandIn.Run(windows[i], "/dev/no-such-port"));
                windows[i].Close();
            }
            File.Delete(firmware);
        }
    }
}
