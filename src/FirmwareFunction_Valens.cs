/*
 * Sends a firmware image to a device over a serial port in 128-byte pages, first converting Intel
 * HEX text to a flat binary when the buffer starts with ':'. Excute_ValensUpdate drives the whole
 * transfer. It reads the image from p.m_pBuf and p.m_Len, calls hexTobin to rewrite both in place,
 * and reports status and progress through p's display methods. p must be assigned before the call,
 * and each exit path clears p.m_bTheadIsOn. GetCRC, appendEscaped and checksum are separate
 * helpers over byte arrays; their only shared state is the read-only table.
 */
using System;
using System.Threading;
using System.IO.Ports;
using System.Windows.Forms;

namespace FirmwareUpdateLib
{
    class FirmwareFunction_Valens
    {
	// ---------
	// Variables
	// ---------

        private String FW_update_type;
        public Valens p;        
        /// <summary>
        /// Read only by GetCRC, which indexes it with a value masked to 0..255.
        /// </summary>
        private ulong[] table =
                      {  0x0000,0x1021,0x2042,0x3063,0x4084,
                     0x50a5,0x60c6,0x70e7,0x8108,0x9129,
                     0xa14a,0xb16b,0xc18c,0xd1ad,0xe1ce,
                     0xf1ef,0x1231,0x0210,0x3273,0x2252,
                     0x52b5,0x4294,0x72f7,0x62d6,0x9339,
                     0x8318,0xb37b,0xa35a,0xd3bd,0xc39c,
                     0xf3ff,0xe3de,0x2462,0x3443,0x0420,
                     0x1401,0x64e6,0x74c7,0x44a4,0x5485,
                     0xa56a,0xb54b,0x8528,0x9509,0xe5ee,
                     0xf5cf,0xc5ac,0xd58d,0x3653,0x2672,
                     0x1611,0x0630,0x76d7,0x66f6,0x5695,
                     0x46b4,0xb75b,0xa77a,0x9719,0x8738,
                     0xf7df,0xe7fe,0xd79d,0xc7bc,0x48c4,
                     0x58e5,0x6886,0x78a7,0x0840,0x1861,
                     0x2802,0x3823,0xc9cc,0xd9ed,0xe98e,
                     0xf9af,0x8948,0x9969,0xa90a,0xb92b,
                     0x5af5,0x4ad4,0x7ab7,0x6a96,0x1a71,
                     0x0a50,0x3a33,0x2a12,0xdbfd,0xcbdc,
                     0xfbbf,0xeb9e,0x9b79,0x8b58,0xbb3b,
                     0xab1a,0x6ca6,0x7c87,0x4ce4,0x5cc5,
                     0x2c22,0x3c03,0x0c60,0x1c41,0xedae,
                     0xfd8f,0xcdec,0xddcd,0xad2a,0xbd0b,
                     0x8d68,0x9d49,0x7e97,0x6eb6,0x5ed5,
                     0x4ef4,0x3e13,0x2e32,0x1e51,0x0e70,
                     0xff9f,0xefbe,0xdfdd,0xcffc,0xbf1b,
                     0xaf3a,0x9f59,0x8f78,0x9188,0x81a9,
                     0xb1ca,0xa1eb,0xd10c,0xc12d,0xf14e,
                     0xe16f,0x1080,0x00a1,0x30c2,0x20e3,
                     0x5004,0x4025,0x7046,0x6067,0x83b9,
                     0x9398,0xa3fb,0xb3da,0xc33d,0xd31c,
                     0xe37f,0xf35e,0x02b1,0x1290,0x22f3,
                     0x32d2,0x4235,0x5214,0x6277,0x7256,
                     0xb5ea,0xa5cb,0x95a8,0x8589,0xf56e,
                     0xe54f,0xd52c,0xc50d,0x34e2,0x24c3,
                     0x14a0,0x0481,0x7466,0x6447,0x5424,
                     0x4405,0xa7db,0xb7fa,0x8799,0x97b8,
                     0xe75f,0xf77e,0xc71d,0xd73c,0x26d3,
                     0x36f2,0x0691,0x16b0,0x6657,0x7676,
                     0x4615,0x5634,0xd94c,0xc96d,0xf90e,
                     0xe92f,0x99c8,0x89e9,0xb98a,0xa9ab,
                     0x5844,0x4865,0x7806,0x6827,0x18c0,
                     0x08e1,0x3882,0x28a3,0xcb7d,0xdb5c,
                     0xeb3f,0xfb1e,0x8bf9,0x9bd8,0xabbb,
                     0xbb9a,0x4a75,0x5a54,0x6a37,0x7a16,
                     0x0af1,0x1ad0,0x2ab3,0x3a92,0xfd2e,
                     0xed0f,0xdd6c,0xcd4d,0xbdaa,0xad8b,
                     0x9de8,0x8dc9,0x7c26,0x6c07,0x5c64,
                     0x4c45,0x3ca2,0x2c83,0x1ce0,0x0cc1,
                     0xef1f,0xff3e,0xcf5d,0xdf7c,0xaf9b,
                     0xbfba,0x8fd9,0x9ff8,0x6e17,0x7e36,
                     0x4e55,0x5e74,0x2e93,0x3eb2,0x0ed1,
                     0x1ef0 };

