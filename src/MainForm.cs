/*
 * Launcher window with four stacked buttons, one per device; each click opens a new, independent
 * update window for that device.
 */
using System;
using System.Windows.Forms;
using FirmwareUpdateLib;

namespace ConnectorTool
{
    // The main window: one button per device, each opens that device's window.
    public class MainForm : Form
    {
        public Button m_BeagleBoneBn = new Button();
        public Button m_M4Bn = new Button();
        public Button m_OutputCardBn = new Button();
        public Button m_ValensBn = new Button();

        public MainForm()
        {
            Text = "Firmware update";
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ClientSize = new System.Drawing.Size(220, 170);
            // Rows sit 40 pixels apart at 10, 50, 90 and 130, each 30 high, so the last ends at
            // 160 inside the 170-pixel client area.
            AddButton(m_BeagleBoneBn, "BeagleBone", 10, delegate { new BeagleBone().Show(); });
            AddButton(m_M4Bn, "TI M4", 50, delegate { new TI_M4().Show(); });
            // A new instance per click, so repeated clicks open several windows, each with its own
            // port object.
            AddButton(m_OutputCardBn, "Output cards", 90, delegate { new VW_OutputCard().Show(); });
            AddButton(m_ValensBn, "Valens", 130, delegate { new Valens().Show(); });
        }

        private void AddButton(Button button, string text, int top, EventHandler click)
        {
            button.Text = text;
            button.SetBounds(10, top, 200, 30);
            button.Click += click;
            Controls.Add(button);
        }
    }
}
