/*
 * Runs the BeagleBone window against the device stub in beaglebone mode. One test checks a
 * successful run against its timing and its exact status sequence. The other checks the failure
 * result.
 */
using System.Collections.Generic;
using System.Diagnostics;
using FirmwareUpdateLib;
using Xunit;

namespace FirmwareUpdate.Tests
{
    public class BeagleBoneTests
    {
        [Fact]
        public void UpdateFinishesOnlyAfterTheBoardsSecondAck()
        {
            using (DeviceStandIn device = new DeviceStandIn("beaglebone", "--seconds 2"))
            using (BeagleBone window = new BeagleBone())
            {
                List<string> statuses = new List<string>();
                // Records every status change, so the sequence assertion also proves no other
                // status was shown in between.
                window.m_StatusLabel.TextChanged += delegate { statuses.Add(window.m_StatusLabel.Text); };
                Stopwatch watch = Stopwatch.StartNew();

                Assert.Equal("Update finish!", device.Run(window));
                // With the stub started with --seconds 2, finishing in under 2000 ms would mean
                // the window stopped waiting too early.
                Assert.True(watch.ElapsedMilliseconds >= 2000);
                Assert.Equal(new[] { "Wait for update processing...", "Update finish!" }, statuses);
            }
        }

        [Fact]
        public void FailureByteEndsInUpdateFailed()
        {
            using (DeviceStandIn device = new DeviceStandIn("beaglebone", "--seconds 1 --fail"))
            using (BeagleBone window = new BeagleBone())
            {
                Assert.Equal("Update failed!", device.Run(window));
            }
        }
    }
}