		// --------
		  // Methods
		  // --------

        public FirmwareFunction_Valens(String FirmwareType)
        {
            // Stores the type name that the connection-failure message quotes.
            FW_update_type = FirmwareType;
        }
        /// <summary>
        /// Handshake order: switch command, then one 0xaa ack, then the page count. For each page
        /// it sends the byte offset, the 128 data bytes, reads 0xdd plus the device's 8-bit sum,
        /// replies 0xaa or 0xa4, and reads a closing 0xaa. Any unexpected byte ends the update with
        /// a numbered failure text.
        /// </summary>
        public void Excute_ValensUpdate()
        {
            
            int i, j=0, len2, k, n;
            long page_num=0, size2=0;
            byte check_sum;

            // Carries two-byte big-endian numbers and the one-byte verdicts 0xaa and 0xa4.
            byte[] sendBuf = new byte[2];
            // Starts zeroed, so a read that stores nothing leaves 0 in arry[0] and fails the next
            // ack test.
            byte[] arry = new byte[5];
            byte[] clear = new byte[128];
            byte[] Buf2;
            for (i = 0; i < 128; i++)
            {
                clear[i] = 0xff;
            }
            // A leading ':' marks Intel HEX text, which hexTobin turns into binary in the same
            // buffer before paging starts.
            if (p.m_pBuf[0] == ':')
            {
                if (!hexTobin())//change hex to bin
                {
                    p.m_pBuf = null;
                    p.SetStatusInfo("Fail to convert the input from hex to bin!");
                    p.m_bTheadIsOn = false;
                    return;
                }
            }
            int page_total = 0;

            size2 = p.m_Len;
            // Adds 128 spare bytes so the last partial page can still be sent as a full 128-byte
            // block from inside the array; e.g. 300 bytes gives 428, and the last page covers
            // 256..383.
            len2 = (int)size2 + 128;
            Buf2 = new byte[len2];
            for (i = 0; i < len2; i++)
            {
                // Pads with 0xff, so the bytes past the image in the final page are 0xff.
                Buf2[i] = 0xff;
            }

            Array.Copy(p.m_pBuf, Buf2, size2);
            p.m_Port.OpenPort(p.DeviceBuadrate);
            if (!p.m_Port.IsOpen())
            {
                p.SetStatusInfo("Fail to open COM port!");
                p.m_bTheadIsOn = false;
                return;
            }
            
            p.m_Port.WriteTimeout = 5000;
            p.m_Port.ReadTimeout = 3000;
            // Drops stale input so the byte read after the switch command is the device's reply to
            // it.
            p.m_Port.ClearReadBuf();
            p.m_Port.SendData(p.SwitchCmd, 0, p.SwitchCmdLength);
            Thread.Sleep(800);

            // Polls up to ten times, 100 ms apart, until ReadData returns 1.
            n = 10;
            i = 0;
            // only can read ack;
            while (i != 1 && n > 0)
            {
                i = p.m_Port.ReadData(arry, 0, 1);
                Thread.Sleep(100);
               n--;
            }
            if (arry[0] != 0xaa)//0xaa means OK
            {
                p.SetStatusInfo("Fail to Connect the "+FW_update_type+" !");
                p.m_bTheadIsOn = false;
                return;
            }
          

            //now ,we change state 
            p.SetStatusInfo("Programming......");
            p.ShowLoading(true);
           p.ShowProgressText(true);
            p.SetProgressNum("0%");
            p.m_Port.OpenPort(p.DeviceBuadrate);
                     
            // Rounds the page count up; e.g. 300 bytes gives 2 full pages plus a 44-byte tail, so
            // 3 pages.
            page_num = size2 / 128;
            if ((size2 % 128) != 0)
            {
                page_num++;
            }
            page_total = (int)page_num;
           
           //first ,we send total page number
            for (j = 0; j < 2; j++)
            {
                // j = 0 shifts by 8 and j = 1 by 0, so the high byte goes first; 3 pages is sent
                // as 0x00, 0x03.
                sendBuf[j] = (byte)(page_num >> ((1 - j) * 8));
              
            }
            p.m_Port.SendData(sendBuf, 0, 2);
            //wait for the command to be received
            Thread.Sleep(100);
            p.m_Port.ReadData(arry, 0, 1);
            if (arry[0] != 0xaa)
            {
                p.m_Port.ClosePort();
                p.ShowLoading(false);
                p.ShowProgressText(false);
                p.SetStatusInfo("Failed1");
                p.m_bTheadIsOn = false;
                return;
            }
            // A byte offset, not a page index, so the device sees 0, 128, 256 and so on; the casts
            // keep only its low 16 bits.
            int page_offset = 0;
            while (page_num != 0)
            {
                 //send page serial number
                 for (j = 0; j < 2; j++)
                 {
                     sendBuf[j] = (byte)(page_offset >> ((1 - j) * 8));
                 
                 }
                p.m_Port.SendData(sendBuf, 0, 2);
                p.m_Port.ReadData(arry, 0, 1);
                if (arry[0] != 0xaa)
                {
                    p.m_Port.ClosePort();
                    p.ShowLoading(false);
                    p.ShowProgressText(false);
                    p.SetStatusInfo("Failed2");
                    p.m_bTheadIsOn = false;
                    return;
                }
 

                //serial number OK,then we send 128 bytes of one page.
                Thread.Sleep(100);
                // An 8-bit sum that wraps modulo 256; it must match the byte the device sends
                // after 0xdd.
                check_sum = 0; 
                for (k = 0; k < 128; k++)
                {
                    check_sum += Buf2[page_offset + k];
                }
           p.m_Port.SendData(Buf2, page_offset, 128);
                page_offset += 128;
                p.m_Port.ReadData(arry, 0, 1);
                if (arry[0] != 0xdd)
                {
                    p.m_Port.ClosePort();
                    p.ShowLoading(false);
                    p.ShowProgressText(false);
                    p.SetStatusInfo("Failed3");
                    p.m_bTheadIsOn = false;
                    return;
                }
                else
                {
                    arry[0] = 0;
                    p.m_Port.ReadData(arry, 0, 1);
                    if (arry[0] != check_sum)
                    {
                        sendBuf[0] = 0xa4;
                        p.m_Port.SendData(sendBuf, 0, 1);//send FAIL for CheckSum 
                        p.ShowLoading(false);
                        p.ShowProgressText(false);
                        p.SetStatusInfo("Failed4");
                        p.m_bTheadIsOn = false;
                        p.m_Port.ClosePort();
                        return;
                    }
                    else
                    {
                        // Accepting the sum lets the device commit the page; a further 0xaa from
                        // it is required before moving on.
                        sendBuf[0] = 0xaa;
                        p.m_Port.SendData(sendBuf, 0, 1);//send the OK for Uboot to update flash
                        sendBuf[0] = 0;
                        Thread.Sleep(100);
                        p.m_Port.ReadData(arry, 0, 1);
                        if (arry[0] != 0xaa)
                        {
                            p.m_Port.ClosePort();
                            p.ShowLoading(false);
                            p.ShowProgressText(false);
                            p.SetStatusInfo("Failed5");
                            p.m_bTheadIsOn = false;
                            return;
                        }

                        page_num--;
                        // After the decrement, page_num == 1 with a partial tail means only the
                        // last page is left. That page is sent inside this same iteration, and
                        // page_num drops to 0, which ends the loop. For 300 bytes: pass one sends
                        // offset 0; pass two sends 128 and then the tail at 256.
                        if ((size2 % 128 != 0) && (page_num == 1) )
                        {
                    // only very last page is under 128 bytes, we need to check the extra bytes added to make up 128 bytes
                             for (j = 0; j < 2; j++)
                            {
                                sendBuf[j] = (byte)(page_offset >> ((1 - j) * 8));
                          
                            }
                            p.m_Port.SendData(sendBuf, 0, 2);
                            p.m_Port.ReadData(arry, 0, 1);
                            if (arry[0] != 0xaa)
                            {
                                p.m_Port.ClosePort();
                                p.ShowLoading(false);
                                p.ShowProgressText(false);
                                p.SetStatusInfo("Failed6");
                                p.m_bTheadIsOn = false;
                            return;
                            }
                             //serial number OK,then we send 128 bytes of one page.
                             Thread.Sleep(100);
                            
                             check_sum = 0;
                             // Sums the real tail bytes and adds 0xff for each pad position.
                             // Because Buf2 is padded with 0xff, this equals the sum of all 128
                             // bytes sent.
                             for (k = 0; k < size2 - page_offset; k++)
                             {
                                 check_sum += Buf2[page_offset + k];
                                
                             }
                             for (; k < 128; k++)
                             {
                                 check_sum += 0xff;
                                
                             }
                             p.m_Port.SendData(Buf2, page_offset, 128);
                             page_offset += 128;
                             arry[0]=0;
                            p.m_Port.ReadData(arry,0,1);
                            if (arry[0] != 0xdd)
                            {
                                p.m_Port.ClosePort();
                                p.ShowLoading(false);
                                p.ShowProgressText(false);
                                p.SetStatusInfo("Failed7");
                                p.m_bTheadIsOn = false;
                            return;
                            }
                            else
                            {
                                // No sleep precedes this read, unlike the full-page path, so it
                                // relies on the port's read timeout.
                                p.m_Port.ReadData(arry, 0, 1);
                                if (arry[0] != check_sum)
                                {
                                    sendBuf[0] = 0xa4;
                                    p.m_Port.SendData(sendBuf, 0, 1);//send FAIL for CheckSum 
                                    p.m_Port.ClosePort();
                                    p.ShowLoading(false);
                                    p.ShowProgressText(false);
                                    p.SetStatusInfo("Failed4");
                                   p.m_bTheadIsOn = false;
                                    return;
                                }
                                else
                                {
                                    sendBuf[0] = 0xaa;
                                    p.m_Port.SendData(sendBuf, 0, 1);//send the OK for Uboot to update flash
                                    sendBuf[0] = 0;
                                    p.m_Port.ReadData(arry, 0, 1);
                                    if (arry[0] != 0xaa)
                                    {
                                        p.m_Port.ClosePort();
                                        p.ShowLoading(false);
                                        p.ShowProgressText(false);
                                        p.SetStatusInfo("Failed8");
                                        p.m_bTheadIsOn = false;
                                        return;
                                    }
                                    page_num--;
                                }
                            }
                        }
                  }
                }
                  // Shows how many pages are done, then a whole-number percentage; e.g. 2 of 3
                  // pages gives 200 / 3 = 66%.
                  p.SetStatusInfo((page_total - page_num).ToString());
                  p.SetProgressNum((((page_total - page_num) * 100) / page_total).ToString()+"%");
                  // The stop flag is checked only between pages, so a page already in progress
                  // always completes its handshake first.
                  if (p.m_bStop)//if stop button is pressed,stop update
                  {
                      p.m_Port.ClosePort();
                      p.ShowLoading(false);
                      p.ShowProgressText(false);
                      p.SetStatusInfo("Failed9");
                      p.m_bTheadIsOn = false;
                      return;
                  }
            }
             p.m_Port.ClosePort();
             p.SetStatusInfo("Complete !");
            p.m_bTheadIsOn = false;
            p.ShowLoading(false);
             p.ShowProgressText(false);
              return;

        }
        //change file from hex to bin
        public bool hexTobin()
        {

            // Parses Intel HEX text held in p.m_pBuf and writes the decoded bytes back into that
            // buffer at their record addresses. It sets p.m_Len to one past the highest byte
            // written. Returns true on an end-of-file record, or false if the text runs out first.
            bool looper = true;
            int size = 0;
            int offset = 0;
            int temp = 0;
            int index = 0;

            char[] tempData = new char[255];
            string subString = "";
            int count = 1;
            int i;
            char[] SourceBuffer;
            int baseAddress = 0;

            // One extra slot holds a '\0', so the record scan can read index size2 without leaving
            // the array.
            SourceBuffer = new char[p.m_Len + 1];
            long size2 = p.m_Len;
            for (i = 0; i < 128; i++)
            {
                // Fills the first 128 entries of p.m_valensExtBuf with 0xff; nothing else here
                // reads them.
                p.m_valensExtBuf[i] = 0xff;
            }
            // The text must be copied out before clearing, because the binary image overwrites the
            // same buffer.
            Array.Copy(p.m_pBuf, SourceBuffer, p.m_Len);
            // Address gaps that no data record covers stay 0 in the image, not 0xff.
            Array.Clear(p.m_pBuf, 0, (int)p.m_Len);
            SourceBuffer[p.m_Len] = '\0';//define the end
            p.m_Len = 0;
            // count starts at 1 to skip the file's first ':'.
            while (looper && count < size2)
            {
                //first to get the record length. one hex is 8 bit, one bin is 8 bit,too
                tempData[0] = ':';
                i = 1;
                subString = "";
                // Copies one record, including any line-end characters, up to the next ':' into
                // tempData from index 1. This fixes the field positions: 1-2 byte count, 3-6
                // address, 7-8 record type, data from 9. Only the type's second digit, at index 8,
                // is tested.
                while (SourceBuffer[count] != ':' && count < size2)
                {
                    tempData[i] = SourceBuffer[count];
                    i++;
                    count++;
                }
                // Steps past the ':' that stopped the scan, so the next pass starts at the next
                // record's digits.
                count++;

                // sample data : ":020000021000EC"
                // 			                      |    |
                // 			                      size offsetLB//offset can be HB and LB

                // size is record bytes                 
                //  every :02xxxxyy....  after 00, two bytes are for size.
                //  every :04xxxxyy....,04 means it is for Extended Linear Address Record
                //  every :02xxxxyy....,02 means it is for Extended Segment Address Record

                //record types 00, 04, 02 and 01 are processed, all others are skipped
                if (tempData[8] == '0')
                {
                    subString = subString + tempData[3];
                    subString = subString + tempData[4];
                    subString = subString + tempData[5];
                    subString = subString + tempData[6];
                    offset = Convert.ToInt32(subString, 16);//offset string 4 bytes
                    subString = "";
                    // Once a nonzero base is set, data records at offset 0xf000 or above are
                    // dropped.
                    if ((offset < 0xf000) || (baseAddress == 0))
                    {
                        // sample data : ":020000021000EC"
                        // 		1dummy |2size |offsetLB |3record|4checksum
                        tempData[i - 4] = (char)0; //filtre the checksum "EC"
                        subString = "";
                        subString = subString + tempData[1];
                        subString = subString + tempData[2];
                        // size is the number of data bytes, each two hex digits read from index 9.
                        // E.g. a record with count 0x10 at address 0x0100 and base 0 fills bytes
                        // 0x100..0x10F.
                        size = Convert.ToInt32(subString, 16);//size 1 byte
                        temp = 0;
                        // change data from 02xxxxyykkllmm to yykkllmm 
                        for (index = 0; index < size; index++)
                        {
                            subString = "";
                            subString = subString + tempData[9 + temp++];
                            subString = subString + tempData[9 + temp++];
                            p.m_pBuf[offset + baseAddress + index] = (byte)Convert.ToInt32(subString, 16);//value 8bit
                        }
                        // Keeps the highest end seen, so records in any address order still give
                        // the right length.
                        if (offset + baseAddress + index > p.m_Len)
                        {
                            p.m_Len = offset + baseAddress + index;
                        }
                    }
                }
                else if (tempData[8] == '4')//Extended Linear Address Record
                {
                    subString = subString + tempData[9];
                    subString = subString + tempData[10];
                    subString = subString + tempData[11];
                    subString = subString + tempData[12];
                    // The 16-bit value becomes the upper half of the address; e.g. 0x0800 gives a
                    // base of 0x08000000.
                    baseAddress = Convert.ToInt32(subString, 16) << 16;//baseAddress 4bit   hex eg,16000000
                }
                else if (tempData[8] == '2')//Extended Segment Address Record
                {
                    subString = subString + tempData[9];
                    subString = subString + tempData[10];
                    subString = subString + tempData[11];
                    subString = subString + tempData[12];
                    // The segment value is multiplied by 16; e.g. 0x1000 gives a base of 0x10000.
                    baseAddress = Convert.ToInt32(subString, 16) << 4;//baseAddress 4bit
                }
                else if (tempData[8] == '1')//file end
                {
                    // Any text after the end-of-file record is not parsed.
                    return true;
                }
            }
            return false;

        }
        /// <summary>
        /// Table-driven and starting from 0. For each byte, bits 8-15 of the running value are
        /// XORed with the byte to pick a table entry. That entry is XORed with the value shifted
        /// left by 8. From 0, the first byte b selects table[b]. The result is not masked to 16
        /// bits.
        /// </summary>
        public ulong GetCRC(byte[] Byte, ulong len)
        {
            uint i = 0;
            ulong CRC = 0;

            CRC = 0;
            for (i = 0; i < len; i++)
            {
                CRC = (table[((CRC >> 8) ^ Byte[i]) & 0xff] ^ (CRC << 8));
            }
            return CRC;
        }
        /// <summary>
        /// Puts 0x05 before every 0x0F, 0x04 or 0x05 byte and ends the output with 0x04. The result
        /// is written back over In from index 0, and its length is returned. E.g. {0x01, 0x04}
        /// becomes {0x01, 0x05, 0x04, 0x04}, returning 4.
        /// </summary>
        public int appendEscaped(byte[] In, uint len)
        {
            int i = 0,j=0;
            byte[] newArray =new byte[len*2];
            for (i = 0; i < len; i++)
            {
                if ((In[i] == 0x0F) || (In[i] == 0x04) || (In[i] == 0x05))
                {
                    newArray[j++] = 0x05;
                }
                newArray[j++] = In[i];
            }
            newArray[j++] = 0x04;
            // In must have room for j bytes, which is len + 1 plus one per escaped byte.
            Array.Copy(newArray, In, j);
            return j;
        }


