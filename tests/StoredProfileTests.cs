/*
 * Exercises the stored-profile model in code: a Profile holds Commands by Guid and a fixed number
 * of programmable sections, each Command holds Enter, Hold and Exit ActionBlocks, and each block
 * holds keyboard Actions. The tests edit these objects directly and check the results against the
 * collections, flags and Hash values. The Hash checks show that hashes are pinned to exact numbers
 * and follow every edit down the chain, from Action to ActionBlock to Command to Profile. The last
 * test checks how CompleteCommand adds releases for key-downs that are not paired.
 */
using System;
using System.Linq;
using Xunit;
using Zalvazo.ProfileControl.StoredProfiles;
using Action = Zalvazo.ProfileControl.StoredProfiles.Action;

namespace Zalvazo.StoredProfilesv2.Tests
{
    /// <summary>
    /// Editing a stored profile in code and completing its commands.
    /// </summary>
    public class StoredProfileTests
    {
        /// <summary>
        /// Builds a keyboard Action; in these tests value 1 marks a key-down and 0 its release,
        /// which CompleteCommand relies on when it pairs them.
        /// </summary>
        private static Action Key(UInt16 page, UInt16 usage, byte value)
        {
            return new Action(Action.EndPointType.Keyboard, page, usage, value, 0);
        }

        [Fact]
        public void ProfileEditsCommandsAssignmentsAndFlags()
        {
            Profile profile = new Profile(2);
            Command fire = new Command(Guid.NewGuid(), "Fire");
            profile.AddCommand(fire);
            // Command ids must be unique within a profile, so adding a second command that reuses
            // fire.Id throws.
            Assert.Throws<InvalidOperationException>(() => profile.AddCommand(new Command(fire.Id, "Again")));

            Assert.True(profile.InsertProgrammingAssignment(0, fire.Id));
            // An assignment only succeeds for a command id the profile already holds, so an
            // unknown Guid returns false and leaves section 1 unassigned.
            Assert.False(profile.InsertProgrammingAssignment(1, Guid.NewGuid()));
            Assert.Equal(fire.Id, profile.ProgrammableSections[0].Assignment);
            Assert.False(profile.ProgrammableSections[1].IsAssigned);

            profile.SetProgrammableSectionFlag(1, ProgrammableSection.Flags.Latched);
            Assert.Equal(ProgrammableSection.Flags.Latched, profile.ProgrammableSections[1].SectionFlags);
            profile.RemoveProgrammingAssignment(0);
            Assert.False(profile.ProgrammableSections[0].IsAssigned);

            profile.RemoveCommand(fire.Id);
            Assert.Empty(profile.Commands);
            profile.AddCommand(fire);
            profile.ClearCommands();
            Assert.Empty(profile.Commands);

            profile.Name = "Game";
            profile.AddCommand(fire);
            profile.InsertProgrammingAssignment(0, fire.Id);
            // Clear resets everything at once: the name becomes an empty string, the commands are
            // removed, the assignments are dropped and the section flags go back to None, as the
            // next four asserts check.
            profile.Clear();
            Assert.Equal(string.Empty, profile.Name);
            Assert.Empty(profile.Commands);
            Assert.False(profile.ProgrammableSections[0].IsAssigned);
            Assert.Equal(ProgrammableSection.Flags.None, profile.ProgrammableSections[1].SectionFlags);
        }

        [Fact]
        public void CommandAndActionBlockEditActions()
        {
            Action down = Key(0x07, 0x04, 1);
            Action up = Key(0x07, 0x04, 0);
            // Actions compare by value, so two separately built instances with the same fields are
            // equal.
            Assert.True(down == Key(0x07, 0x04, 1));
            Assert.True(down != up);

            Command command = new Command(Guid.NewGuid(), "Tap");
            ActionBlock enter = command.GetActionBlock(ActionBlock.Type.Enter);
            enter.Add(up);
            enter.Insert(0, down);
            Assert.False(command.IsSimpleCommand);
            Assert.Same(down, enter[0]);
            Assert.Equal(1, enter.IndexOf(up));
            Assert.True(enter.Contains(up));
            Assert.True(enter.Contains(Key(0x07, 0x04, 0)));
            Assert.True(enter.Remove(up));
            Assert.True(command.IsSimpleCommand);
            enter.RemoveAt(0);
            Assert.Equal(0, enter.Count);
            enter.Add(down);
            enter.Clear();
            Assert.False(enter.Contains(down));

            ActionBlock exit = new ActionBlock(ActionBlock.Type.Exit, ActionBlock.Flags.IsOpen);
            command.SetActionBlock(exit);
            Assert.Same(exit, command.GetActionBlock(ActionBlock.Type.Exit));
        }

