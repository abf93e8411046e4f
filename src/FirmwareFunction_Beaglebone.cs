/*
 * Runs a firmware update over a serial port through the BeagleBone object p. It opens the port,
 * sends the switch command and polls for a single 0xaa acknowledgement byte, then polls again for
 * a second 0xaa that marks the end of flashing. That second wait can be ended early by p.m_bStop.
 * Every exit clears p.m_bTheadIsOn and reports status text.
 */
using System.Threading;
using System.IO.Ports;
using System.Windows.Forms;

namespace FirmwareUpdateLib
{
    class FirmwareFunction_Beaglebone
    {
        public BeagleBone p;
        public void Excute() 
        {

            int status = 0;	
            // Limits the acknowledgement poll to 10 reads with 5 ms sleeps between them.
            int n = 10;										// Activation Wait
            byte[] arry = new byte[5];
	// Open the Port
            if (p.m_Port.OpenPort(p.DeviceBuadrate) == false)
                {
			        p.SetStatusInfo("Com port occupied");
                    p.m_bTheadIsOn = false;
                    return; 
                }													
	// Reset the read buffer
	        p.m_Port.ClearReadBuf();
														
	// Send the switch command to enter the flash mode					
	        p.m_Port.SendData(p.SwitchCmd, 0, p.SwitchCmdLength);
	// Check that the flash mode can be entered
	        Thread.Sleep(10);
			// only can read ack;
            while (status != 1 && n > 0)
               {
                // The loop ends once ReadData returns 1, which this code treats as one byte
                // received.
                status = p.m_Port.ReadData(arry, 0, 1);
                Thread.Sleep(5);
                n--;
               }                       			
            // If no byte arrived, arry[0] keeps its initial 0, so this check also fails.
            if(arry[0] != 0xaa) 
			{    
                p.m_Port.ClosePort();
                p.SetStatusInfo("Fail to connect the device!");
				p.m_bTheadIsOn = false;
				return;
			}
	        p.ShowLoading(true);
			p.SetStatusInfo("Wait for update processing...");
	// Wait for the end of flash process
	        status = 0;
	        // There is no retry limit here, so only a returned 1 or a stop request ends this wait.
	        while(status != 1)
            {
                status = p.m_Port.ReadData(arry, 0, 1);
                Thread.Sleep(50);
                if (p.m_bStop)
                {
                    break;
                }
            }
			
			// A stop request counts as a failure even when a byte was read.
			if( (p.m_bStop)||(arry[0] != 0xaa)    )
			{                              
				p.m_Port.ClosePort();
				p.SetStatusInfo("Update failed!");
				p.m_bTheadIsOn = false;	
                p.ShowLoading(false);
            }
			else
			{
                p.m_Port.ClosePort();
				p.SetStatusInfo("Update finish!");
				p.m_bTheadIsOn = false;
                p.ShowLoading(false);
            }
            
			
	}
	}
}
