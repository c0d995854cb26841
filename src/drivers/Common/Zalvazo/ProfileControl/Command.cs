using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvazo.ProfileControl.StoredProfiles
{
    /// <summary>
    /// A command is a collection of action blocks. It can be executed by one or many controls on any register.
    /// </summary>
    public sealed class Command
    {
        /// <summary>
        /// The last hash.
        /// </summary>
        private UInt64 m_hash;
        /// <summary>
        /// Lookup for the action blocks.
        /// </summary>
        private Dictionary<ActionBlock.Type, ActionBlock> m_blocks = new Dictionary<ActionBlock.Type, ActionBlock>();

        /// <summary>
        /// All three block types are added here, and SetActionBlock only replaces by key. This
        /// keeps every key present, so direct indexing by type below cannot miss.
        /// </summary>
        public Command(Guid id, string name)
        {
            Id = id;
            Name = name;
            m_blocks.Add(ActionBlock.Type.Enter, new ActionBlock(ActionBlock.Type.Enter));
            m_blocks.Add(ActionBlock.Type.Hold, new ActionBlock(ActionBlock.Type.Hold));
            m_blocks.Add(ActionBlock.Type.Exit, new ActionBlock(ActionBlock.Type.Exit));

            InvalidateHash();
        }

        /// <summary>
        /// Get the action block of the given type
        /// </summary>
        /// <param name="type"></param>
        public ActionBlock GetActionBlock(ActionBlock.Type type)
        {
            // Returns null only for a type value outside Enter, Hold and Exit.
            if (m_blocks.ContainsKey(type))
            {
                return m_blocks[type];
            }

            return null;
        }
        /// <summary>
        /// Set the value of the action block
        /// </summary>
        /// <param name="actionBlock"></param>
        public void SetActionBlock(ActionBlock actionBlock)
        {
            // Replaces the block that has the same BlockId. A null argument throws before anything
            // changes.
            m_blocks[actionBlock.BlockId] = actionBlock;
            InvalidateHash();
        }
        /// <summary>
        /// Users can create a command with this name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The commands id. Note: this is what is stored in the profile to associate a command with a control.
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Get the last calculated hash.
        /// </summary>
        public UInt64 Hash
        {
            get
            {
                if (IsHashValid)
                    return m_hash;

                m_hash = RecalculateHash();
                return m_hash;
            }
        }

        /// <summary>
        /// True only for exactly one enter action with empty hold and exit blocks.
        /// </summary>
        public bool IsSimpleCommand
        {
            get
            {
                return (m_blocks[ActionBlock.Type.Enter].Count == 1) &&
                       (m_blocks[ActionBlock.Type.Hold].Count == 0) &&
                       (m_blocks[ActionBlock.Type.Exit].Count == 0);
            }
        }
        /// <summary>
        /// Is the hash that's been calculated valid
        /// </summary>
        private bool IsHashValid
        {
            get
            {
                // Zero means "not computed", as in ActionBlock.
                return m_hash != 0;
            }
        }
        /// <summary>
        /// When a command starts it fires actions in the enter block, and periodically the hold block.
        /// When the action stops it fires the exit block. Each key down and key up must be associated
        /// with a unique end point and usage pair. Otherwise the key up and key down may not match.
        /// We do not enforce this rule because it could break legacy saved profiles.
        /// 
        /// For example: If the actions in the enter block fired page: 0x07, usage: 0xFF keyboard to
        /// enter the letter 'f' then  when the buttons is released and the command executed it would
        /// try to fire page: 0x07, usage: 0xFF keyboard to exit the letter 'f'. Windows would see "ff".
        /// 
        /// This function searches each block for key down events (value 1) that have no matching
        /// key up (value 0) and adds a key up for each of them.
        /// 
        /// Unpaired key downs of the hold and exit blocks are released in their own block, those of the
        /// enter block are released in the exit block.
        /// </summary>
        public void CompleteCommand()
        {
            // first get the action ids.
            Action[] enterActionIds = GetUnpairedActions(m_blocks[ActionBlock.Type.Enter]);
            // All three lists are gathered before any release is added, so added releases are
            // never examined. A second call finds nothing left unpaired.
            Action[] holdActionIds = GetUnpairedActions(m_blocks[ActionBlock.Type.Hold]);
            Action[] exitActionIds = GetUnpairedActions(m_blocks[ActionBlock.Type.Exit]);

            // release the unpaired hold and exit actions in their own block with a 0 value.
            foreach (Action key in holdActionIds)
            {
                m_blocks[ActionBlock.Type.Hold].Add(new Action(key.EndPoint, key.Page, key.Usage, 0, 0));
            }
            foreach (Action key in exitActionIds)
            {
                m_blocks[ActionBlock.Type.Exit].Add(new Action(key.EndPoint, key.Page, key.Usage, 0, 0));
            }
            // release the unpaired enter actions in the exit block.
            foreach (Action key in enterActionIds)
            {
                // Enter releases are appended after the exit block's own releases. Add throws once
                // a block holds 16 actions, and any releases already added stay in place.
                m_blocks[ActionBlock.Type.Exit].Add(new Action(key.EndPoint, key.Page, key.Usage, 0, 0));
            }
            InvalidateHash();
        }

        /// <summary>
        /// Find all the unpaired key down and mouse down events.
        /// </summary>
        private static Action[] GetUnpairedActions(ActionBlock block)
        {
            Dictionary<UInt32, Action> dict = new Dictionary<UInt32, Action>();
            foreach (Action action in block.Children)
            {
                // Actions on page 0x01 are never paired and never released.
                if (action.Page == 0x01)
                    continue;
                UInt32 id = MakeActionId(action);
                // A repeated press with the same id keeps the first one. A release with no earlier
                // press is ignored, and values other than 0 and 1 are skipped.
                if (action.Value == 1)
                {
                    if (!dict.ContainsKey(id))
                    {
                        dict.Add(id, action);
                        continue;
                    }
                }
                else if (action.Value == 0)
                {
                    if (dict.ContainsKey(id))
                    {
                        dict.Remove(id);
                    }
                }
            }
            // Dictionary does not define enumeration order, so the order of the returned releases
            // is not fixed.
            return dict.Values.ToArray();
        }

        private static UInt32 MakeActionId(Action action)
        {
            // Usage fills bits 8-23 and the endpoint the low byte. Page is shifted 24 bits in int,
            // so only its low byte survives. Page 0x07, usage 0x04, keyboard gives 0x07000401.
            return (uint)((action.Page << 24) + (action.Usage << 8) + (byte)action.EndPoint);
        }

        private UInt64 RecalculateHash()
        {
            ulong hash = 0;
            // Adds the hashes of the Enter, Hold and Exit blocks.
            foreach (ActionBlock.Type a in Enum.GetValues(typeof(ActionBlock.Type)))
            {
                ActionBlock block = GetActionBlock(a);
                if (block != null)
                    hash += block.Hash;
            }

            // The 16 Guid bytes are folded into two 64-bit values, the first eight bytes into
            // first and the last eight into last. The first byte read ends up most significant.
            byte[] uuid = Id.ToByteArray();
            ulong first = 0;
            ulong last = 0;
            for (int i = 0; i < uuid.Length; ++i)
            {
                if (i < sizeof(UInt64))
                {
                    first <<= 8;
                    first += uuid[i];
                }
                else
                {
                    last <<= 8;
                    last += uuid[i];
                }
            }
            // Only bits set in both halves survive. For example, 0xF0 & 0x3C = 0x30, and that
            // result is ORed into the block sum.
            first &= last;
            hash |= first;
            return hash;
        }

        private void InvalidateHash()
        {
            m_hash = 0;
        }
    }
}
