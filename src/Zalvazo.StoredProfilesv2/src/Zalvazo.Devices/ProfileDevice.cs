using System;
using System.Text;
using System.Threading;
using Zalvazo.ProfileControl.StoredProfiles;
using Zalvazo.Helpers;
using Action = Zalvazo.ProfileControl.StoredProfiles.Action;

// This is the main class the developer uses to open and close communication with the GMP device
namespace Zalvazo.Devices
{
    /// <summary>
    /// This is the GMP device communication class that is intended to be used by the GMP producing applications.
    /// It builds the feature packets that read and write a stored profile on the device and sends them.
    /// </summary>
    public class ProfileDevice : ZalvazoDevice
    {
        /// <summary>
        /// Valid operations for SetFeature() to a Zalvazo gaming mouse.
        /// These are the commands we send to the device.
        /// </summary>
        public enum Operations : byte
        {
            /// <summary>
            /// Make the profile writable or not writable
            /// 
            /// Data So Far:
            ///     0, 1, 3
            ///     0 = slot to lock/unlock (Always 0, for now)
            ///     profile id (active, etc)
            ///     0 = profile write capable
            ///     1 = profile not write capable
            /// </summary>
            LockProfile,

            /// <summary>
            /// Sets an Action on a command.  Each command has four actions that are choords.
            ///
            /// Data So Far:
            ///     0, 1, 12
            ///     0 = Command slot to set (since the device doesn't get them all at once, 
            ///         the profile needs to break it up into 16 pages)
            ///     ActionBlock enum
            ///     Action Id (0 .. MAX_ACTIONS - 1)
            ///     Action Endpoint
            ///     Action Usage Pair (2 bytes)
            ///     Action Value (1 byte)
            ///     Action Timeout (2 bytes)
            ///     
            /// </summary>
            SetAction,
            
            /// <summary>
            /// Gets an action from the device for a given command slot.
            /// 
            /// Data So Far:
            ///     0, 1, 3
            ///     0 = Command slot ID
            ///     Action Block enum
            ///     ActionId
            /// </summary>
            GetAction,

            /// <summary>
            /// Clears an action
            /// 
            /// Data So Far:
            ///     0, 1, 3
            ///     0 = Command slot ID
            ///     Action Block enum
            ///     ActionId
            /// </summary>
            ClearAction,

            /// <summary>
            /// Sets a Command's GUID    
            ///
            /// Data So Far:
            ///     0, 1, 16
            ///     0 = Command Slot
            ///     Guid (16 Bytes)
            /// </summary>
            SetCommandGuid,

            /// <summary>
            /// Gets a Command's GUID
            ///
            /// Data So Far:
            ///     0, 1, 2
            ///     0 = Command slot
            /// </summary>
            GetCommandGuid,

            /// <summary>
            /// Sets a Command's Name
            /// 
            /// Data So Far:
            ///     0, 1, 59
            ///     0 = Command Slot
            ///     Name (57 bytes)
            /// </summary>
            SetCommandName,

            /// <summary>
            /// Gets a Command's Name
            /// 
            /// Data So Far:
            ///     0, 1, 2
            ///     0 = Command Slot
            /// </summary>
            GetCommandName,

            /// <summary>
            /// Clears a Command
            /// 
            /// Data So Far:
            ///     0, 1, 2
            ///     0 = Command Slot
            /// </summary>
            ClearCommand,
            
            /// <summary>
            /// Sets the profile's modified DateTime
            /// 
            /// Data So Far:
            ///    0, 1, 10
            ///    DateTime.Ticks (8 bytes)
            /// </summary>
            SetProfileModifiedDateTime,

            /// <summary>
            /// Gets the profile's modified DateTime
            /// 
            /// Data So Far:
            ///     0, 1, 1
            /// </summary>
            GetProfileModifiedDateTime,
            
            /// <summary>
            /// Sets the profile's Guid
            /// 
            /// Data So Far:
            ///     0, 1, 16
            ///     Guid (16 bytes)
            /// </summary>
            SetProfileGuid,

            /// <summary>
            /// Gets the profile's Guid
            /// 
            /// Data So Far:
            ///     0, 1, 1
            /// </summary>
            GetProfileGuid,

