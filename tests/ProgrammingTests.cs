/*
 * Checks the byte layout of the packets that program a stored profile onto the device. Packet
 * builds the expected bytes: two fixed header bytes, the operation code, then the payload. The
 * tests cover the packet order for a whole profile, the low-byte-first fields of an action, the
 * packet factories of ProfileDevice, and how names are stored and cut to length.
 */
using System;
using System.Collections.Generic;
using Xunit;
using Zalvazo.Devices;
using Zalvazo.ProfileControl.StoredProfiles;
using Action = Zalvazo.ProfileControl.StoredProfiles.Action;
using Op = Zalvazo.Devices.ProfileDevice.Operations;

namespace Zalvazo.StoredProfilesv2.Tests
{
    /// <summary>
    /// The packets that program a stored profile.
    /// </summary>
    public class ProgrammingTests
    {
        /// <summary>
        /// The header bytes come first, the operation code goes at index 2, and the payload starts
        /// at index 3.
        /// </summary>
        private static byte[] Packet(Op operation, params byte[] payload)
        {
            byte[] packet = new byte[3 + payload.Length];
            packet[0] = 0x01;
            packet[1] = 0x03;
            packet[2] = (byte)operation;
            payload.CopyTo(packet, 3);
            return packet;
        }

        [Fact]
        public void BuildProfileProgrammingProgramsAssignedCommands()
        {
            // Three sections; only section 1 is assigned, so sections 0 and 2 show up as
            // unassigned.
            Profile profile = new Profile(3) { Name = "Game", Id = Guid.NewGuid() };
            Command unused = new Command(Guid.NewGuid(), "Unused");
            Command fire = new Command(Guid.NewGuid(), "Fire");
            fire.GetActionBlock(ActionBlock.Type.Enter).Add(new Action(Action.EndPointType.Keyboard, 0x07, 0x04, 1, 0));
            fire.GetActionBlock(ActionBlock.Type.Hold).Attributes = ActionBlock.Flags.IsOpen;
            // unused is never assigned to a section and gets no packets; fire becomes command slot
            // 0.
            profile.AddCommand(unused);
            profile.AddCommand(fire);
            profile.InsertProgrammingAssignment(1, fire.Id);
            profile.SetProgrammableSectionFlag(1, ProgrammableSection.Flags.Latched);

            List<byte[]> packets = new ProfileDeviceInterface().BuildProfileProgramming(profile);

            // The 16 packets are: four for the profile, two for the command's name and Guid, three
            // block-flag packets and one action, a mapping for each of the three sections, flags
            // for sections 0 and 1, and a last packet not checked here.
            Assert.Equal(16, packets.Count);
            Assert.Equal(Packet(Op.ClearProfile), packets[0]);
            Assert.Equal("Game", ProfileStrings.GetString(packets[1], 3));
            // The modified time is sent as the 8 bytes of its ticks, starting at index 3.
            Assert.Equal(profile.ModifiedTime.Ticks, BitConverter.ToInt64(packets[2], 3));
            Assert.Equal(Packet(Op.SetProfileGuid, profile.Id.ToByteArray()), packets[3]);
            Assert.Equal((byte)Op.SetCommandName, packets[4][2]);
            Assert.Equal("Fire", ProfileStrings.GetString(packets[4], 4));
            // The payload is slot 0 followed by the 16 bytes of the Guid.
            byte[] slotAndId = new byte[17];
            fire.Id.ToByteArray().CopyTo(slotAndId, 1);
            Assert.Equal(Packet(Op.SetCommandGuid, slotAndId), packets[5]);
            // The block-flags payload is command slot, block index and a flags byte; block 0 is
            // Enter and is followed by its action.
            Assert.Equal(Packet(Op.SetActionBlockFlags, 0, 0, 1), packets[6]);
            // SetAction payload: slot 0, block 0, action 0, end point 1, page 07 00, usage 04 00,
            // value 1, time 00 00.
            Assert.Equal(Packet(Op.SetAction, 0, 0, 0, 1, 0x07, 0, 0x04, 0, 1, 0, 0), packets[7]);
            Assert.Equal(Packet(Op.SetActionBlockFlags, 0, 1, 0), packets[8]);
            Assert.Equal(Packet(Op.SetActionBlockFlags, 0, 2, 1), packets[9]);
            // Each section gets a mapping to a command slot, or UNASSIGNED when it has none.
            Assert.Equal(Packet(Op.SetCommandMapping, 0, ProgrammableSection.UNASSIGNED), packets[10]);
            // The section flags byte is 1 for Latched and 0 for none.
            Assert.Equal(Packet(Op.SetProgrammableSectionFlags, 0, 0), packets[11]);
            Assert.Equal(Packet(Op.SetCommandMapping, 1, 0), packets[12]);
            Assert.Equal(Packet(Op.SetProgrammableSectionFlags, 1, 1), packets[13]);
            Assert.Equal(Packet(Op.SetCommandMapping, 2, ProgrammableSection.UNASSIGNED), packets[14]);

            // With fire removed, no command is assigned and no command packets are built, so the
            // mapping for section 1 moves up to index 6 and reads UNASSIGNED.
            profile.RemoveCommand(fire.Id);
            packets = new ProfileDeviceInterface().BuildProfileProgramming(profile);
            Assert.Equal(Packet(Op.SetCommandMapping, 1, ProgrammableSection.UNASSIGNED), packets[6]);

            // A null profile throws NullReferenceException.
            Assert.Throws<NullReferenceException>(() => new ProfileDeviceInterface().BuildProfileProgramming(null));
        }

