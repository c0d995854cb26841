/*
 * Holds the header bytes, command codes, byte offsets and packet builders used to lay out HID
 * packets for profile transfer. BuildPacket zeroes a caller-owned buffer, copies the command bytes
 * to its start, then writes the profile id and the optional command and action ids at fixed
 * offsets; the shorter overloads pass zero for the ids they omit. BuildReceiveSignature turns the
 * leading bytes of a sent packet into the expected start of the reply.
 */
using System;
using System.Collections.Generic;
using Zalvazo.Helpers;

namespace Zalvazo.ProfileControl.StoredProfiles
{
    internal static class HidCommands
    {
        // first byte of the command
        internal static readonly byte SetHeader = 0xFF;
        internal static readonly byte GetHeader = 0xF2;
        public static readonly byte ProfileProgrammingCommand = 0x07;
        public static readonly byte ProfileStringsCommand = 0x08;
        public static readonly byte ProfileCommandGuidCommand = 0x0B;
        public static readonly byte ProfileHashCommand = 0x0C;

        /// <summary>
        /// Byte offsets within a packet: BuildPacket puts the profile id at 3, a command id at 4
        /// and 5, and an action id at 6.
        /// </summary>
        internal static readonly int OperationIndex = 2;
        private static readonly int ActionIndex = 6;
        private static readonly int CommandIdMsbIndex = 4;
        private static readonly int CommandIdLsbIndex = 5;

        public enum GetSetOperation : byte
        {
            Set = 0x01,
            Get = 0x02,
        }

        public enum ProfileOperations : byte
        {
            SetAction = 0x01,
            GetAction = 0x02,
            ClearProfile = 0x03,
            ClearCommand = 0x04,
            ClearAction = 0x05,
        }
                
        /// <summary>
        /// Builds the return packet signature.
        /// </summary>
        internal static byte[] BuildReceiveSignature(byte[] sendPacket, int signatureSize)
        {
            // Example: with signatureSize 4, the first four bytes of sendPacket are copied and
            // byte 0 is then replaced by GetHeader (0xF2); sendPacket must be at least
            // signatureSize long or Array.Copy throws.
            byte[] signature = new byte[signatureSize];
            System.Array.Copy(sendPacket, signature, signatureSize);
            signature[0] = GetHeader;
            return signature;
        }

        /// <summary>
        /// Builds a hid packet.
        /// </summary>
        internal static byte[] BuildPacket(byte[] buffer, byte profileId, byte[] commandData, UInt16 commandId, byte actionId)
        {
            System.Array.Clear(buffer, 0, buffer.Length);
            // set data
            if (commandData != null)
                commandData.CopyTo(buffer, 0);
            // Written after the copy, so the profile id replaces whatever commandData held at
            // index 3.
            buffer[3] = profileId;
            // optional data
            if (commandId > 0)
            {
                // map id
                byte[] id = Zalvazo.Helpers.GeneralHelpers.ToBigEndianByteArray(commandId);
                // A zero commandId writes nothing here, leaving indices 4 and 5 as commandData set
                // them; id[0] goes to index 4 and id[1] to index 5.
                buffer[CommandIdMsbIndex] = id[0];
                buffer[CommandIdLsbIndex] = id[1];
            }
            // Zero likewise means no action id, so an action id of 0 is never written to index 6.
            if (actionId > 0)
            {
                buffer[ActionIndex] = actionId;
            }
            return buffer;
        }

        internal static byte[] BuildPacket(byte[] buffer, byte profileId, byte[] commandData, UInt16 commandId)
        {
            return BuildPacket(buffer, profileId, commandData, commandId, 0);
        }

        internal static byte[] BuildPacket(byte[] buffer, byte profileId, byte[] commandData)
        {
            return BuildPacket(buffer, profileId, commandData, 0, 0);
        }
    }
}
