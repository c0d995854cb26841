/*
 * Builds a two-button profile document in memory, converts it into a stored profile, turns that
 * into device programming packets, prints each packet in hex, then writes the packets to the
 * device at the given link and waits until the write ends. The same controllerGuid must reach both
 * BuildDocument and ConvertProfile, because conversion finds the controller by it. The exit code
 * is 2 for a wrong argument count, 1 when the device reports an error, and 0 once the final
 * operation is reported.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zalvazo.Devices;
using Zalvazo.ProfileControl.StoredProfiles;
using SD = SaiNode.Schema.SD;

namespace WriteProfile
{
    /// <summary>
    /// Converts a small profile document into a stored profile and writes it to the device.
    /// Usage: WriteProfile &lt;device link&gt; &lt;profile name&gt;
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: WriteProfile <device link> <profile name>");
                return 2;
            }

            // A fresh Guid for each run; it names the document's controller and is the key that
            // ConvertProfile uses to find that controller.
            Guid controllerGuid = Guid.NewGuid();
            SD.Profile document = BuildDocument(controllerGuid, args[1]);

            // The argument sets the section count; two covers the section ids 0 and 1 that
            // BuildDocument gives its controls.
            Profile storedProfile = new Profile(2);
            // The first callback gets each programmable assignment and maps its section to the
            // command Guid; the second gets each button control. For this document, section 0 maps
            // to "Key a" and section 1 to "Key b".
            ProfileConverter.ConvertProfile(document, controllerGuid,
                (control, profile) => profile.InsertProgrammingAssignment(control.SectionId, control.CommandGuid),
                (control, profile) =>
                {
                    // Only latched buttons get a flag here; the flags of unlatched sections are
                    // left as the new profile has them.
                    if (control.IsLatched)
                        profile.SetProgrammableSectionFlag(control.SectionId, ProgrammableSection.Flags.Latched);
                },
                ref storedProfile);

            foreach (Command command in storedProfile.Commands)
            {
                command.CompleteCommand();
            }

            // BitConverter.ToString prints each packet as dash-separated hex bytes, so the exact
            // payload can be seen before the write.
            List<byte[]> packets = new ProfileDeviceInterface().BuildProfileProgramming(storedProfile);
            foreach (byte[] packet in packets)
            {
                Console.WriteLine(BitConverter.ToString(packet));
            }

            ProfileDevice device = new ProfileDevice(args[0]);
            // Progress events come from the background write, so Main blocks on this event until
            // the handler sees an error or the final operation.
            ManualResetEvent done = new ManualResetEvent(false);
            // The handler sets failed before done.Set, so Main reads it only after WaitOne
            // returns.
            bool failed = false;
            device.Progress += (sender, e) =>
            {
                if (e.IsErrorNotification)
                {
                    Console.WriteLine("{0}: {1}", e.Error, e.ErrorMessage);
                    failed = true;
                    done.Set();
                    return;
                }
                // P0 formats PercentageComplete as a whole percentage, so a value of 1 prints as
                // 100 percent.
                Console.WriteLine("{0}/{1} {2:P0}", e.CurrentOperation, e.OperationCount, e.PercentageComplete);
                // The write is over when the current operation number reaches the count, for
                // example 3 of 3.
                if (e.CurrentOperation == e.OperationCount)
                    done.Set();
            };
            device.WriteAsync(packets.ToArray());
            // WaitOne has no timeout, so Main returns only after the handler sets done.
            done.WaitOne();
            return failed ? 1 : 0;
        }

        /// <summary>
        /// One controller with a shift of two programmable controls, two buttons (one latched) and two commands.
        /// </summary>
        private static SD.Profile BuildDocument(Guid controllerGuid, string name)
        {
            SD.Profile profile = new SD.Profile { Name = name };
            SD.Controller controller = new SD.Controller { Guid = controllerGuid };
            SD.ShiftList shiftList = new SD.ShiftList();
            // The shift's Guid becomes the stored profile's Id after conversion.
            SD.Shift shift = new SD.Shift { Guid = Guid.NewGuid() };
            SD.AssignmentList assignments = new SD.AssignmentList();
            SD.ControlList controls = new SD.ControlList();
            SD.CommandList commands = new SD.CommandList();

            ushort[] keys = { 0x04, 0x05 }; // keyboard usages of 'a' and 'b'
            // For i = 0 and 1, this makes command "Key a" or "Key b", assigns it to section i and
            // adds button i, with only button 1 latched.
            for (byte i = 0; i < keys.Length; ++i)
            {
                SD.Command command = new SD.Command { Guid = Guid.NewGuid(), Name = "Key " + (char)('a' + i) };
                // The Down block presses the key with value 1 and the Up block releases it with
                // value 0.
                command.Add(BuildBlock(SD.ActionBlock.EnumBlockType.Down, keys[i], 1));
                command.Add(BuildBlock(SD.ActionBlock.EnumBlockType.Up, keys[i], 0));
                commands.Add(command);
                assignments.Add(new SD.ControlProgrammable { SectionId = i, CommandGuid = command.Guid });
                controls.Add(new SD.ControlButton { SectionId = i, IsLatched = i == 1 });
            }

            // The tree is built bottom up: assignments into the shift, the shift into the shift
            // list, the shift list and controls into the controller, then the controller and the
            // commands into the profile.
            shift.Add(assignments);
            shiftList.Add(shift);
            controller.Add(shiftList);
            controller.Add(controls);
            profile.Add(controller);
            profile.Add(commands);
            return profile;
        }

        private static SD.ActionBlock BuildBlock(SD.ActionBlock.EnumBlockType type, ushort usage, int value)
        {
            SD.ActionBlock block = new SD.ActionBlock { BlockType = type };
            // Each block holds exactly one keyboard action on page 0x07; the ushort usage is
            // stored as an int.
            block.Add(new SD.Action { DeviceType = SD.Event.EnumDeviceType.Keyboard, Page = 0x07, Usage = usage, Value = value });
            return block;
        }
    }
}