        [Fact]
        public void SetActionPutsPageUsageAndTimeoutLowByteFirst()
        {
            Profile profile = new Profile(1);
            Command volume = new Command(Guid.NewGuid(), "Volume");
            volume.GetActionBlock(ActionBlock.Type.Exit).Add(new Action(Action.EndPointType.Consumer, 0x010C, 0x02E9, 1, 0x0304));
            profile.AddCommand(volume);
            profile.InsertProgrammingAssignment(0, volume.Id);

            List<byte[]> packets = new ProfileDeviceInterface().BuildProfileProgramming(profile);

            // Worked example: page 0x010C goes out as 0C 01, usage 0x02E9 as E9 02 and time 0x0304
            // as 04 03, after slot 0, block index 2 for Exit, action 0 and end point 3 for
            // Consumer. It is packet 9 because the Exit flags (packet 8) come before its action.
            Assert.Equal(Packet(Op.SetAction, 0, 2, 0, 3, 0x0C, 0x01, 0xE9, 0x02, 1, 0x04, 0x03), packets[9]);
        }

        [Fact]
        public void ProfilePacketsCarryHeaderAndOperation()
        {
            Guid id = Guid.NewGuid();
            Assert.Equal(Packet(Op.LockProfile, 2, 1), ProfileDevice.PacketLockProfile(2, false));
            Assert.Equal(Packet(Op.UnlockProfile), ProfileDevice.PacketUnlockProfile());
            Assert.Equal(Packet(Op.ClearProfile), ProfileDevice.PacketClearProfile());
            Assert.Equal(Packet(Op.GetProfileModifiedDateTime), ProfileDevice.PacketGetProfileModifiedTime());
            Assert.Equal(Packet(Op.GetProfileGuid), ProfileDevice.PacketGetProfileId());
            Assert.Equal(Packet(Op.GetProfileName), ProfileDevice.PacketGetProfileName());
            Assert.Equal(Packet(Op.SetProfileGuid, id.ToByteArray()), ProfileDevice.PacketSetProfileGuid(id));
            byte[] name = ProfileDevice.PacketSetProfileName("Game");
            // The name packet is 61 bytes long even for a four-letter name.
            Assert.Equal(61, name.Length);
            Assert.Equal((byte)Op.SetProfileName, name[2]);
            Assert.Equal(new Guid("6B4D2F92-6A9F-462e-A0E8-6E434EB18732"), ProfileDevice.InterfaceGuid);
        }

        [Fact]
        public void ProfileStringsCutNamesAtMaxNameLength()
        {
            // The buffer holds the three header bytes and the largest string field.
            byte[] buffer = new byte[3 + ProfileStrings.MaxLengthInBytes];
            ProfileStrings.SetString(buffer, 3, "Zalvazo");
            Assert.Equal("Zalvazo", ProfileStrings.GetString(buffer, 3));
            // Each character takes two bytes, low byte first, so 'Z' is followed by 0.
            Assert.Equal((byte)'Z', buffer[3]);
            Assert.Equal(0, buffer[4]);

            string longName = new string('x', ProfileStrings.MaxNameLength) + "tail";
            // A name longer than MaxNameLength is cut to its first MaxNameLength characters.
            ProfileStrings.SetString(buffer, 3, longName);
            Assert.Equal(longName.Substring(0, ProfileStrings.MaxNameLength), ProfileStrings.GetString(buffer, 3));
            // A shorter name written over a longer one reads back alone, so GetString stops at the
            // end of the last name written.
            ProfileStrings.SetString(buffer, 3, "Game");
            Assert.Equal("Game", ProfileStrings.GetString(buffer, 3));
            ProfileStrings.SetString(buffer, 3, string.Empty);
            Assert.Equal(string.Empty, ProfileStrings.GetString(buffer, 3));
        }
    }
}
