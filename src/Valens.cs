/*
 * Valens update window that accepts .bin or .hex firmware and adds a hidden text label, with
 * Invoke helpers to show it and set its text.
 */
using System.Threading;
using System.Windows.Forms;

namespace FirmwareUpdateLib
{
    public class Valens : DeviceForm
    {
        public int DeviceBuadrate = 115200;
        public byte[] SwitchCmd = new byte[] { 0x06, (byte)'S', (byte)'W', 0x1F, (byte)'F', (byte)'U' };
        public int SwitchCmdLength = 6;
        public byte[] m_valensExtBuf = new byte[128];
        public Label m_ProgressText = new Label();

        public Valens() : base("Valens firmware update", "Firmware (*.bin;*.hex)|*.bin;*.hex", 180)
        {
            // Placed at y 85, between the firmware row at 45 and the bar at 120 (180 minus 60).
            m_ProgressText.SetBounds(10, 85, 100, 20);
            m_ProgressText.Visible = false;
            Controls.Add(m_ProgressText);
        }

        protected override ThreadStart CreateUpdate()
        {
            // The update object is built with the name "Valens", and its Excute_ValensUpdate
            // method becomes the thread body.
            FirmwareFunction_Valens update = new FirmwareFunction_Valens("Valens");
            update.p = this;
            return update.Excute_ValensUpdate;
        }

        public void ShowProgressText(bool show)
        {
            Invoke((MethodInvoker)delegate { m_ProgressText.Visible = show; });
        }

        public void SetProgressNum(string text)
        {
            Invoke((MethodInvoker)delegate { m_ProgressText.Text = text; });
        }
    }
}
