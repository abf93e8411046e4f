/*
 * Base window for each device update: it builds the port row, an optional firmware row, a progress
 * bar and a status line. On Start it loads the file, copies the port name and runs the subclass's
 * update on a background thread. The thread talks back only through the Invoke helpers, which run
 * each change on the UI thread and wait for it. Stop only raises m_bStop; ending the work is left
 * to the thread.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace FirmwareUpdateLib
{
    // What the four device windows share: port box, Start/Stop, status line, progress bar, firmware file.
    public abstract class DeviceForm : Form
    {
        public ComPort m_Port = new ComPort();
        /// <summary>
        /// While true, Start clicks are ignored, so one window runs one update at a time.
        /// </summary>
        public bool m_bTheadIsOn;
        public bool m_bStop;
        public byte[] m_pBuf;
        /// <summary>
        /// Count of real file bytes in m_pBuf; the buffer itself can be longer.
        /// </summary>
        public long m_Len;

        public ComboBox m_PortBox = new ComboBox();
        public Button m_StartBn = new Button();
        public Button m_StopBn = new Button();
        public TextBox m_FileBox;
        public ProgressBar m_Bar = new ProgressBar();
        public Label m_StatusLabel = new Label();

        public DeviceForm(string title, string fileFilter, int height)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ClientSize = new Size(480, height);

            Label portLabel = new Label();
            portLabel.Text = "Port";
            portLabel.SetBounds(10, 14, 70, 20);
            m_PortBox.SetBounds(90, 10, 200, 24);
            // Port names are read once here, so a port plugged in later needs a new window.
            m_PortBox.Items.AddRange(SerialPort.GetPortNames());
            m_StartBn.Text = "Start";
            m_StartBn.SetBounds(300, 9, 80, 26);
            m_StartBn.Click += new EventHandler(StartBn_Click);
            m_StopBn.Text = "Stop";
            m_StopBn.SetBounds(390, 9, 80, 26);
            m_StopBn.Click += new EventHandler(StopBn_Click);
            Controls.AddRange(new Control[] { portLabel, m_PortBox, m_StartBn, m_StopBn });

            // A null filter, as BeagleBone passes, leaves m_FileBox null and skips the file row.
            if (fileFilter != null)
            {
                m_FileBox = AddFileBox("Firmware", fileFilter, 45);
            }
            m_Bar.SetBounds(10, height - 60, 460, 20);
            m_StatusLabel.BorderStyle = BorderStyle.Fixed3D;
            m_StatusLabel.Dock = DockStyle.Bottom;
            Controls.Add(m_Bar);
            Controls.Add(m_StatusLabel);
        }

        protected TextBox AddFileBox(string caption, string fileFilter, int top)
        {
            Label label = new Label();
            label.Text = caption;
            label.SetBounds(10, top + 4, 70, 20);
            TextBox box = new TextBox();
            box.SetBounds(90, top, 290, 24);
            Button browseBn = new Button();
            browseBn.Text = "Browse";
            browseBn.SetBounds(390, top - 1, 80, 26);
            // The dialog result goes only into the box; the file itself is read later, at Start.
            browseBn.Click += delegate
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = fileFilter;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    box.Text = dialog.FileName;
                }
            };
            Controls.AddRange(new Control[] { label, box, browseBn });
            return box;
        }

        // The file's bytes, or null with the reason in the status line.
        protected byte[] ReadFile(TextBox box, string caption)
        {
            // A missing or empty path fails this check, so the one message covers both.
            if (!File.Exists(box.Text))
            {
                m_StatusLabel.Text = "Please choose the " + caption + " file!";
                return null;
            }
            return File.ReadAllBytes(box.Text);
        }

        // Loads what the update needs before the thread starts; false when something is missing.
        protected virtual bool LoadFiles()
        {
            if (m_FileBox == null)
            {
                return true;
            }
            byte[] data = ReadFile(m_FileBox, "firmware");
            if (data == null)
            {
                return false;
            }
            // A .hex is turned into binary in place at its addresses.
            m_pBuf = new byte[Math.Max(0x40000, data.Length)];
            Array.Copy(data, m_pBuf, data.Length);
            m_Len = data.Length;
            return true;
        }

        protected abstract ThreadStart CreateUpdate();

        private void StartBn_Click(object sender, EventArgs e)
        {
            // Loading runs on the UI thread before anything starts, so a bad file stops Start with
            // the status message and no thread.
            if (m_bTheadIsOn || !LoadFiles())
            {
                return;
            }
            // The port name is taken from the box text as typed or picked; the port is not opened
            // here.
            m_Port.PortName = m_PortBox.Text;
            m_bStop = false;
            m_bTheadIsOn = true;
            Thread thread = new Thread(CreateUpdate());
            // Background, so an update still running will not keep the process alive after the
            // windows close.
            thread.IsBackground = true;
            thread.Start();
        }

        private void StopBn_Click(object sender, EventArgs e)
        {
            m_bStop = true;
        }

        public void SetStatusInfo(string text)
        {
            // Invoke blocks the calling thread until the UI thread has run the change.
            Invoke((MethodInvoker)delegate { m_StatusLabel.Text = text; });
        }

        public void SetProgressBarMaxNum(int max)
        {
            Invoke((MethodInvoker)delegate { m_Bar.Maximum = max; });
        }

        public void SetBarValue(int value)
        {
            Invoke((MethodInvoker)delegate { m_Bar.Value = value; });
        }

        public void ShowLoading(bool show)
        {
            // Marquee while loading, back to block fill for a counted bar.
            Invoke((MethodInvoker)delegate { m_Bar.Style = show ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks; });
        }
    }
}