            /// <summary>
            /// Sets the profile's name.
            /// 
            /// Data So Far:
            ///     0, 1, 59
            ///     Profile Name (57 bytes)
            /// </summary>
            SetProfileName,

            /// <summary>
            /// Gets the profile's name.
            /// 
            /// Data So Far:
            ///     0, 1, 1
            /// </summary>
            GetProfileName,

            /// <summary>
            /// Sets a mapping of a command to a programmable section.
            /// 
            /// Data So Far:
            ///     0, 1, 3
            ///     0 = ProgSection ID (i.e. MFD, Toggle]
            ///     0 = Section status [On | Off] is handled elsewhere
            /// </summary>
            SetCommandMapping,

            /// <summary>
            /// Gets a mapping of a command to a programmable section.
            /// 
            /// Data So Far:
            ///     0, 1, 2
            /// </summary>
            GetCommandMapping,

            /// <summary>
            /// Clears a Profile
            /// </summary>
            ClearProfile,

            /// <summary>
            /// Sets the flags for a ProgrammableSection
            /// 
            /// Data So Far:
            ///     0, 1, 3
            /// </summary>
            SetProgrammableSectionFlags,

            /// <summary>
            /// Gets the flags for a ProgrammableSection
            /// 
            /// Data So Far:
            ///     0, 1, 2
            /// </summary>
            GetProgrammableSectionFlags,

            /// <summary>
            /// Unlocks a profile
            /// </summary>
            UnlockProfile,
            
            /// <summary>
            /// Sets flags for an ActionBlock
            /// </summary>
            SetActionBlockFlags,
            
            /// <summary>
            /// Gets flags for an ActionBlock
            /// </summary>
            GetActionBlockFlags,
        }

        /// <summary>
        /// The response packet byte used to indicate the device acknowledged the previous packet.
        /// </summary>
        const byte RESPONSE_BYTE = 0xFF;

        /// <summary>
        /// Initializes a new instance of the ProfileDevice object, which must be 
        /// passed a device link by an object that is derived from the ZalvazoDevice 
        /// class (e.g. DeviceFinder)
        /// </summary>
        /// <param name="linkName">Device interface number obtained from the 
        /// SeProfileControlDevice object.
        /// </param>
        public ProfileDevice(string linkName) : base(linkName)
        {
            
        }

        /// <summary>
        /// Event triggered by WriteAsync after each packet is sent and when the transfer fails.
        /// </summary>
        public event EventHandler<ProfileTransferEventArgs> Progress;

        #region Static Methods

        /// <summary>
        /// Returns the InterfaceGUID for the GMP.
        /// </summary>
        public static Guid InterfaceGuid
        {
            // A new Guid is built on every read, but its value never changes.
            get { return new Guid( "6B4D2F92-6A9F-462e-A0E8-6E434EB18732" ); }
        }

        /// <summary>
        /// Header for our feature packets.  This must proceed any feature packet returned by ANY
        /// method in this class.  The header must be prefixed to any packet that is going to be sent
        /// to the device.
        /// </summary>
        static readonly byte[] Header = new byte[] { 0x1, 0x3 };

        /// <summary>
        /// Packet to be sent to set a profile to be writable or not writeable
        /// </summary>
        /// <returns>byte[]</returns>
        public static byte[] PacketLockProfile( byte profileSlot, bool writeable )
        {
            int index;
            // The payload is the op, the slot and the flag, giving a 5-byte packet.
            byte[] buffer = BuildEmptyPacket( 3, out index );
            
            buffer[index++] = (byte)Operations.LockProfile;
            buffer[index++] = profileSlot;
            // The device flag is the inverse of the parameter: writeable sends 0 and read-only
            // sends 1.
            buffer[index++] = (byte)(writeable ? 0 : 1);

            return buffer;
        }

        /// <summary>
        /// Packet to unlock a profile
        /// </summary>
        /// <returns>byte[]</returns>
        public static byte[] PacketUnlockProfile()
        {
            int index;
            byte[] buffer = BuildEmptyPacket( 1, out index );

            buffer[index++] = (byte)Operations.UnlockProfile;

            return buffer;
        }

        /// <summary>
        /// Packet to clear a profile
        /// </summary>
        /// <returns>byte[]</returns>
        public static byte[] PacketClearProfile()
        {
            int index;
            byte[] buffer = BuildEmptyPacket( 1,out index );

            buffer[index++] = (byte)Operations.ClearProfile;

            return buffer;
        }

