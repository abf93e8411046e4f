/*
 * BeagleBone update window without a firmware row, so Start needs only a chosen port.
 */
using System.Threading;

namespace FirmwareUpdateLib
{
    public class BeagleBone : DeviceForm
    {
        public int DeviceBuadrate = 115200;
        public byte[] SwitchCmd = new byte[] { 0x06, (byte)'S', (byte)'W', 0x1F, (byte)'F', (byte)'U' };
        public int SwitchCmdLength = 6;

        public BeagleBone() : base("BeagleBone firmware update", null, 110)
        {
        }

        /// <summary>
        /// Builds a fresh update object on each Start and hands back its Excute method as the
        /// thread body.
        /// </summary>
        protected override ThreadStart CreateUpdate()
        {
            FirmwareFunction_Beaglebone update = new FirmwareFunction_Beaglebone();
            update.p = this;
            return update.Excute;
        }
    }
}
