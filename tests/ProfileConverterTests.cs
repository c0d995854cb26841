/*
 * Tests ProfileConverter against a document built in memory: one controller with one shift,
 * section 1 assigned to a command, two buttons with section 0 latched, and a command with Down,
 * Repeat and Up blocks. Convert wires the two callbacks as the WriteProfile program does, except
 * that unlatched sections get Flags.None set outright. The tests check the mapped profile, the
 * exception thrown for each missing part of the document, and how GetProfileId finds the first
 * shift's Guid.
 */
using System;
using Xunit;
using Zalvazo.ProfileControl.StoredProfiles;
using Action = Zalvazo.ProfileControl.StoredProfiles.Action;
using SD = SaiNode.Schema.SD;

namespace Zalvazo.StoredProfilesv2.Tests
{
    /// <summary>
    /// Converting a profile document and reading its id.
    /// </summary>
    public class ProfileConverterTests
    {
        /// <summary>
        /// These Guids are made once per run and shared by every test in the class; tests compare
        /// against them, so no fixed values are needed.
        /// </summary>
        private static readonly Guid ControllerGuid = Guid.NewGuid();
        private static readonly Guid ShiftId = Guid.NewGuid();
        private static readonly Guid CommandId = Guid.NewGuid();

        /// <summary>
        /// Adds the children in order and returns the node itself, so a whole tree can be written
        /// as one nested expression.
        /// </summary>
        private static T Node<T>(T node, params SaiNode.Base[] children) where T : SaiNode.Base
        {
            foreach (SaiNode.Base child in children)
            {
                node.Add(child);
            }
            return node;
        }

        /// <summary>
        /// Every block gets the same action (page 0x07, usage 0x04, value 1, time 5) except for its
        /// device type, so the tests can tell blocks apart by end point.
        /// </summary>
        private static SD.ActionBlock Block(SD.ActionBlock.EnumBlockType type, SD.ActionBlock.EnumPlaybackType playback, SD.Event.EnumDeviceType device)
        {
            return Node(new SD.ActionBlock { BlockType = type, PlaybackType = playback },
                new SD.Action { DeviceType = device, Page = 0x07, Usage = 0x04, Value = 1, Time = 5 });
        }

        /// <summary>
        /// upDevice sets only the Up block's device, so a test can put an unmappable device there
        /// while the rest of the document stays valid.
        /// </summary>
        private static SD.Profile Document(SD.Event.EnumDeviceType upDevice)
        {
            return Node(new SD.Profile { Name = "Game" },
                Node(new SD.Controller { Guid = ControllerGuid },
                    Node(new SD.ShiftList(), Node(new SD.Shift { Guid = ShiftId },
                        Node(new SD.AssignmentList(), new SD.ControlProgrammable { SectionId = 1, CommandGuid = CommandId }))),
                    Node(new SD.ControlList(), new SD.ControlButton { SectionId = 0, IsLatched = true }, new SD.ControlButton { SectionId = 1 })),
                Node(new SD.CommandList(),
                    Node(new SD.Command { Guid = CommandId, Name = "Fire" },
                        Block(SD.ActionBlock.EnumBlockType.Down, SD.ActionBlock.EnumPlaybackType.Toggle, SD.Event.EnumDeviceType.Keyboard),
                        Block(SD.ActionBlock.EnumBlockType.Repeat, SD.ActionBlock.EnumPlaybackType.Once, SD.Event.EnumDeviceType.Mouse),
                        Block(SD.ActionBlock.EnumBlockType.Up, SD.ActionBlock.EnumPlaybackType.Once, upDevice))));
        }

        /// <summary>
        /// Profile(2) gives sections 0 and 1, one for each button of the document.
        /// </summary>
        private static Profile Convert(SD.Profile document, Guid controllerGuid)
        {
            Profile storedProfile = new Profile(2);
            ProfileConverter.ConvertProfile(document, controllerGuid,
                (control, profile) => profile.InsertProgrammingAssignment(control.SectionId, control.CommandGuid),
                (control, profile) => profile.SetProgrammableSectionFlag(control.SectionId, control.IsLatched ? ProgrammableSection.Flags.Latched : ProgrammableSection.Flags.None),
                ref storedProfile);
            return storedProfile;
        }

