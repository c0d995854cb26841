/*
 * Tests ProfileDevice's synchronous Write, the Progress events of WriteAsync, and the SetFeature
 * and GetFeature calls, using three packets that clear the profile, set its name and unlock it. A
 * link name of "hid0" is accepted and an empty one is not, so the same packets cover both the
 * success and the failure paths.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;
using Zalvazo.Devices;
using Zalvazo.ProfileControl.StoredProfiles;

namespace Zalvazo.StoredProfilesv2.Tests
{
    /// <summary>
    /// Sending packets to the device.
    /// </summary>
    public class ProfileDeviceTests
    {
        private static readonly byte[][] Packets =
        {
            ProfileDevice.PacketClearProfile(),
            ProfileDevice.PacketSetProfileName("Game"),
            ProfileDevice.PacketUnlockProfile(),
        };

        /// <summary>
        /// Writes the packets in the background and returns the Progress events, up to the last one.
        /// </summary>
        private static List<ProfileTransferEventArgs> WriteAsync(ProfileDevice device, byte[][] packets)
        {
            // The handler ends the wait on an error or on the final operation; the ten-second
            // limit makes a missing final event fail the test instead of hanging it.
            List<ProfileTransferEventArgs> events = new List<ProfileTransferEventArgs>();
            ManualResetEvent done = new ManualResetEvent(false);
            device.Progress += (sender, e) =>
            {
                events.Add(e);
                if (e.IsErrorNotification || e.CurrentOperation == e.OperationCount)
                    done.Set();
            };
            device.WriteAsync(packets);
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(10)));
            return events;
        }

        [Fact]
        public void WriteSendsEveryPacketAndStopsAtTheFirstNotTaken()
        {
            ProfileDevice device = new ProfileDevice("hid0");
            Assert.True(device.Write(Packets));
            // Reports holds every packet taken, in send order.
            Assert.Equal(Packets, device.Reports);

            ProfileDevice stopping = new ProfileDevice("hid0");
            // The empty second packet is not taken, so Write returns false and never sends the
            // third: only the first packet is in Reports.
            Assert.False(stopping.Write(new byte[][] { Packets[0], new byte[0], Packets[2] }));
            Assert.Single(stopping.Reports);

            // An empty link name fails at the first packet.
            Assert.False(new ProfileDevice("").Write(Packets));
        }

        [Fact]
        public void WriteAsyncReportsEachPacketTaken()
        {
            ProfileDevice device = new ProfileDevice("hid0");
            List<ProfileTransferEventArgs> events = WriteAsync(device, Packets);

            // There is one event per packet, numbered 1 to 3 out of 3, and the last one is at 100
            // percent (1f).
            Assert.Equal(3, events.Count);
            for (int i = 0; i < events.Count; ++i)
            {
                Assert.False(events[i].IsErrorNotification);
                Assert.Equal(3, events[i].OperationCount);
                Assert.Equal(i + 1, events[i].CurrentOperation);
            }
            Assert.Equal(1f, events[2].PercentageComplete);
            Assert.Equal(Packets, device.Reports);
        }

        [Fact]
        public void WriteAsyncReportsErrors()
        {
            // An empty link gives a single FailedToSend event whose message holds the last error
            // code in lower-case hex.
            ProfileTransferEventArgs failed = Assert.Single(WriteAsync(new ProfileDevice(""), Packets));
            Assert.Equal(ProfileTransferEventArgs.ErrorCodes.FailedToSend, failed.Error);
            Assert.Equal("Last error: 0x48f", failed.ErrorMessage);

            // A null packet array is reported as DataToSendIsNull instead of being thrown.
            ProfileTransferEventArgs nothing = Assert.Single(WriteAsync(new ProfileDevice("hid0"), null));
            Assert.Equal(ProfileTransferEventArgs.ErrorCodes.DataToSendIsNull, nothing.Error);
        }

        [Fact]
        public void SetFeatureAndGetFeatureGoThroughTheLink()
        {
            ProfileDevice device = new ProfileDevice("hid0");
            byte[] name = ProfileDevice.PacketSetProfileName("Game");
            Assert.Equal(0, device.SetFeature(name));
            // GetFeature(0x01) returns the name packet because the packet's first byte, 0x01, is
            // the id the lookup matches.
            Assert.Equal(name, device.GetFeature(0x01));
        }
    }
}