        [Fact]
        public void ActionBlockHoldsAtMostMaximumActions()
        {
            ActionBlock block = new ActionBlock(ActionBlock.Type.Enter);
            for (int i = 0; i < ActionBlock.MaximumActions; ++i)
            {
                block.Add(Key(0x07, (UInt16)i, 1));
            }
            // A full block throws OutOfMemoryException both on Add and when its indexer is set.
            Assert.Throws<OutOfMemoryException>(() => block.Add(Key(0x07, 0x20, 1)));
            Assert.Throws<OutOfMemoryException>(() => block[0] = Key(0x07, 0x20, 1));
            // Inserting at index MaximumActions into an empty block is out of range and throws.
            Assert.Throws<IndexOutOfRangeException>(() => new ActionBlock(ActionBlock.Type.Hold).Insert(ActionBlock.MaximumActions, Key(0x07, 0x20, 1)));
        }

        [Fact]
        public void HashesFollowTheActions()
        {
            Action down = Key(0x07, 0x04, 1);
            // The hash values are pinned exactly, so any change to how hashes are combined breaks
            // these asserts.
            Assert.Equal(13UL, down.Hash);

            Command command = new Command(Guid.Empty, "Tap");
            ActionBlock enter = command.GetActionBlock(ActionBlock.Type.Enter);
            enter.Add(down);
            Assert.Equal(52UL, enter.Hash);
            enter.Add(Key(0x07, 0x04, 0));
            Assert.Equal(256UL, enter.Hash);
            Assert.Equal(256UL, command.Hash);

            Profile profile = new Profile(1);
            profile.AddCommand(command);
            // With one command, the profile hash equals that command's hash.
            Assert.Equal(256UL, profile.Hash);

            enter[0] = down;
            Assert.Equal(1088UL, enter.Hash);
            // Replacing Enter with an empty block drops the command hash to 0.
            command.SetActionBlock(new ActionBlock(ActionBlock.Type.Enter));
            Assert.Equal(0UL, command.Hash);
            // A distinct id is needed because the Guid.Empty command is still in the profile and
            // AddCommand rejects duplicates.
            Command two = new Command(new Guid("00000000-0000-0000-0000-000000000001"), "Two");
            two.GetActionBlock(ActionBlock.Type.Enter).Add(down);
            profile.AddCommand(two);
            Assert.Equal(52UL, profile.Hash);
            profile.RemoveCommand(two.Id);
            Assert.Equal(0UL, profile.Hash);
            profile.AddCommand(two);
            Assert.Equal(52UL, profile.Hash);
            profile.ClearCommands();
            Assert.Equal(0UL, profile.Hash);
        }

        [Fact]
        public void CompleteCommandReleasesUnpairedKeyDowns()
        {
            Command command = new Command(Guid.Empty, "Combo");
            ActionBlock enter = command.GetActionBlock(ActionBlock.Type.Enter);
            ActionBlock hold = command.GetActionBlock(ActionBlock.Type.Hold);
            ActionBlock exit = command.GetActionBlock(ActionBlock.Type.Exit);
            // The 0xE1 key and the page 0x01 action are pressed in Enter without a release, and
            // 0x04 is pressed in Hold without a release; the 0x05 key in Exit is already paired.
            enter.Add(Key(0x07, 0xE1, 1));
            enter.Add(Key(0x01, 0x30, 1));
            hold.Add(Key(0x07, 0x04, 1));
            exit.Add(Key(0x07, 0x05, 1));
            exit.Add(Key(0x07, 0x05, 0));
            UInt64 hash = command.Hash;

            command.CompleteCommand();

            Assert.NotEqual(hash, command.Hash);

            // Enter is left unchanged, the Hold key-down gets its release appended in Hold, and
            // the Enter key-down on page 0x07 gets its release appended at the end of Exit.
            Assert.Equal(2, enter.Count);
            Assert.True(hold[1] == Key(0x07, 0x04, 0));
            Assert.Equal(3, exit.Count);
            Assert.True(exit[2] == Key(0x07, 0xE1, 0));
            // The page 0x01 action gets no release in either Hold or Exit.
            Assert.DoesNotContain(exit.Children.Concat(hold.Children), a => a.Page == 0x01);
        }
    }
}