        /// <summary>
        /// Reads exactly 128 bytes of In in pairs and writes three bytes to Out, so In needs at
        /// least 128 entries and Out at least 3.
        /// </summary>
        public void checksum(byte[] In, byte[] Out)
        {
            long x1 = 0, x2 = 0, x3 = 0, t;
            int i = 0;
            for (i = 0; i < 128; i += 2)
            {
                // For the even byte, the low nibble goes to x1 and the high nibble to x2. For the
                // odd byte the nibbles swap roles.
                t = (In[i]) >> 4;
                //Even Checksum
                x1 += (In[i] & 0x0F);
                //Odd Checksum           
                x2 += t;
                //Sum2
                x3 += ((In[i] & 0x0F)) * 4 % 256;
                //Sum3
                t = t * 64;
                // Adds the low and high bytes of nibble × 64. E.g. In[0] = 0x12 and In[1] = 0x34
                // give x1 = 5, x2 = 5, x3 = 8 + 64 + 12 + 1 = 85.
                x3 += (((t & 0xFF)) + ((t >> 8)));
                t = (In[i + 1] & 0x0F);
                //Even Checksum
                x1 += (In[i + 1] >> 4);
                //Odd Checksum          
                x2 += t;
                //Sum2
                x3 += (((In[i + 1] >> 4)) * 4 % 256);
                //Sum3
                t = t * 64;
                x3 += ((t & 0xFF) + (t >> 8));
            }
            // Each total is cut to its low 8 bits when stored.
            Out[0] = (byte)x1;
            Out[1] = (byte)x2;
            Out[2] = (byte)x3;

        }
    }
}