        /// <summary>
        /// packet to get profile modified time
        /// </summary>
        /// <returns>byte[]</returns>
        public static byte[] PacketGetProfileModifiedTime()
        {
            int index;
            byte[] buffer = BuildEmptyPacket( 1, out index );

            buffer[index++] = (byte)Operations.GetProfileModifiedDateTime;

            return buffer;
        }

        /// <summary>
        /// packet to get profile id
        /// </summary>
        /// <returns>byte[]</returns>
        public static byte[] PacketGetProfileId()
        {
            int index;
            byte[] buffer = BuildEmptyPacket( 1, out index );

            buffer[index++] = (byte)Operations.GetProfileGuid;

            return buffer;
        }

        /// <summary>
        /// packet to get profile name
        /// </summary>
        /// <returns>byte[]</returns>
        public static byte[] PacketGetProfileName()
        {
            int index;
            byte[] buffer = BuildEmptyPacket( 1, out index );

            buffer[index++] = (byte)Operations.GetProfileName;

            return buffer;
        }

        /// <summary>
        /// Packet to set a profile name.
        /// </summary>
        /// <param name="name">String</param>
        /// <returns>byte[]</returns>
        public static byte[] PacketSetProfileName( string name )
        {
            int index;
            // Gives a 61-byte packet. After the op byte the name starts at index 3, leaving 58
            // bytes up to the end of the buffer.
            byte[] buffer = BuildEmptyPacket( 59, out index );

            buffer[index++] = (byte)Operations.SetProfileName;

            // The caller gets the array that SetString returns, so any length or content rules for
            // the name are set there.
            return ProfileStrings.SetString( buffer, index, name );
        }

        /// <summary>
        /// Packet to set the profile guid 
        /// </summary>
        /// <param name="guid">The profile guid.</param>
        /// <returns>byte[]</returns>
        public static byte[] PacketSetProfileGuid( Guid guid )
        {
            // Guid.ToByteArray always yields 16 bytes, with the first three fields in
            // little-endian order. The payload is therefore 17 bytes and the packet 19.
            byte[] guidBytes = guid.ToByteArray();
            int index;
            byte[] buffer = BuildEmptyPacket( guidBytes.Length + 1, out index );

            buffer[index++] = (byte)Operations.SetProfileGuid;

            Array.Copy( guidBytes, 0, buffer, index, guidBytes.Length );

            return buffer;
        }

        /// <summary>
        /// Reads a feature packet from the device.
        /// </summary>
        public override byte[] GetFeature( byte featureId )
        {
            // Always reads with 0 as the second argument to the base overload.
            return base.GetFeature( featureId, 0 );
        }

        /// <summary>
        /// Writes a packet to the device.
        /// </summary>
        public override int SetFeature( byte[] buffer )
        {
            // Always writes with 0 as the second argument to the base overload. WriteAsync goes
            // through here, while Write calls the two-argument overload directly.
            return base.SetFeature( buffer, 0 );
        }

        #endregion

        #region Member Methods - Public

        /// <summary>
        /// Sends the specified array of buffers to the device in the background.  
        /// Progress events are thrown after each operation and one when the
        /// transfer is complete.  ProfileTransferEventArgs has member to indicate status.
        /// </summary>
        /// <param name="packets">Packets to send to the device.</param>
        public void WriteAsync( byte[][] packets )
        {
            // This is a foreground thread, so the process stays alive until the transfer ends.
            // This method returns before any packet is sent, and Progress handlers run on the new
            // thread, not on the caller's.
            new Thread( new ParameterizedThreadStart( this.Thread_SendToDevice ) ).Start( packets );
        }

        /// <summary>
        /// Blocking call to write to packets to the device
        /// </summary>
        /// <param name="packets">Packets to write to the device.</param>
        /// <returns>True if successful.</returns>
        public bool Write( byte[][] packets )
        {
            // Take a snapshot of the profiles to send
            bool result = true;
            for ( int i = 0; i < packets.Length; i++ )
            {
                // This calls the two-argument overload directly, and any nonzero result counts as
                // a failure. Packets before the failing one have already been sent and are not
                // undone.
                if ( this.SetFeature( packets[i], 0 ) != 0 )
                {
                    result = false;
                    break;
                }
            }
            // An empty array sends nothing and returns true. A null array throws on
            // packets.Length.
            return result;
        }

