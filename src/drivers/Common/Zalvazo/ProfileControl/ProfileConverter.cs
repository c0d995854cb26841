/*
 * Turns an SD.Profile tree into a stored Profile for one controller. The controller is found by
 * Guid, the profile Id is taken from the first shift of its shift list, and every SD.Command in
 * the profile's command list becomes a Command whose SD.ActionBlock children become Enter, Hold or
 * Exit blocks of Actions. Section assignments and section flags are not set here; they are left to
 * two caller-supplied callbacks, which receive each programmable assignment of the first shift and
 * each button control and write into the stored profile.
 */
using System;
using Zalvazo.Helpers;
using Schema = SaiNode.Schema;
using SD = SaiNode.Schema.SD;

namespace Zalvazo.ProfileControl.StoredProfiles
{
    public static class ProfileConverter
    {
        /// <summary>
        /// Gets the profile id.
        /// </summary>
        public static Guid GetProfileId(SD.Profile profile, Guid controllerGuid)
        {
            SD.Controller controller = ProfileParts.FindController(profile, controllerGuid);
            if (controller == null)
                throw new System.NullReferenceException("Unable to find the controller in the profile.");

            return GetProfileId(controller);
        }

        public static Guid GetProfileId(SD.Controller controller)
        {
            // A missing shift list, an empty one, or a first child that is not an SD.Shift each
            // throw NullReferenceException with a message; only the first shift's Guid is used as
            // the profile id.
            SD.ShiftList shiftList = ProfileParts.FindShiftList(controller);
            if (shiftList == null)
                throw new System.NullReferenceException("The profile does not contain a shift list.");

            if (!shiftList.HasChildren)
                throw new System.NullReferenceException("The profile does not contain a shift state.");

            SD.Shift shift = shiftList.GetChild(0) as SD.Shift;
            if (shift == null)
                throw new System.NullReferenceException("The profile does not contain a shift state.");

            return shift.Guid;
        }

        public delegate void SetProgrammableSectionCommandCallback(SD.ControlProgrammable control, Profile storedProfile);

        public delegate void SetProgrammableSectionFlagCallback(SD.ControlButton control, Profile storedProfile);

        /// <summary>
        /// All lookups and checks run before storedProfile.Clear, so a profile missing its
        /// controller, shift list, first shift or control list throws with the stored profile
        /// unchanged. A missing command list is allowed and adds no commands. storedProfile is
        /// passed by ref, but only its contents are changed.
        /// </summary>
        public static void ConvertProfile(SD.Profile profile, Guid controllerGuid, SetProgrammableSectionCommandCallback setProgrammableSectionCommand, SetProgrammableSectionFlagCallback setProgrammableSectionFlag, ref Profile storedProfile)
        {
            if (storedProfile == null)
                throw new System.NullReferenceException("The parameter storedProfile is null.");
            if (profile == null)
                throw new System.NullReferenceException("The parameter profile is null.");

            SD.Controller controller = ProfileParts.FindController(profile, controllerGuid);
            if (controller == null)
                throw new System.NullReferenceException("Unable to find the controller in the profile.");

            SD.CommandList commandList = ProfileParts.FindCommandList(profile);
            SD.ShiftList shiftList = ProfileParts.FindShiftList(controller);
            if (shiftList == null)
                throw new System.NullReferenceException("The profile does not contain a shift list.");
            if (!shiftList.HasChildren)
                throw new System.NullReferenceException("The profile does not contain a shift state.");
            SD.ControlList controlList = ProfileParts.FindControlList(controller);
            if (controlList == null)
                throw new System.NullReferenceException("The profile does not contain a control list.");

            // shift guid
            SD.Shift shift = shiftList.GetChild(0) as SD.Shift;
            if (shift == null)
                throw new System.NullReferenceException("The profile does not contain a shift state.");
            storedProfile.Clear();
            storedProfile.Id = GetProfileId(controller);
            storedProfile.Name = profile.Name;

            if (commandList != null)
            {
                for (int i = 0; i < commandList.NChildren; ++i)
                {
                    // AddCommand throws InvalidOperationException when two SD commands share a
                    // Guid, leaving the stored profile cleared and partly filled.
                    storedProfile.AddCommand(ConvertCommand((commandList.GetChild(i) as SD.Command)));
                }
            }

            SD.AssignmentList assignmentList = shift.FindChild(SD.AssignmentList.StaticTag) as SD.AssignmentList;
            if (assignmentList != null)
            {
                // details
                foreach (SaiNode.Base child in assignmentList)
                {
                    // Only SD.ControlProgrammable children are handed on; the callback decides
                    // which section and command they map to, and a null callback skips them.
                    if (child is SD.ControlProgrammable)
                    {
                        if (setProgrammableSectionCommand != null)
                            setProgrammableSectionCommand(child as SD.ControlProgrammable, storedProfile);
                    }
                }
            }

            // add programmable section flags
            foreach (SD.NodeControl child in controlList)
            {
                // Every SD.ControlButton in the controller's control list is passed to the flag
                // callback, which is skipped when null.
                if (child is SD.ControlButton)
                {
                    if (setProgrammableSectionFlag != null)
                        setProgrammableSectionFlag(child as SD.ControlButton, storedProfile);
                }
            }
        }

