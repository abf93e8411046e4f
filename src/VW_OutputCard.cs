/*
 * Runs the output card update window. The user picks a firmware file and can also tick and pick a
 * bootloader file. LoadFiles reads the bootloader first and then the firmware through the base
 * window. CreateUpdate gives the update thread a FirmwareFunction_OutputCard bound to this window.
 * While that thread runs, SetImageChecked colours one of twelve numbered labels, green or red, for
 * each card it reports.
 */
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using FirmwareUpdateLib;

namespace ConnectorTool
{
    // The card that the update is at (1..12) and whether it was updated.
    public class OutputCardState
    {
        public int Index;
        public bool Checked;
    }

    public class VW_OutputCard : DeviceForm
    {
        public byte[] m_BootRomBuf;
        public long m_Len_boot;
        public bool UseBootloder;
        public OutputCardState CurrentCard = new OutputCardState();
        /// <summary>
        /// Holds one flag per card at index card number minus one; LoadFiles sets all twelve back
        /// to false on each successful load.
        /// </summary>
        public bool[] OutputCardUpdated = new bool[12];

        public CheckBox m_BootloaderCheck = new CheckBox();
        public TextBox m_BootloaderBox;
        public Label[] m_CardLabels = new Label[12];

        public VW_OutputCard() : base("Output card firmware update", "Firmware (*.bin;*.hex)|*.bin;*.hex", 210)
        {
            m_BootloaderBox = AddFileBox("", "Bootloader (*.bin)|*.bin", 80);
            m_BootloaderCheck.Text = "bootloader";
            m_BootloaderCheck.SetBounds(10, 82, 80, 20);
            Controls.Add(m_BootloaderCheck);
            m_BootloaderCheck.BringToFront();
            for (int i = 0; i < 12; i++)
            {
                m_CardLabels[i] = new Label();
                m_CardLabels[i].Text = (i + 1).ToString();
                m_CardLabels[i].TextAlign = ContentAlignment.MiddleCenter;
                m_CardLabels[i].BorderStyle = BorderStyle.FixedSingle;
                // Each label is 35 wide and 39 apart, which leaves a 4-pixel gap; label 12 starts
                // at 10 + 11 * 39 = 439.
                m_CardLabels[i].SetBounds(10 + i * 39, 115, 35, 24);
                Controls.Add(m_CardLabels[i]);
            }
        }

        protected override bool LoadFiles()
        {
            // The tick is copied when loading starts, so changing the box later does not change
            // the bootloader choice for this run.
            UseBootloder = m_BootloaderCheck.Checked;
            if (UseBootloder)
            {
                m_BootRomBuf = ReadFile(m_BootloaderBox, "bootloader");
                if (m_BootRomBuf == null)
                {
                    return false;
                }
                m_Len_boot = m_BootRomBuf.Length;
            }
            if (!base.LoadFiles())
            {
                return false;
            }
            // Old results are cleared only after both files have loaded, so a failed load leaves
            // the previous marks on screen.
            for (int i = 0; i < 12; i++)
            {
                OutputCardUpdated[i] = false;
                m_CardLabels[i].BackColor = SystemColors.Control;
            }
            return true;
        }

        protected override ThreadStart CreateUpdate()
        {
            FirmwareFunction_OutputCard update = new FirmwareFunction_OutputCard();
            update.p = this;
            return update.Excute;
        }

        public void SetImageChecked(OutputCardState state)
        {
            Invoke((MethodInvoker)delegate
            {
                // Index is 1-based, so card 1 colours label 0. Invoke runs this on the window's
                // thread and waits for it, so the calling thread is held until the window
                // processes messages.
                m_CardLabels[state.Index - 1].BackColor = state.Checked ? Color.LimeGreen : Color.Red;
            });
        }
    }
}