        [Fact]
        public void ConvertProfileBuildsTheStoredProfile()
        {
            Profile profile = Convert(Document(SD.Event.EnumDeviceType.Consumer), ControllerGuid);

            Assert.Equal("Game", profile.Name);
            // The stored profile's Id comes from the shift's Guid, not from the controller's.
            Assert.Equal(ShiftId, profile.Id);
            Command command = Assert.Single(profile.Commands);
            Assert.Equal("Fire", command.Name);
            Assert.Equal(CommandId, command.Id);

            // The document's Down, Repeat and Up blocks map to Enter, Hold and Exit.
            ActionBlock enter = command.GetActionBlock(ActionBlock.Type.Enter);
            ActionBlock hold = command.GetActionBlock(ActionBlock.Type.Hold);
            ActionBlock exit = command.GetActionBlock(ActionBlock.Type.Exit);
            // Playback type becomes the block attributes: Toggle gives IsClosed and Once gives
            // IsOpen.
            Assert.Equal(ActionBlock.Flags.IsClosed, enter.Attributes);
            Assert.Equal(ActionBlock.Flags.IsOpen, hold.Attributes);
            // The Enter action keeps the end point, page, usage, value and time of the document's
            // action.
            Assert.True(enter[0] == new Action(Action.EndPointType.Keyboard, 0x07, 0x04, 1, 5));
            Assert.Equal(Action.EndPointType.Mouse, hold[0].EndPoint);
            Assert.Equal(Action.EndPointType.Consumer, exit[0].EndPoint);

            // Section 0 has no assignment but carries the latched flag; section 1 has the command
            // but no flag.
            Assert.False(profile.ProgrammableSections[0].IsAssigned);
            Assert.Equal(CommandId, profile.ProgrammableSections[1].Assignment);
            Assert.Equal(ProgrammableSection.Flags.Latched, profile.ProgrammableSections[0].SectionFlags);
            Assert.Equal(ProgrammableSection.Flags.None, profile.ProgrammableSections[1].SectionFlags);
        }

        [Fact]
        public void ConvertProfileRejectsBrokenDocuments()
        {
            Profile storedProfile = null;
            // With null callbacks the conversion throws NullReferenceException, so both callbacks
            // are required.
            Assert.Throws<NullReferenceException>(() => ProfileConverter.ConvertProfile(Document(SD.Event.EnumDeviceType.Consumer), ControllerGuid, null, null, ref storedProfile));
            // A null document, an unknown controller Guid, a controller with no shift list, an
            // empty shift list and a shift with no assignment list each end in
            // NullReferenceException rather than a dedicated error.
            Assert.Throws<NullReferenceException>(() => Convert(null, ControllerGuid));
            Assert.Throws<NullReferenceException>(() => Convert(Document(SD.Event.EnumDeviceType.Consumer), Guid.NewGuid()));
            Assert.Throws<NullReferenceException>(() => Convert(Node(new SD.Profile(), new SD.Controller { Guid = ControllerGuid }), ControllerGuid));
            Assert.Throws<NullReferenceException>(() => Convert(Node(new SD.Profile(), Node(new SD.Controller { Guid = ControllerGuid }, new SD.ShiftList())), ControllerGuid));
            Assert.Throws<NullReferenceException>(() => Convert(Node(new SD.Profile(), Node(new SD.Controller { Guid = ControllerGuid },
                Node(new SD.ShiftList(), new SD.Shift()))), ControllerGuid));

            // DevInvalid as an event device is the one case that throws a plain Exception, and its
            // message names the device type.
            Exception error = Assert.Throws<Exception>(() => Convert(Document(SD.Event.EnumDeviceType.DevInvalid), ControllerGuid));
            Assert.Contains("DevInvalid", error.Message);
        }

        [Fact]
        public void GetProfileIdReadsTheFirstShift()
        {
            SD.Profile document = Document(SD.Event.EnumDeviceType.Consumer);
            // Both overloads give the first shift's Guid: one finds the controller by Guid, the
            // other takes the controller directly.
            Assert.Equal(ShiftId, ProfileConverter.GetProfileId(document, ControllerGuid));
            Assert.Equal(ShiftId, ProfileConverter.GetProfileId(ProfileParts.FindController(document, ControllerGuid)));

            // An unknown controller Guid or an empty shift list throws NullReferenceException.
            Assert.Throws<NullReferenceException>(() => ProfileConverter.GetProfileId(document, Guid.NewGuid()));
            Assert.Throws<NullReferenceException>(() => ProfileConverter.GetProfileId(Node(new SD.Controller(), new SD.ShiftList())));
        }
    }
}