        /// <summary>
        /// Each SD.ActionBlock child replaces the block of the same type in the new command, so a
        /// later block of a type overwrites an earlier one; other children are ignored.
        /// </summary>
        private static Command ConvertCommand(SD.Command command)
        {
            Command newCommand = new Command(command.Guid, command.Name);
            try
            {
                foreach (SaiNode.Base child in command)
                {
                    if (child is SD.ActionBlock)
                    {
                        newCommand.SetActionBlock(ConvertActionBlock(child as SD.ActionBlock));
                    }
                }
            }
            catch (System.OutOfMemoryException)
            {
                // ActionBlock.Add throws OutOfMemoryException once a block holds 16 actions; it is
                // rethrown with the command name as its message so the failing command can be
                // identified.
                throw new System.OutOfMemoryException(command.Name);     
            }
            return newCommand;
        }

        private static ActionBlock ConvertActionBlock(SD.ActionBlock actionBlock)
        {
            ActionBlock newBlock;

            ActionBlock.Type id = ActionBlock.Type.Enter;
            // A Toggle playback block is marked IsClosed and any other playback type IsOpen.
            ActionBlock.Flags flags = (actionBlock.PlaybackType == SD.ActionBlock.EnumPlaybackType.Toggle) ? ActionBlock.Flags.IsClosed : ActionBlock.Flags.IsOpen;
            // Down, Repeat and Up map to Enter, Hold and Exit; any other block type keeps the
            // Enter default.
            switch (actionBlock.BlockType)
            {
                case SD.ActionBlock.EnumBlockType.Down:
                    id = ActionBlock.Type.Enter;
                    break;
                case SD.ActionBlock.EnumBlockType.Repeat:
                    id = ActionBlock.Type.Hold;
                    break;
                case SD.ActionBlock.EnumBlockType.Up:
                    id = ActionBlock.Type.Exit;
                    break;
            }

            newBlock = new ActionBlock(id, flags);

            for (int i = 0; i < actionBlock.NChildren; ++i)
            {
                SaiNode.Base child = actionBlock.GetChild(i);

                if (child is SD.Action)
                {
                    newBlock.Add(ConvertAction(child as SD.Action));
                }
            }
            return newBlock;
        }

        private static Action ConvertAction(SD.Action action) 
        {
            Action.EndPointType endpoint = Action.EndPointType.Invalid;
            switch (action.DeviceType)
	        {
                case Schema.SD.Event.EnumDeviceType.Consumer:
                    endpoint = Action.EndPointType.Consumer;
                    break;
                case Schema.SD.Event.EnumDeviceType.Mouse:
                    endpoint = Action.EndPointType.Mouse;
                    break;
                case Schema.SD.Event.EnumDeviceType.Keyboard:
                    endpoint = Action.EndPointType.Keyboard;
                    break;
		        default:
                break;
	        }

            // Page, Usage and Time are narrowed to 16 bits and Value to 8 bits, the sizes the
            // stored Action holds.
            UInt16 page = (UInt16)action.Page;
            UInt16 usage = (UInt16)action.Usage;
            Byte value = (Byte)action.Value;
            UInt16 delay = (UInt16)action.Time;

            // A device type other than Consumer, Mouse or Keyboard leaves the endpoint Invalid and
            // ends the conversion with a System.Exception whose message starts with this class's
            // full name and the method name.
            if (endpoint == Action.EndPointType.Invalid)
            {
                ThrowException("ConvertAction",
                               "SD.Action has endpoint type DevInvalid");
            }

            return new Action(endpoint, page, usage, value, delay);
        }

        private static void ThrowException(string functionName, string message)
        {
            throw new System.Exception(typeof(ProfileConverter).FullName + "." + functionName + ": " + message);
        }
    }
}