        #endregion

        #region Member Methods - Internal

        internal static byte[] PacketSetAction( byte commandSlot, ActionBlock.Type actionStackId, byte actionId, Action action )
        {
            // Copies the fields out of the Action, so a null action throws here.
            return PacketSetAction( commandSlot, actionStackId, actionId, action.EndPoint, action.Page, action.Usage, action.Value, action.Timeout );
        }

        /// <summary>
        /// Sets the specified Action on a given command.
        /// </summary>
        /// <param name="commandSlot">The command index the action belongs to.</param>
        /// <param name="actionStackId">ThActionBlock the action belongs to</param>
        /// <param name="actionId">The id (index) of the action.</param>
        /// <returns>Byte array to send to the device.</returns>
        internal static byte[] PacketSetAction( byte commandSlot, ActionBlock.Type actionStackId, byte actionId, Action.EndPointType endpoint, UInt16 page, UInt16 usage, byte value, UInt16 timeout )
        {
            int index;
            // The 12 payload bytes are filled exactly, giving a 14-byte packet: op at 2, slot at
            // 3, block at 4, action id at 5, endpoint at 6, page at 7..8, usage at 9..10, value at
            // 11 and timeout at 12..13.
            byte[] buffer = BuildEmptyPacket( 12, out index );

            // All three two-byte fields take their byte order from the same helper call with
            // false. Change them together so page, usage and timeout stay consistent.
            byte[] pageBytes = GeneralHelpers.ToByteArray( page, false );
            byte[] usageBytes = GeneralHelpers.ToByteArray( usage, false );
            byte[] timeoutBytes = GeneralHelpers.ToByteArray( timeout, false );

            buffer[index++] = (byte)Operations.SetAction;
            buffer[index++] = commandSlot;
            buffer[index++] = (byte)actionStackId;
            buffer[index++] = actionId;
            buffer[index++] = (byte)endpoint;
            buffer[index++] = pageBytes[0];
            buffer[index++] = pageBytes[1];
            buffer[index++] = usageBytes[0];
            buffer[index++] = usageBytes[1];
            buffer[index++] = value;
            buffer[index++] = timeoutBytes[0];
            buffer[index++] = timeoutBytes[1];

            return buffer;
        }

        /// <summary>
        /// Builds a packet to get an action from a command
        /// </summary>
        internal static byte[] PacketGetAction( byte commandId, byte actionStackId, byte actionId )
        {
            int index;
            byte[] buffer = BuildEmptyPacket( 4, out index );

            buffer[index++] = (byte)Operations.GetAction;
            buffer[index++] = commandId;
            buffer[index++] = actionStackId;
            buffer[index++] = actionId;

            return buffer;
        }

        /// <summary>
        /// Packet to clear an action from a command.
        /// </summary>
        internal static byte[] PacketClearAction( byte commandId, byte actionStackId, byte actionId )
        {
            int index;
            byte[] buffer = BuildEmptyPacket( 4, out index );

            buffer[index++] = (byte)Operations.ClearAction;
            buffer[index++] = commandId;
            buffer[index++] = actionStackId;
            buffer[index++] = actionId;

            return buffer;
        }

        /// <summary>
        /// Packet to set a command guid
        /// </summary>
        /// <param name="commandSlot">Command Slot</param>
        /// <param name="id">The command's id.</param>
        /// <returns>Byte array to send to the device.</returns>
        internal static byte[] PacketSetCommandId( byte commandSlot, Guid id )
        {
            byte[] idBytes = id.ToByteArray();
            int index;
            // The 16 guid bytes plus the op and slot make an 18-byte payload in a 20-byte packet,
            // with the guid at 4..19.
            byte[] buffer = BuildEmptyPacket( idBytes.Length + 2, out index );

            buffer[index++] = (byte)Operations.SetCommandGuid;
            buffer[index++] = commandSlot;

            Array.Copy( idBytes, 0, buffer, index, idBytes.Length );

            return buffer;
        }

