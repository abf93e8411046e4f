/*
 * Wraps one SerialPort: open at a chosen baud, write with a timeout, and read until a byte count
 * or a deadline is reached.
 */
using System;
using System.IO.Ports;

namespace FirmwareUpdateLib
{
    public class ComPort
    {
        private SerialPort m_SerialPort = new SerialPort();

        public string PortName = "";
        public int ReadTimeout = 1000;
        public int WriteTimeout = 1000;

        /// <summary>
        /// Closing first lets the same object reopen with a new name or baud; any failure, such as
        /// a bad or busy name, yields false rather than an exception.
        /// </summary>
        public bool OpenPort(int baud)
        {
            try
            {
                if (m_SerialPort.IsOpen)
                {
                    m_SerialPort.Close();
                }
                m_SerialPort.PortName = PortName;
                m_SerialPort.BaudRate = baud;
                m_SerialPort.Open();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public void ClosePort()
        {
            m_SerialPort.Close();
        }

        public bool IsOpen()
        {
            return m_SerialPort.IsOpen;
        }

        public void ClearReadBuf()
        {
            m_SerialPort.DiscardInBuffer();
        }

        public void SendData(byte[] buf, int offset, int count)
        {
            // Applied on every send, so a change to the field takes effect on the next call.
            m_SerialPort.WriteTimeout = WriteTimeout;
            m_SerialPort.Write(buf, offset, count);
        }

        // Waits for count bytes up to ReadTimeout and returns how many came.
        public int ReadData(byte[] buf, int offset, int count)
        {
            int received = 0;
            // One deadline covers the whole call and each Read gets only what remains, e.g. 300 ms
            // left after 700 ms of a 1000 ms timeout.
            DateTime end = DateTime.Now.AddMilliseconds(ReadTimeout);
            try
            {
                while (received < count)
                {
                    // Clamped to 1 ms so a passed deadline still gives a short read that times
                    // out, ending the loop with the partial count, instead of a zero or negative
                    // timeout.
                    m_SerialPort.ReadTimeout = Math.Max(1, (int)(end - DateTime.Now).TotalMilliseconds);
                    received += m_SerialPort.Read(buf, offset + received, count - received);
                }
            }
            catch (TimeoutException)
            {
            }
            return received;
        }
    }
}
