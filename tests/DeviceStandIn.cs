/*
 * Test helper that gives each test its own temporary folder, starts python3 stubs/device.py there
 * with a mode, a port path, an output folder and options, and waits until the port file exists.
 * Tests write input files with TempFile, drive a window with Run and read what the stub wrote with
 * Image. Dispose kills the stub and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using FirmwareUpdateLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FirmwareUpdate.Tests
{
    // stubs/device.py playing one device on a pseudo-terminal, and a device window run against it.
    public sealed class DeviceStandIn : IDisposable
    {
        public readonly string Port;
        public readonly string OutDir;
        private readonly string m_Folder;
        private readonly Process m_Process;

        public DeviceStandIn(string mode, string options)
        {
            // Format "N" gives 32 hex digits with no hyphens, so each instance gets a separate
            // folder.
            m_Folder = Path.Combine(Path.GetTempPath(), "fwtest-" + Guid.NewGuid().ToString("N"));
            Port = Path.Combine(m_Folder, "tty");
            OutDir = Path.Combine(m_Folder, "out");
            Directory.CreateDirectory(m_Folder);
            string script = Path.Combine(RepoFolder(), "stubs", "device.py");
            // Paths are quoted so that spaces stay inside one argument, while options are left
            // bare so that "--seconds 2" splits into separate arguments.
            m_Process = Process.Start(new ProcessStartInfo("python3",
                string.Format("\"{0}\" {1} \"{2}\" \"{3}\" {4}", script, mode, Port, OutDir, options))
            {
                UseShellExecute = false
            });
            // Polls at most 100 times at 50 ms, about 5 seconds, and carries on even if the port
            // never appears.
            for (int i = 0; i < 100 && !File.Exists(Port); i++)
            {
                Thread.Sleep(50);
            }
        }

        public string TempFile(string name, byte[] content)
        {
            string path = Path.Combine(m_Folder, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        public byte[] Image(string name)
        {
            return File.ReadAllBytes(Path.Combine(OutDir, name));
        }

        public void Dispose()
        {
            m_Process.Kill();
            m_Process.WaitForExit();
            Directory.Delete(m_Folder, true);
        }

        private static string RepoFolder()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(folder, "stubs")))
            {
                // TrimEnd removes a trailing separator so that GetDirectoryName goes up a level:
                // "/r/bin/Debug/" becomes "/r/bin". If no ancestor holds stubs, folder reaches
                // null at the root and Path.Combine throws.
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            return folder;
        }

        public string Run(DeviceForm window, Action whilePumping = null)
        {
            return Run(window, Port, whilePumping);
        }

        // Shows the window, types the port, presses Start and processes the window's messages
        // until the update thread ends; returns the last status line.
        public static string Run(DeviceForm window, string port, Action whilePumping = null)
        {
            window.Show();
            window.m_PortBox.Text = port;
            window.m_StartBn.PerformClick();
            DateTime end = DateTime.Now.AddMinutes(3);
            // The loop keeps pumping messages because the update thread calls Invoke, which waits
            // for this thread. Without DoEvents that thread would block and m_bTheadIsOn would
            // never clear. The three-minute cap stops a stuck run.
            while (window.m_bTheadIsOn && DateTime.Now < end)
            {
                Application.DoEvents();
                if (whilePumping != null)
                {
                    // Runs on the window's thread on every pass, for example to close a dialog the
                    // update opened.
                    whilePumping();
                }
                Thread.Sleep(10);
            }
            // One more pass handles status updates posted just before the thread ended.
            Application.DoEvents();
            return window.m_StatusLabel.Text;
        }

        // Intel hex of the bytes from address 0, behind an extended-address record of 0000.
        public static byte[] IntelHex(byte[] data)
        {
            // Extended-address record with value 0000: 02+00+00+04+00+00 = 06, and -6 & 0xFF = FA.
            StringBuilder hex = new StringBuilder(":020000040000FA\r\n");
            for (int address = 0; address < data.Length; address += 16)
            {
                int count = Math.Min(16, data.Length - address);
                // The checksum covers count, both address bytes, type 00 and the data. For a
                // 4-byte record at 0x0010 it starts at 4 + 0x00 + 0x10. Only the first 64 KiB can
                // be addressed, because the address has four digits behind one extended record.
                int sum = count + (address >> 8) + (address & 0xFF);
                hex.AppendFormat(":{0:X2}{1:X4}00", count, address);
                for (int i = 0; i < count; i++)
                {
                    hex.AppendFormat("{0:X2}", data[address + i]);
                    sum += data[address + i];
                }
                hex.AppendFormat("{0:X2}\r\n", (-sum) & 0xFF);
            }
            hex.Append(":00000001FF\r\n");
            return Encoding.ASCII.GetBytes(hex.ToString());
        }

        /// <summary>
        /// Seeding with the length makes equal lengths give equal bytes, so tests can compare
        /// against a second call.
        /// </summary>
        public static byte[] Firmware(int length)
        {
            byte[] data = new byte[length];
            new Random(length).NextBytes(data);
            return data;
        }
    }
}