        /// <summary>
        /// Packet to get a command guid
        /// </summary>
        /// <param name="commandSlot">Command Slot</param>
        internal static byte[] PacketGetCommandGuid( byte commandSlot )
        {
            int index;
            byte[] buffer = BuildEmptyPacket( 2, out index );

            buffer[index++] = (byte)Operations.GetCommandGuid;
            buffer[index++] = commandSlot;

            return buffer;
        }

        /// <summary>
        /// Packet to set a command name
        /// </summary>
        /// <param name="commandSlot">Command Slot</param>
        internal static byte[] PacketSetCommandName( byte commandSlot, string name )
        {
            int index;
            // Gives a 62-byte packet with the op at 2, the slot at 3 and the name from index 4.
            byte[] buffer = BuildEmptyPacket( 60, out index );

            buffer[index++] = (byte)Operations.SetCommandName;
            buffer[index++] = commandSlot;

            // As with the profile name, the packet returned is whatever SetString produces for
            // this buffer.
            return ProfileStrings.SetString( buffer, index, name );
        }

        /// <summary>
        /// Packet to get command name
        /// </summary>
        /// <param name="commandSlot">Command Slot</param>
        internal static byte[] PacketGetCommandName( byte commandSlot )
        {
            int index;
            byte[] buffer = BuildEmptyPacket( 2, out index );

            buffer[index++] = (byte)Operations.GetCommandName;
            buffer[index++] = commandSlot;

            return buffer;
        }

        /// <summary>
        /// Packet to clear a command
        /// </summary>
        /// <param name="commandSlot">Command Slot</param>
        internal static byte[] PacketClearCommand( byte commandSlot )
        {
            int index;
            byte[] buffer = BuildEmptyPacket( 2, out index );

            buffer[index++] = (byte)Operations.ClearCommand;
            buffer[index++] = commandSlot;

            return buffer;
        }

        /// <summary>
        /// Packet to set profile modified time.
        /// </summary>
        /// <param name="modifiedTime">DateTime of when the profile was modified.</param>
        internal static byte[] PacketSetProfileModifiedTime(DateTime modifiedTime)
        {
            int index;
            // The payload is 10 bytes, giving a 12-byte packet: op at 2, ticks at 3..10, and byte
            // 11 stays zero.
            byte[] buffer = BuildEmptyPacket(sizeof(Int64) + 2, out index);

            buffer[index++] = (byte)Operations.SetProfileModifiedDateTime;
            // BitConverter writes the 8 tick bytes in the host's byte order (little-endian on x86
            // and x64).
            byte[] ticksBytes = BitConverter.GetBytes(modifiedTime.Ticks);
            Array.Copy(ticksBytes, 0, buffer, index, ticksBytes.Length);
            return buffer;
        }

        /// <summary>
        /// Packet to set a command mapping to a programmable section.
        /// </summary>
        /// <param name="programmableSectionId">The programmable section.</param>
        /// <param name="commandSlot">Command Slot</param>
        internal static byte[] PacketSetCommandMapping( byte programmableSectionId, byte commandSlot )
        {
            int index;
            byte[] buffer = BuildEmptyPacket( 3, out index );

            buffer[index++] = (byte)Operations.SetCommandMapping;
            buffer[index++] = programmableSectionId;
            buffer[index++] = commandSlot;

            return buffer;
        }

        /// <summary>
        /// Packet to get a command mapping from a programmable section.
        /// </summary>
        /// <param name="programmableSectionId">Programmable section id (0-7)</param>
        /// <param name="commandSlot">Command Slot</param>
        internal static byte[] PacketGetCommandMapping( byte programmableSectionId, byte commandSlot )
        {
            int index;
            // Only the op and the section id are sent, so the packet is 4 bytes.
            byte[] buffer = BuildEmptyPacket( 2, out index );

            buffer[index++] = (byte)Operations.GetCommandMapping;
            buffer[index++] = programmableSectionId;

            return buffer;
        }

        /// <summary>
        /// Packet to set ProgrammableSectionFlags
        /// </summary>
        internal static byte[] PacketSetProgrammableSectionFlags(byte programmableSectionId, ProgrammableSection.Flags flags)
        {
            int index;
            byte[] buffer = BuildEmptyPacket(3, out index);

            buffer[index++] = (byte)Operations.SetProgrammableSectionFlags;
            buffer[index++] = programmableSectionId;
            buffer[index++] = (byte)flags;
            return buffer;
        }

