/*
 * Converts a firmware image and programs it into up to twelve output cards over one serial port,
 * one card after another. Excute drives the run: it turns HEX text in the shared buffer into a
 * binary image, opens the port at 115200 baud, and then handles each card in turn. For each card
 * it sends a selection command and can load a bootloader image. It then runs a handshake that
 * sends the image length and streams the image in checksummed blocks, each answered by a 00 CC
 * reply. All methods share state through p: the image buffer and its length, the port, the stop
 * and running flags, and the status and progress calls.
 */
using System;
using System.Windows.Forms;
using ConnectorTool;
using System.Threading;
namespace FirmwareUpdateLib
{
    class FirmwareFunction_OutputCard
    {
        /// <summary>
        /// Must be assigned before any method runs, since every method except GetCRC and
        /// appendEscaped reads or writes through it.
        /// </summary>
        public VW_OutputCard p;

        /// <summary>
        /// Rebuilds the Intel HEX text held in p.m_pBuf as a binary image in that same buffer. It
        /// returns true only when an end-of-file record (type 1) is reached. A short record,
        /// out-of-range data, or text that ends before type 1 returns false and leaves the buffer
        /// partly filled.
        /// </summary>
        public bool hexTobin()
        {
            bool parsing = true;
            int byteCount = 0;
            int i = 0;
            // Holds one record at a time; a record longer than 255 characters makes the method
            // return false.
            char[] line = new char[255];
            string hex;
            // Starts at 1 to skip the leading ':' that Excute checks for before calling.
            int pos = 1;
            int lineLen;
            char[] text;
            int address = 0;
            int baseAddress = 0;

            text = new char[p.m_Len + 1L];
            long textLen = p.m_Len;
            Array.Copy(p.m_pBuf, text, p.m_Len);
            // The buffer is zeroed and the length reset, so address gaps between records stay zero
            // and m_Len ends as one past the highest address written.
            Array.Clear(p.m_pBuf, 0, (int)p.m_Len);
            text[p.m_Len] = '\0';
            p.m_Len = 0L;

            while (parsing)
            {
                if (pos >= textLen)
                {
                    return false;
                }
                // Copies everything up to the next ':', line endings included: line[1..2] is the
                // byte count, line[3..6] the address, line[7..8] the type, and data starts at
                // line[9].
                line[0] = ':';
                lineLen = 1;
                while (pos < textLen && text[pos] != ':')
                {
                    if (lineLen >= line.Length)
                    {
                        return false;
                    }
                    line[lineLen++] = text[pos++];
                }
                pos++;

                if (lineLen < 9)
                {
                    return false;
                }

                // Only the low digit of the type is tested; a type not matched here, such as 3 or
                // 5, is passed over and parsing goes on.
                if (line[8] == '0')
                {
                    hex = new string(line, 3, 4);
                    address = Convert.ToInt32(hex, 16);
                    // Data records whose 16-bit address matches these masks are dropped, e.g.
                    // address 0xFFF8 or 0xFFFA stores no bytes.
                    if ((address & 0xFFF8) != 0xFFF8 && (address & 0xFFFA) != 0xFFFA && (address & 0xFFFD) != 0xFFFB)
                    {
                        line[lineLen - 4] = '\0';
                        hex = new string(line, 1, 2);
                        byteCount = Convert.ToInt32(hex, 16);
                        // Example: ":10010000…" gives byteCount 16 and address 0x0100; with
                        // baseAddress 0 the bytes land at 0x100..0x10F. The check rejects data
                        // that would run past the record's characters or past the buffer.
                        long start = (long)address + baseAddress;
                        if (9 + byteCount * 2 > lineLen || start < 0 || start + byteCount > p.m_pBuf.Length)
                        {
                            return false;
                        }
                        for (i = 0; i < byteCount; i++)
                        {
                            hex = new string(line, 9 + i * 2, 2);
                            p.m_pBuf[address + baseAddress + i] = (byte)Convert.ToInt32(hex, 16);
                        }
                        // Raising the length only to a new maximum keeps records that arrive out
                        // of address order from shrinking it.
                        if (address + baseAddress + i > p.m_Len)
                        {
                            p.m_Len = address + baseAddress + i;
                        }
                    }
                }
                else if (line[8] == '4')
                {
                    if (lineLen < 13)
                    {
                        return false;
                    }
                    hex = new string(line, 9, 4);
                    // Type 4 sets the upper 16 address bits, e.g. "0001" gives base 0x10000; the
                    // base holds for later data records until replaced.
                    baseAddress = Convert.ToInt32(hex, 16) << 16;
                }
                else if (line[8] == '2')
                {
                    if (lineLen < 13)
                    {
                        return false;
                    }
                    hex = new string(line, 9, 4);
                    // Type 2 shifts its value left by 4, e.g. "1000" also gives base 0x10000.
                    baseAddress = Convert.ToInt32(hex, 16) << 4;
                }
                else if (line[8] == '1')
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Table-driven CRC starting from 0: each byte xors with crc &gt;&gt; 8, the low byte picks
        /// a table entry, and that entry is xored with crc shifted left 8.
        /// </summary>
        public ulong GetCRC(byte[] Byte, ulong len)
        {
            uint i = 0u;
            ulong crc = 0ul;
            for (i = 0u; i < len; i++)
            {
                crc = table[(crc >> 8 ^ Byte[i]) & 0xFFul] ^ crc << 8;
            }
            return crc;
        }

        /// <summary>
        /// Puts a 0x05 in front of every 0x0F, 0x04 or 0x05 byte and appends a closing 0x04,
        /// writing the result back over In and returning its length. Example: {0x01, 0x04} becomes
        /// {0x01, 0x05, 0x04, 0x04} and returns 4.
        /// </summary>
        public int appendEscaped(byte[] In, UInt32 len)
        {
            int i = 0;
            int outLen = 0;
            // Sized for the worst case, every byte escaped plus the terminator.
            byte[] escaped = new byte[len * 2u + 1u];
            for (i = 0; i < len; i++)
            {
                if (In[i] == 0x0F || In[i] == 0x04 || In[i] == 0x05)
                {
                    escaped[outLen++] = 0x05;
                }
                escaped[outLen++] = In[i];
            }
            escaped[outLen++] = 0x04;
            // In must have room for outLen bytes, up to 2*len+1, or Array.Copy throws.
            Array.Copy(escaped, In, outLen);
            return outLen;
        }

        /// <summary>
        /// Sends a ten-byte command with PortIndex in byte 8, then waits 300 ms; Excute passes card
        /// + 2, so cards 1 to 12 use indexes 2 to 13.
        /// </summary>
        public bool SwitchRS232(byte PortIndex)
        {
            byte[] cmd = new byte[] { 0x0A, 0x56, 0x57, 0x11, 0x09, 0xFF, 0x55, 0x01, 0x01, 0x00 };
            cmd[8] = PortIndex;
            for (int i = 0; i < 9; i++)
            {
                // The last byte is the wrapping byte sum of the first nine.
                cmd[9] += cmd[i];
            }
            // When the port is closed nothing is sent and false makes Excute skip that card.
            if (!p.m_Port.IsOpen())
            {
                return false;
            }
            p.m_Port.ClearReadBuf();
            p.m_Port.SendData(cmd, 0, cmd.Length);
            Thread.Sleep(300);
            return true;
        }

        /// <summary>
        /// Runs the whole update on the thread marked by m_bTheadIsOn and clears that flag at each
        /// exit, so the flag is a sign that the run is over.
        /// </summary>
        public void Excute()
        {
            string result = "";

            // Only a buffer starting with ':' is parsed as HEX text; any other content is sent as
            // it is. A failed parse drops the buffer and ends the run.
            if (p.m_pBuf[0] == ':' && !hexTobin())
            {
                p.m_pBuf = null;
                p.m_bTheadIsOn = false;
                return;
            }

            if (!p.m_Port.OpenPort(115200))
            {
                p.SetStatusInfo("Fail to open COM port!");
                p.m_bTheadIsOn = false;
                return;
            }
            p.SetStatusInfo("COM port Connected!");

            int card;
            for (card = 0; card < 12; card++)
            {
                p.CurrentCard.Index = card + 1;
                // Stop is checked once per card here; writeFlash also checks it before every
                // block.
                if (p.m_bStop)
                {
                    p.m_Port.ClosePort();
                    p.SetStatusInfo("Stop update!");
                    p.m_bTheadIsOn = false;
                    p.SetBarValue(0);
                    return;
                }
                if (!SwitchRS232((byte)(card + 2)))
                {
                    continue;
                }

                // A bootloader failure skips the card without changing its checked state.
                if (p.UseBootloder)
                {
                    if (connect365Boot())
                    {
                        p.SetStatusInfo("Output" + (card + 1).ToString() + "Bootloader connect!");
                    }
                    else
                    {
                        p.SetStatusInfo("Output" + (card + 1).ToString() + "Bootloader failed!");
                        continue;
                    }
                    if (writeFlashBoot())
                    {
                        p.SetStatusInfo("Output" + (card + 1).ToString() + "Bootloader Finish!");
                    }
                    else
                    {
                        p.SetStatusInfo("Output" + (card + 1).ToString() + "write bootloader failed!");
                        continue;
                    }
                }

                p.SetStatusInfo("Connect to Output" + (card + 1).ToString());
                // Pauses before the handshake, which connect365 opens without clearing the read
                // buffer.
                Thread.Sleep(500);
                if (!connect365())
                {
                    p.SetStatusInfo("Fail to connect to Output " + (card + 1).ToString());
                    p.CurrentCard.Checked = false;
                    p.SetImageChecked(p.CurrentCard);
                    Thread.Sleep(1000);
                }
                else
                {
                    p.SetStatusInfo("Programming......");
                    if (!writeFlash())
                    {
                        p.CurrentCard.Checked = false;
                        p.SetImageChecked(p.CurrentCard);
                        p.SetStatusInfo("Fail to write to Output " + (card + 1).ToString());
                    }
                    else
                    {
                        p.CurrentCard.Checked = true;
                        p.SetImageChecked(p.CurrentCard);
                        // This class only ever sets these flags to true; the summary below reads
                        // them for all twelve cards.
                        p.OutputCardUpdated[card] = true;
                        p.SetStatusInfo("Output " + (card + 1).ToString() + " firmware update completed");
                        Thread.Sleep(1000);
                    }
                }
            }

            int index;
            for (index = 0; index < 12; index++)
            {
                if (p.OutputCardUpdated[index])
                {
                    result = result + "Output " + (index + 1).ToString() + " successful\n\r";
                }
                else
                {
                    result = result + "Output " + (index + 1).ToString() + " failed\n\r";
                }
            }
            p.m_Port.ClosePort();
            p.SetStatusInfo("Complete!");
            MessageBox.Show(result, "Firmware update result");
            p.m_bTheadIsOn = false;
        }

        /// <summary>
        /// Runs the bootloader handshake, and every step must get the reply 00 CC. A packet is a
        /// length byte that counts itself, a sum byte and a payload. In 03 20 20, for example, 0x20
        /// is both the sum and the single payload byte.
        /// </summary>
        private bool connect365Boot()
        {
            byte[] cmd = new byte[10];
            byte[] reply = new byte[10];

            cmd[0] = 0x55;
            cmd[1] = 0x55;
            p.m_Port.ClearReadBuf();
            p.m_Port.SendData(cmd, 0, 2);
            Thread.Sleep(300);
            p.m_Port.ReadData(reply, 0, 2);
            if (reply[0] != 0x00 || reply[1] != 0xCC)
            {
                return false;
            }

            cmd[0] = 0x03;
            cmd[1] = 0x20;
            cmd[2] = 0x20;
            p.m_Port.SendData(cmd, 0, 3);
            Thread.Sleep(200);
            p.m_Port.ReadData(reply, 0, 2);
            if (reply[0] != 0x00 || reply[1] != 0xCC)
            {
                return false;
            }

            cmd[0] = 0x03;
            cmd[1] = 0x23;
            cmd[2] = 0x23;
            p.m_Port.SendData(cmd, 0, 3);
            Thread.Sleep(200);
            p.m_Port.ReadData(reply, 0, 2);
            if (reply[0] != 0x00 || reply[1] != 0xCC)
            {
                return false;
            }

            // 0xCC goes out ahead of this packet. Its length 0x0B is 2 plus nine payload bytes,
            // and 0xAE is their wrapping sum: 0x21 + 0x05 + 0x88.
            p.m_Port.ClearReadBuf();
            cmd[0] = 0xCC;
            cmd[1] = 0x0B;
            cmd[2] = 0xAE;
            p.m_Port.SendData(cmd, 0, 3);
            cmd[0] = 0x21;
            cmd[1] = 0x00;
            cmd[2] = 0x00;
            cmd[3] = 0x00;
            cmd[4] = 0x00;
            cmd[5] = 0x00;
            cmd[6] = 0x00;
            cmd[7] = 0x05;
            cmd[8] = 0x88;
            p.m_Port.SendData(cmd, 0, 9);
            Thread.Sleep(1000);
            p.m_Port.ReadData(reply, 0, 2);
            if (reply[0] != 0x00 || reply[1] != 0xCC)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the bootloader image in blocks of 72 bytes
        /// </summary>
        /// <returns></returns>
        private bool writeFlashBoot()
        {
            // Fewer than 256 bytes is refused. Each pass sends the next 72 bytes, and the last
            // pass sends what is left. Example: 300 bytes go as 72, 72, 72, 72 and 12.
            long remaining = p.m_Len_boot;
            if (remaining < 256L)
            {
                return false;
            }
            byte[] data = new byte[76];
            byte[] cmd = new byte[30];
            int i = 0;
            int blockLen = 72;
            int offset = 0;

            while (true)
            {
                // Rewritten every pass because the five-byte reply read into cmd overwrites it;
                // the expected reply starts 00 CC 03 40.
                cmd[0] = 0x03;
                cmd[1] = 0x23;
                cmd[2] = 0x23;
                p.m_Port.ClearReadBuf();
                p.m_Port.SendData(cmd, 0, 3);
                Thread.Sleep(10);
                p.m_Port.ReadData(cmd, 0, 5);
                if (cmd[0] != 0x00 || cmd[1] != 0xCC || cmd[2] != 0x03 || cmd[3] != 0x40)
                {
                    return false;
                }

                // The header is 0xCC, then a length of blockLen + 3, then a sum that starts at
                // 0x24 and adds each block byte with wraparound. The data carries 0x24 and the
                // block, up to 73 of its 76 bytes.
                cmd[0] = 0xCC;
                cmd[1] = (byte)(blockLen + 3);
                cmd[2] = 0x24;
                data[0] = 0x24;
                for (i = 0; i < blockLen; i++)
                {
                    cmd[2] += p.m_BootRomBuf[i + offset];
                    data[i + 1] = p.m_BootRomBuf[i + offset];
                }
                p.m_Port.SendData(cmd, 0, 3);
                p.m_Port.SendData(data, 0, blockLen + 1);
                Thread.Sleep(10);
                if (p.m_Port.ReadData(cmd, 0, 2) != 2)
                {
                    return false;
                }
                if (cmd[0] != 0x00 || cmd[1] != 0xCC)
                {
                    return false;
                }

                // The loop ends after the block whose length equals what remained; with an exact
                // multiple such as 288, remaining drops to 72 and the fourth block ends it.
                offset += 72;
                if (blockLen == remaining)
                {
                    break;
                }
                if (remaining > 72L)
                {
                    remaining -= 72L;
                }
                if (remaining <= 72L)
                {
                    blockLen = (int)remaining;
                }
            }

            // Closes with the same status query, then 0xCC and packet 03 25 25, and exactly two
            // reply bytes 00 CC must come back.
            cmd[0] = 0x03;
            cmd[1] = 0x23;
            cmd[2] = 0x23;
            p.m_Port.SendData(cmd, 0, 3);
            Thread.Sleep(10);
            p.m_Port.ReadData(cmd, 0, 5);
            if (cmd[0] != 0x00 || cmd[1] != 0xCC || cmd[2] != 0x03 || cmd[3] != 0x40)
            {
                return false;
            }

            cmd[0] = 0xCC;
            cmd[1] = 0x03;
            cmd[2] = 0x25;
            cmd[3] = 0x25;
            p.m_Port.SendData(cmd, 0, 4);
            Thread.Sleep(10);
            if (p.m_Port.ReadData(cmd, 0, 2) != 2)
            {
                return false;
            }
            if (cmd[0] != 0x00 || cmd[1] != 0xCC)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends the start packet, which carries the image length, after a 03 20 20 probe answered
        /// by 00 CC. It then waits 2.5 s for a 00 CC reply. It must follow hexTobin, because m_Len
        /// is the parsed image length.
        /// </summary>
        private bool connect365()
        {
            int i;
            byte[] cmd = new byte[30];

            cmd[0] = 0x03;
            cmd[1] = 0x20;
            cmd[2] = 0x20;
            p.m_Port.SendData(cmd, 0, 3);
            Thread.Sleep(300);
            p.m_Port.ReadData(cmd, 0, 2);
            if (cmd[0] != 0x00 || cmd[1] != 0xCC)
            {
                return false;
            }

            cmd[0] = 0x0B;
            cmd[1] = 0x00;
            cmd[2] = 0x21;
            cmd[3] = 0x00;
            cmd[4] = 0x00;
            cmd[5] = 0x10;
            cmd[6] = 0x00;
            // The length goes out big-endian; for m_Len 0x1234, bytes 7 to 10 are 00 00 12 34.
            cmd[7] = (byte)(p.m_Len >> 24);
            cmd[8] = (byte)(p.m_Len >> 16 & 0xFFL);
            cmd[9] = (byte)(p.m_Len >> 8 & 0xFFL);
            cmd[10] = (byte)(p.m_Len & 0xFFL);
            cmd[25] = 0;
            // cmd[1] is still zero here, so the sum covers bytes 2 to 10. For m_Len 0x1234 that is
            // 0x21 + 0x10 + 0x12 + 0x34 = 0x77, written back into cmd[1].
            for (i = 1; i < 11; i++)
            {
                cmd[25] += cmd[i];
            }
            cmd[1] = cmd[25];
            p.m_Port.SendData(cmd, 0, 11);
            Thread.Sleep(2500);
            p.m_Port.ReadData(cmd, 0, 2);
            if (cmd[0] != 0x00 || cmd[1] != 0xCC)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Streams the image in 76-byte blocks with the same block and ending logic as
        /// writeFlashBoot. Example: 300 bytes go as 76, 76, 76 and 72. A failed reply or a stop
        /// request returns false, and Excute marks the card unchecked.
        /// </summary>
        private bool writeFlash()
        {
            long remaining = p.m_Len;
            if (remaining < 256L)
            {
                return false;
            }
            byte[] data = new byte[79];
            byte[] cmd = new byte[30];
            int i = 0;
            int blockLen = 76;
            int offset = 0;

            // The bar maximum is the number of whole 76-byte blocks, e.g. 300 bytes gives 3.
            p.SetProgressBarMaxNum((int)(remaining / 76L));
            p.SetBarValue(0);

            while (true)
            {
                // Stopping here also clears the running flag; Excute then ends at its next
                // per-card stop check.
                if (p.m_bStop)
                {
                    p.SetStatusInfo("Stop update!");
                    p.m_bTheadIsOn = false;
                    p.SetBarValue(0);
                    return false;
                }

                cmd[0] = 0x03;
                cmd[1] = 0x23;
                cmd[2] = 0x23;
                p.m_Port.SendData(cmd, 0, 3);
                Thread.Sleep(5);
                p.m_Port.ReadData(cmd, 0, 5);
                if (cmd[1] != 0xCC || cmd[2] != 0x03 || cmd[3] != 0x40)
                {
                    return false;
                }

                // 0xCC is sent on its own, and the whole packet follows in data. data[0] is both
                // its length byte and the count of bytes sent (blockLen + 3), and data[1] is the
                // sum, 0x24 plus the block bytes.
                cmd[0] = 0xCC;
                p.m_Port.SendData(cmd, 0, 1);
                data[0] = (byte)(blockLen + 3);
                data[1] = 0x24;
                data[2] = 0x24;
                for (i = 0; i < blockLen; i++)
                {
                    data[i + 3] = p.m_pBuf[i + offset];
                    data[1] += p.m_pBuf[i + offset];
                }
                p.m_Port.SendData(data, 0, data[0]);
                Thread.Sleep(15);
                p.m_Port.ReadData(cmd, 0, 2);
                if (cmd[0] != 0x00 || cmd[1] != 0xCC)
                {
                    return false;
                }

                offset += 76;
                if (blockLen == remaining)
                {
                    break;
                }
                if (remaining > 76L)
                {
                    remaining -= 76L;
                }
                if (remaining <= 76L)
                {
                    blockLen = (int)remaining;
                }
                // Updates the bar to the whole blocks sent so far; it is refreshed only after each
                // block.
                p.SetBarValue((int)((p.m_Len - remaining) / 76L));
            }

            cmd[0] = 0x03;
            cmd[1] = 0x23;
            cmd[2] = 0x23;
            p.m_Port.SendData(cmd, 0, 3);
            Thread.Sleep(5);
            p.m_Port.ReadData(cmd, 0, 5);
            if (cmd[0] != 0x00 || cmd[1] != 0xCC || cmd[2] != 0x03 || cmd[3] != 0x40)
            {
                return false;
            }

            cmd[0] = 0xCC;
            cmd[1] = 0x03;
            cmd[2] = 0x25;
            cmd[3] = 0x25;
            p.m_Port.SendData(cmd, 0, 4);
            Thread.Sleep(10);
            if (p.m_Port.ReadData(cmd, 0, 2) != 2)
            {
                return false;
            }
            if (cmd[0] != 0x00 || cmd[1] != 0xCC)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// GetCRC indexes this table with a value masked to 0..255.
        /// </summary>
        private ulong[] table = new ulong[256] { //256 CCITT CRC16 Values
0x0000, 0x1021, 0x2042, 0x3063, 0x4084, 0x50a5, 0x60c6, 0x70e7,
0x8108, 0x9129, 0xa14a, 0xb16b, 0xc18c, 0xd1ad, 0xe1ce, 0xf1ef,
0x1231, 0x0210, 0x3273, 0x2252, 0x52b5, 0x4294, 0x72f7, 0x62d6,
0x9339, 0x8318, 0xb37b, 0xa35a, 0xd3bd, 0xc39c, 0xf3ff, 0xe3de,
0x2462, 0x3443, 0x0420, 0x1401, 0x64e6, 0x74c7, 0x44a4, 0x5485,
0xa56a, 0xb54b, 0x8528, 0x9509, 0xe5ee, 0xf5cf, 0xc5ac, 0xd58d,
0x3653, 0x2672, 0x1611, 0x0630, 0x76d7, 0x66f6, 0x5695, 0x46b4,
0xb75b, 0xa77a, 0x9719, 0x8738, 0xf7df, 0xe7fe, 0xd79d, 0xc7bc,
0x48c4, 0x58e5, 0x6886, 0x78a7, 0x0840, 0x1861, 0x2802, 0x3823,
0xc9cc, 0xd9ed, 0xe98e, 0xf9af, 0x8948, 0x9969, 0xa90a, 0xb92b,
0x5af5, 0x4ad4, 0x7ab7, 0x6a96, 0x1a71, 0x0a50, 0x3a33, 0x2a12,
0xdbfd, 0xcbdc, 0xfbbf, 0xeb9e, 0x9b79, 0x8b58, 0xbb3b, 0xab1a,
0x6ca6, 0x7c87, 0x4ce4, 0x5cc5, 0x2c22, 0x3c03, 0x0c60, 0x1c41,
0xedae, 0xfd8f, 0xcdec, 0xddcd, 0xad2a, 0xbd0b, 0x8d68, 0x9d49,
0x7e97, 0x6eb6, 0x5ed5, 0x4ef4, 0x3e13, 0x2e32, 0x1e51, 0x0e70,
0xff9f, 0xefbe, 0xdfdd, 0xcffc, 0xbf1b, 0xaf3a, 0x9f59, 0x8f78,
0x9188, 0x81a9, 0xb1ca, 0xa1eb, 0xd10c, 0xc12d, 0xf14e, 0xe16f,
0x1080, 0x00a1, 0x30c2, 0x20e3, 0x5004, 0x4025, 0x7046, 0x6067,
0x83b9, 0x9398, 0xa3fb, 0xb3da, 0xc33d, 0xd31c, 0xe37f, 0xf35e,
0x02b1, 0x1290, 0x22f3, 0x32d2, 0x4235, 0x5214, 0x6277, 0x7256,
0xb5ea, 0xa5cb, 0x95a8, 0x8589, 0xf56e, 0xe54f, 0xd52c, 0xc50d,
0x34e2, 0x24c3, 0x14a0, 0x0481, 0x7466, 0x6447, 0x5424, 0x4405,
0xa7db, 0xb7fa, 0x8799, 0x97b8, 0xe75f, 0xf77e, 0xc71d, 0xd73c,
0x26d3, 0x36f2, 0x0691, 0x16b0, 0x6657, 0x7676, 0x4615, 0x5634,
0xd94c, 0xc96d, 0xf90e, 0xe92f, 0x99c8, 0x89e9, 0xb98a, 0xa9ab,
0x5844, 0x4865, 0x7806, 0x6827, 0x18c0, 0x08e1, 0x3882, 0x28a3,
0xcb7d, 0xdb5c, 0xeb3f, 0xfb1e, 0x8bf9, 0x9bd8, 0xabbb, 0xbb9a,
0x4a75, 0x5a54, 0x6a37, 0x7a16, 0x0af1, 0x1ad0, 0x2ab3, 0x3a92,
0xfd2e, 0xed0f, 0xdd6c, 0xcd4d, 0xbdaa, 0xad8b, 0x9de8, 0x8dc9,
0x7c26, 0x6c07, 0x5c64, 0x4c45, 0x3ca2, 0x2c83, 0x1ce0, 0x0cc1,
0xef1f, 0xff3e, 0xcf5d, 0xdf7c, 0xaf9b, 0xbfba, 0x8fd9, 0x9ff8,
0x6e17, 0x7e36, 0x4e55, 0x5e74, 0x2e93, 0x3eb2, 0x0ed1, 0x1ef0
        }; //CRC lookup table CCITT CRC16 Values
    }
}
