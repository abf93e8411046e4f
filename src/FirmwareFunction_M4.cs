/*
 * Drives a serial firmware update: Excute opens the port at 115200 baud, sends a six-byte opening
 * sequence and expects 'A','C' back, then runs M4_connect and M4_Program in that order. Device
 * frames share one shape: a length byte, a one-byte wrapping sum of the payload, then the payload,
 * and each accepted exchange is answered with a reply starting 00 CC. Status text, progress bar,
 * start button and the m_bTheadIsOn and m_bStop flags are reached through p, so each return in
 * Excute resets the start button and m_bTheadIsOn.
 */
using System.Threading;

namespace FirmwareUpdateLib
{
    internal class FirmwareFunction_M4
    {
        public TI_M4 p;

        public void Excute()
        {
            byte[] cmd = new byte[6] { 0x06, (byte)'S', (byte)'W', 0x1F, (byte)'F', (byte)'U' };//连FlashBoot
            byte[] Buf = new byte[5];

            // A failed open leaves nothing to close, so this path skips ClosePort, unlike the
            // later failure paths.
            if (p.m_Port.OpenPort(115200) == false)
            {
                p.SetStatusInfo("Fail to open COM port!");
                p.m_bTheadIsOn = false;
                p.SetStartBn(true);
                return;
            }
            else
            {
                p.SetStatusInfo("COM port Connected!");
            }

            p.m_Port.ClearReadBuf();
            p.m_Port.SendData(cmd, 0, cmd.Length);
            // The fixed 100 ms wait comes before a single read, and there is no retry if the reply
            // is late.
            Thread.Sleep(100);

            // Only bytes 1 and 2 are compared, so byte 0 of the three-byte reply may be anything.
            p.m_Port.ReadData(Buf, 0, 3);
            if ((Buf[1] != 'A') || (Buf[2] != 'C'))
            {
                p.m_Port.ClosePort();
                p.SetStatusInfo("Fail to bootloder mode,check device is power on.");
                p.SetStartBn(true);
                p.m_bTheadIsOn = false;
                return;
            }
            p.SetStatusInfo("Programming......");
            // M4_connect must run directly before M4_Program, because it ends by sending a lone CC
            // that the first data frame follows.
            if (M4_connect() == false)
            {
                p.m_Port.ClosePort();
                p.SetStatusInfo("Fail to communicate device!");
                p.SetStartBn(true);
                p.m_bTheadIsOn = false;
                return;
            }
            if (M4_Program() == false)
            {
                p.m_Port.ClosePort();
                p.SetStatusInfo("Fail to programming.");
                p.SetStartBn(true);
                p.m_bTheadIsOn = false;
                return;
            }


            // Success also zeroes the progress bar, as a stop inside M4_Program does.
            p.m_Port.ClosePort();
            p.SetStatusInfo("Complete!");
            p.SetBarValue(0);
            p.m_bTheadIsOn = false;
            p.SetStartBn(true);
            return;
        }
        private bool connect365Boot()
        {
            byte[] cmd = new byte[10];
            byte[] Buf = new byte[10];

            cmd[0] = 0x55;
            cmd[1] = 0x55;
            p.m_Port.ClearReadBuf();
            p.m_Port.SendData(cmd, 0, 2);
            Thread.Sleep(300);
            p.m_Port.ReadData(Buf, 0, 2);
            if (Buf[0] != 0x00 || Buf[1] != 0xcc)
            {
                return false;
            }

            cmd[0] = 0x03;
            cmd[1] = 0x20;
            cmd[2] = 0x20;
            p.m_Port.SendData(cmd, 0, 3);
            Thread.Sleep(200);
            p.m_Port.ReadData(Buf, 0, 2);
            if (Buf[0] != 0x00 || Buf[1] != 0xcc)
            {
                return false;
            }

            cmd[0] = 0x03;
            cmd[1] = 0x23;
            cmd[2] = 0x23;
            p.m_Port.SendData(cmd, 0, 3);
            Thread.Sleep(200);
            p.m_Port.ReadData(Buf, 0, 2);
            if (Buf[0] != 0x00 || Buf[1] != 0xcc)
            {
                return false;
            }

            p.m_Port.ClearReadBuf();
            cmd[0] = 0xcc;
            cmd[1] = 0x0b;
            cmd[2] = 0xae;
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
            p.m_Port.ReadData(Buf, 0, 2);
            if (Buf[0] != 0x00 || Buf[1] != 0xcc)
            {
                return false;
            }


            return true;
        }
        private bool writeFlashBoot()
        {
            long Len = p.m_Len_boot;
            if (Len < 0x100)
                return false;
            byte[] cmd = new byte[76];
            byte[] Buf = new byte[30];
            int i = 0;
            int nL = 0;
            int nTotal = 0;

            nL = 72;
            while (true)
            {
                Buf[0] = 0x03;
                Buf[1] = 0x23;
                Buf[2] = 0x23;
                p.m_Port.ClearReadBuf();
                p.m_Port.SendData(Buf, 0, 3);
                Thread.Sleep(10);

                p.m_Port.ReadData(Buf, 0, 5);
                if (Buf[0] != 0x00 || Buf[1] != 0xcc || Buf[2] != 0x03 || Buf[3] != 0x40)
                {
                    return false;
                }

                Buf[0] = 0xcc;
                Buf[1] = (byte)(nL + 3);
                Buf[2] = 0x24;
                cmd[0] = 0x24;
                for (i = 0; i < nL; i++)
                {
                    Buf[2] += p.m_BootRomBuf[i + nTotal];
                    cmd[i + 1] = p.m_BootRomBuf[i + nTotal];
                }

                p.m_Port.SendData(Buf, 0, 3);
                p.m_Port.SendData(cmd, 0, nL + 1);
                Thread.Sleep(10);
                if (p.m_Port.ReadData(Buf, 0, 2) != 2)
                {
                    return false;
                }
                if (Buf[0] != 0x00 || Buf[1] != 0xcc)
                {
                    return false;
                }
                nTotal += 72;
                if (nL == Len)
                {
                    break;
                }

                if (Len > 72)
                {
                    Len -= 72;
                }
                if (Len <= 72)
                {
                    nL = (int)(Len);//the last section
                }
            }

            Buf[0] = 0x03;
            Buf[1] = 0x23;
            Buf[2] = 0x23;
            p.m_Port.SendData(Buf, 0, 3);
            Thread.Sleep(10);
            p.m_Port.ReadData(Buf, 0, 5);
            if (Buf[0] != 0x00 || Buf[1] != 0xcc || Buf[2] != 0x03 || Buf[3] != 0x40)
            {
                return false;
            }

            Buf[0] = 0xcc;
            Buf[1] = 0x03;
            Buf[2] = 0x25;
            Buf[3] = 0x25;
            p.m_Port.SendData(Buf, 0, 4);
            Thread.Sleep(10);
            if (p.m_Port.ReadData(Buf, 0, 2) != 2)
            {
                return false;
            }
            if (Buf[0] != 0x00 || Buf[1] != 0xcc)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Performs the handshake that announces the image: a 0x20 command, an 11-byte 0x21 frame
        /// carrying m_Len, then a 0x23 query whose reply must contain CC 03 40.
        /// </summary>
        private bool M4_connect()
        {
            byte[] cmd = new byte[30];
            int i;

            cmd[0] = 0x03;
            cmd[1] = 0x20;
            cmd[2] = 0x20;
            p.m_Port.SendData(cmd, 0, 3);
            Thread.Sleep(300);
            p.m_Port.ReadData(cmd, 0, 2);
            if (cmd[0] != 0x00 || cmd[1] != 0xcc)
            {
                return false;
            }

            // Byte 0 is the frame length (11), byte 1 the checksum, and bytes 7 to 10 hold m_Len
            // big-endian, so an m_Len of 0x00012345 gives 00 01 23 45.
            cmd[0] = 0x0b;
            cmd[1] = 0x00;
            cmd[2] = 0x21;
            cmd[3] = 0x00;
            cmd[4] = 0x00;
            cmd[5] = 0x28;
            cmd[6] = 0x00;
            cmd[7] = (byte)(p.m_Len >> 24);
            cmd[8] = (byte)((p.m_Len >> 16) & 0xff);
            cmd[9] = (byte)((p.m_Len >> 8) & 0xff);
            cmd[10] = (byte)(p.m_Len & 0xff);
            // cmd[25] is scratch space for the sum. Byte 1 is still 0 while summing, so the sum
            // covers bytes 2 to 10 and wraps modulo 256; for m_Len 0x00012345 it is
            // 0x21+0x28+0x01+0x23+0x45 = 0xB2.
            cmd[25] = 0;
            for (i = 1; i < 11; i++)
            {
                cmd[25] += cmd[i];
            }
            cmd[1] = cmd[25];
            p.m_Port.SendData(cmd, 0, 11);
            // The reply to the size frame is read only once, after 2.5 s; a later answer fails the
            // check below.
            Thread.Sleep(2500);
            p.m_Port.ReadData(cmd, 0, 2);
            if (cmd[0] != 0x00 || cmd[1] != 0xcc)
            {
                return false;
            }

            cmd[0] = 0x03;
            cmd[1] = 0x23;
            cmd[2] = 0x23;
            p.m_Port.SendData(cmd, 0, 3);
            Thread.Sleep(5);
            // The reply is five bytes, and bytes 0 and 4 are not checked here, while the same
            // check at the end of M4_Program also requires byte 0 to be 00.
            p.m_Port.ReadData(cmd, 0, 5);
            if (cmd[1] != 0xcc || cmd[2] != 0x03 || cmd[3] != 0x40)
            {
                return false;
            }
            cmd[0] = 0xcc;
            // The lone CC sent after this reply comes before the next frame, just as the finishing
            // 0x25 frame in M4_Program is sent with a leading CC.
            p.m_Port.SendData(cmd, 0, 1);

            return true;
        }
        /// <summary>
        /// Streams m_pBuf in frames of up to 0x4C (76) data bytes and then sends the finishing 0x25
        /// command. Images under 256 bytes are refused, and a set m_bStop aborts before the next
        /// frame.
        /// </summary>
        private bool M4_Program()
        {
            long Len = p.m_Len;
            if (Len < 0x100)
                return false;
            byte[] cmd = new byte[79];
            byte[] Buf = new byte[30];
            int i = 0;
            int nL = 0;
            int nTotal = 0;

            nL = 0x4C;
            // The bar maximum is the count of full 76-byte frames, so for an m_Len of 200 it is 2.
            p.SetProgressBarMaxNum((int)(Len / 0x4c));
            p.SetBarValue(0);
            while (true)
            {
                // On stop this returns false, so Excute then closes the port and replaces this
                // status with its programming failure message.
                if (p.m_bStop)
                {
                    p.SetStatusInfo("Stop update!");
                    p.m_bTheadIsOn = false;
                    p.SetBarValue(0);
                    return false;
                }
                // Frame layout: the length (nL + 3, at most 79, which fills cmd), a checksum that
                // starts at 0x24 and adds each data byte with byte wraparound, the 0x24 command,
                // then nL data bytes. SendData sends exactly cmd[0] bytes.
                cmd[0] = (byte)(nL + 3);
                cmd[1] = 0x24;
                cmd[2] = 0x24;
                for (i = 0; i < nL; i++)
                {
                    cmd[i + 3] = p.m_pBuf[i + nTotal];
                    cmd[1] += p.m_pBuf[i + nTotal];
                }
                p.m_Port.SendData(cmd, 0, cmd[0]);
                Thread.Sleep(15);
                p.m_Port.ReadData(Buf, 0, 2);
                if (Buf[0] != 0x00 || Buf[1] != 0xcc)
                {
                    return false;
                }
                // Traced for an m_Len of 200, the loop sends frames of 76, 76 and 48 bytes while
                // Len goes 200, 124, 48, and it ends when nL equals the remaining 48. A length
                // that is an exact multiple of 76 ends with a full frame, so 304 sends four frames
                // of 76.
                nTotal += 0x4c;
                if (nL == Len)
                {
                    break;
                }

                if (Len > 0x4c)
                {
                    Len -= 0x4c;
                }
                if (Len <= 0x4c)
                {
                    nL = (int)(Len);//the last section
                }
                // Progress is the bytes already sent divided by 76, so for an m_Len of 200 it
                // reads 1, then 2, matching the maximum.
                p.SetBarValue((int)((p.m_Len - Len) / 0x4c));
            }

            // The closing 0x23 query must be answered with 00 CC 03 40 before the CC-prefixed 0x25
            // frame is sent.
            Buf[0] = 0x03;
            Buf[1] = 0x23;
            Buf[2] = 0x23;
            p.m_Port.SendData(Buf, 0, 3);
            Thread.Sleep(5);
            p.m_Port.ReadData(Buf, 0, 5);
            if (Buf[0] != 0x00 || Buf[1] != 0xcc || Buf[2] != 0x03 || Buf[3] != 0x40)
            {
                return false;
            }

            Buf[0] = 0xcc;
            Buf[1] = 0x03;
            Buf[2] = 0x25;
            Buf[3] = 0x25;
            p.m_Port.SendData(Buf, 0, 4);
            Thread.Sleep(10);
            // Fewer than two reply bytes counts as failure even before the content check.
            if (p.m_Port.ReadData(Buf, 0, 2) != 2)
            {
                return false;
            }
            if (Buf[0] != 0x00 || Buf[1] != 0xcc)
            {
                return false;
            }
            return true;
        }
    }
}
