// Stand-in for the SaiNode profile document library, which can't be had here:
// the node types of the SD schema that ProfileConverter, ProfileParts and their callbacks read.
using System;

namespace SaiNode.Schema.SD
{
    /// <summary>
    /// A profile document.
    /// </summary>
    public class Profile : Base
    {
        public const string StaticTag = "Profile";
        public Profile() : base(StaticTag)
        {
        }
        public string Name { get; set; }
    }

    /// <summary>
    /// A controller of the profile, named by its Guid.
    /// </summary>
    public class Controller : Base
    {
        public const string StaticTag = "Controller";
        public Controller() : base(StaticTag)
        {
        }
        public Guid Guid { get; set; }
    }

    /// <summary>
    /// The shift states of a controller.
    /// </summary>
    public class ShiftList : Base
    {
        public const string StaticTag = "ShiftList";
        public ShiftList() : base(StaticTag)
        {
        }
    }

    /// <summary>
    /// A shift state.
    /// </summary>
    public class Shift : Base
    {
        public const string StaticTag = "Shift";
        public Shift() : base(StaticTag)
        {
        }
        public Guid Guid { get; set; }
    }

    /// <summary>
    /// The controls of a shift state that are assigned a command.
    /// </summary>
    public class AssignmentList : Base
    {
        public const string StaticTag = "AssignmentList";
        public AssignmentList() : base(StaticTag)
        {
        }
    }

    /// <summary>
    /// The commands of a profile.
    /// </summary>
    public class CommandList : Base
    {
        public const string StaticTag = "CommandList";
        public CommandList() : base(StaticTag)
        {
        }
    }

    /// <summary>
    /// A command: a list of action blocks.
    /// </summary>
    public class Command : Base
    {
        public const string StaticTag = "Command";
        public Command() : base(StaticTag)
        {
        }
        public Guid Guid { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A block of actions played when a control goes down, is held or goes up.
    /// </summary>
    public class ActionBlock : Base
    {
        public const string StaticTag = "ActionBlock";

        public enum EnumBlockType
        {
            Down,
            Repeat,
            Up,
        }

        public enum EnumPlaybackType
        {
            Once,
            Toggle,
        }

        public ActionBlock() : base(StaticTag)

        {

        }
        public EnumBlockType BlockType { get; set; }
        public EnumPlaybackType PlaybackType { get; set; }
    }

    /// <summary>
    /// An input event of a device.
    /// </summary>
    public class Event : Base
    {
        public enum EnumDeviceType
        {
            DevInvalid,
            Keyboard,
            Mouse,
            Consumer,
        }

        public Event(string tag) : base(tag)
        {
        }
        public EnumDeviceType DeviceType { get; set; }
    }

    /// <summary>
    /// An action: a usage of a device page, its value and a delay.
    /// </summary>
    public class Action : Event
    {
        public const string StaticTag = "Action";
        public Action() : base(StaticTag)
        {
        }
        public int Page { get; set; }
        public int Usage { get; set; }
        public int Value { get; set; }
        public int Time { get; set; }
    }

    /// <summary>
    /// The controls of a controller.
    /// </summary>
    public class ControlList : Base
    {
        public const string StaticTag = "ControlList";
        public ControlList() : base(StaticTag)
        {
        }
    }

    /// <summary>
    /// A control: the programmable section of the device that it is.
    /// </summary>
    public class NodeControl : Base
    {
        public NodeControl(string tag) : base(tag)
        {
        }
        public byte SectionId { get; set; }
    }

    /// <summary>
    /// A button control, latched or not.
    /// </summary>
    public class ControlButton : NodeControl
    {
        public const string StaticTag = "ControlButton";
        public ControlButton() : base(StaticTag)
        {
        }
        public bool IsLatched { get; set; }
    }

    /// <summary>
    /// A programmable control and the Guid of the command assigned to it.
    /// </summary>
    public class ControlProgrammable : NodeControl
    {
        public const string StaticTag = "ControlProgrammable";
        public ControlProgrammable() : base(StaticTag)
        {
        }
        public Guid CommandGuid { get; set; }
    }
}