        /// <summary>
        /// Packet to get ProgrammableSectionFlags
        /// </summary>
        internal static byte[] PacketGetProgrammableSectionFlags(byte programmableSectionId)
        {
            int index;
            byte[] buffer = BuildEmptyPacket(2, out index);

            buffer[index++] = (byte)Operations.GetProgrammableSectionFlags;
            buffer[index++] = programmableSectionId;

            return buffer;
        }

        /// <summary>
        /// Packet to set a a command's action block flags.
        /// </summary>
        /// <param name="commandId">The command id</param>
        /// <param name="actionStackId">The action block.</param>
        /// <param name="flags">The flags.</param>
        internal static byte[] PacketSetActionBlockFlags(byte commandId, ActionBlock.Type actionStackId, ActionBlock.Flags flags)
        {
            int index;
            byte[] buffer = BuildEmptyPacket( 4, out index );

            buffer[index++] = (byte)Operations.SetActionBlockFlags;
            buffer[index++] = commandId;
            buffer[index++] = (byte)actionStackId;
            buffer[index++] = (byte)flags;
            return buffer;
        }

        #endregion

        #region Member Methods - Private

        /// <summary>
        /// Builds an empty feature packet that is the header size plus the payload size 
        /// specified.
        /// </summary>
        /// <param name="payloadSize">The packet's payload size.  Do not include the size
        /// of the header unless the header is part of your payload.  We preserve the header
        /// in the event the outgoing payload must preserve/originate at a specific offset in the
        /// packet.</param>
        /// <param name="startIndex">Outputs the index in the packet's buffer where the 
        /// provided payload's index 0 is offset to.</param>
        /// <returns>Empty byte array of size (ProfileDevice.Header.Length + payloadSize)</returns>
        static byte[] BuildEmptyPacket( int payloadSize, out int startIndex )
        {
            // New arrays are zero-filled, so payload bytes that a builder does not write go out as
            // 0. Example: a payload size of 3 gives a 5-byte packet with the header at 0..1 and
            // startIndex 2.
            byte[] buffer = new byte[Header.Length + payloadSize];
            // Builders start writing at this index, so the header is never overwritten.
            startIndex = Header.Length;
            for ( int i = 0; i < Header.Length; i++ )
            {
                buffer[i] = Header[i];
            }
            return buffer;
        }

        /// <summary>
        /// Thread responsible for sending packets to the device.
        /// </summary>
        void Thread_SendToDevice( object obj )
        {
            // Each WriteAsync call gets its own thread, so this lock makes concurrent transfers on
            // one device run one after another instead of interleaving their packets. The order in
            // which waiting transfers start is not defined.
            lock ( this )
            {
                Thread.CurrentThread.Name = "Thread_SendToDevice";

                // Anything that is not a byte[][] becomes null here and is reported as
                // DataToSendIsNull rather than throwing.
                byte[][] packets = obj as byte[][];
                if ( packets == null )
                {
                    FireProgressReport( new ProfileTransferEventArgs( ProfileTransferEventArgs.ErrorCodes.DataToSendIsNull ) );
                    return;
                }

                for ( int i = 0; i < packets.Length; i++ )
                {
                    if ( this.SetFeature( packets[i] ) != 0 )
                    {
                        // The transfer stops at the first failed packet. Packets already sent stay
                        // on the device and no completion report follows, so this error is the
                        // last event a handler sees.
                        FireProgressReport( new ProfileTransferEventArgs( ProfileTransferEventArgs.ErrorCodes.FailedToSend, "Last error: 0x" + this.LastError.ToString("x") ) );
                        return;
                    }

                    // Reports (total, sent so far) after every successful packet, and the last
                    // report has both equal, e.g. (16, 16). An empty packet array raises no event
                    // at all.
                    FireProgressReport(new ProfileTransferEventArgs(packets.Length, i + 1));
                }
            }
        }

        /// <summary>
        /// Calls the Progress event handler if anyone is hooked into it.
        /// </summary>
        void FireProgressReport( ProfileTransferEventArgs args )
        {
            // Does nothing when no handler is attached.
            if ( this.Progress != null )
            {
                this.Progress( this, args );
            }
        }

        #endregion
    }
}
