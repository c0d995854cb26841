/*
 * Turns a stored Profile into the ordered list of packets that program it onto a device, built
 * with the ProfileDevice packet builders. It stamps the profile with the current time, then emits
 * the profile-wide packets, then the packets of each command that some section points at, and last
 * a mapping packet and a flag packet for every section. The caller is expected to send the list in
 * order.
 */
using System;
using System.Collections.Generic;

namespace Zalvazo.ProfileControl.StoredProfiles
{
    public class ProfileDeviceInterface
    {        
        /// <summary>
        /// Builds all the packets needed to program a profile
        /// </summary>
        public List<byte[]> BuildProfileProgramming(Profile profile)
        {
            if (profile == null)
                throw new System.NullReferenceException("Cannot write a null profile.");

            List<byte[]> packets = new List<byte[]>();

            // The time is stored on the profile before its packet is built, so the profile and the
            // packet carry the same value.
            profile.ModifiedTime = System.DateTime.Now;

            packets.Add(Zalvazo.Devices.ProfileDevice.PacketClearProfile());
            packets.Add(Zalvazo.Devices.ProfileDevice.PacketSetProfileName(profile.Name));
            packets.Add(Zalvazo.Devices.ProfileDevice.PacketSetProfileModifiedTime(profile.ModifiedTime));
            packets.Add(Zalvazo.Devices.ProfileDevice.PacketSetProfileGuid(profile.Id));

            Dictionary<Guid, byte> commandId = new Dictionary<Guid, byte>();
            // Slots count only assigned commands. Example: commands A, B, C with sections pointing
            // at C and A give A slot 0 and C slot 1, and B sends no packets.
            byte slot = 0;
            foreach (Command command in profile.Commands)
            {
                // only attempt to program a command if we are assigned to it.
                if (IsCommandAssigned(command.Id, profile.ProgrammableSections))
                {
                    AddCommandPackets(command, slot, packets);
                    // duplicate commands
                    if (!commandId.ContainsKey(command.Id))
                        commandId.Add(command.Id, slot);
                    ++slot;
                }
            }

            for (byte i = 0; i < profile.ProgrammableSections.Count; ++i)
            {
                ProgrammableSection section = profile.ProgrammableSections[i];
                // A section that is unassigned, or whose Guid names no programmed command, is
                // mapped to UNASSIGNED (0xFF); the flag packet is sent for every section either
                // way.
                if (section.IsAssigned && commandId.ContainsKey(section.Assignment))
                {
                    packets.Add(Zalvazo.Devices.ProfileDevice.PacketSetCommandMapping(i, commandId[section.Assignment]));
                } else
                {
                    packets.Add(Zalvazo.Devices.ProfileDevice.PacketSetCommandMapping(i, ProgrammableSection.UNASSIGNED));
                }
                packets.Add(Zalvazo.Devices.ProfileDevice.PacketSetProgrammableSectionFlags(i, section.SectionFlags));
            }

            return packets;
        }

        /// <summary>
        /// Is the command assigned to one of the sections
        /// </summary>
        private static bool IsCommandAssigned(Guid id, IEnumerable<ProgrammableSection> sections)
        {
            bool found = false;

            // Guid.Empty marks an unassigned section, so it never counts as assigned even if a
            // command carries it.
            if (id == Guid.Empty)
                return found;

            foreach (ProgrammableSection i in sections)
            {
                if (i.Assignment == id)
                {
                    found = true;
                    break;
                }
            }

            return found;
        }


        private void AddCommandPackets(Command command, byte commandSlot, List<byte[]> packets)
        {
            packets.Add(Zalvazo.Devices.ProfileDevice.PacketSetCommandName(commandSlot, command.Name));
            packets.Add(Zalvazo.Devices.ProfileDevice.PacketSetCommandId(commandSlot, command.Id));
            // Blocks go out in enum order Enter, Hold, Exit; Command builds all three in its
            // constructor and SetActionBlock only replaces them, so GetActionBlock finds each.
            // Each block sends its flags packet, then one packet per action with its position j.
            foreach (ActionBlock.Type key in System.Enum.GetValues(typeof(ActionBlock.Type)))
            {
                ActionBlock actionBlock = command.GetActionBlock(key);
                packets.Add(Zalvazo.Devices.ProfileDevice.PacketSetActionBlockFlags(commandSlot, key, actionBlock.Attributes));
                for (byte j = 0; j < actionBlock.Count; ++j)
                {
                    Action action = actionBlock[j];
                    packets.Add(Zalvazo.Devices.ProfileDevice.PacketSetAction(commandSlot, key, j, action));
                }
            }
        }
    }
}
