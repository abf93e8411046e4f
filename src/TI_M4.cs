/*
 * TI M4 update window that takes a .bin firmware file and disables its Start button as an update
 * begins.
 */
using System.Threading;
using System.Windows.Forms;

namespace FirmwareUpdateLib
{
    public class TI_M4 : DeviceForm
    {
        public byte[] m_BootRomBuf;
        public long m_Len_boot;

        public TI_M4() : base("TI M4 firmware update", "Firmware (*.bin)|*.bin", 150)
        {
        }

        protected override ThreadStart CreateUpdate()
        {
            // Runs on the UI thread inside the Start click, before the update thread is created.
            SetStartBn(false);
            FirmwareFunction_M4 update = new FirmwareFunction_M4();
            update.p = this;
            return update.Excute;
        }

        public void SetStartBn(bool enabled)
        {
            Invoke((MethodInvoker)delegate { m_StartBn.Enabled = enabled; });
        }
    }
}
