using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Zalvazo.Helpers;

namespace Zalvazo.ProfileControl.StoredProfiles
{
    /// <summary>
    /// Action block is a collection of action objects.
    /// </summary>
    public sealed class ActionBlock
    {
        /// <summary>
        /// The maximum number of actions per block
        /// </summary>
        public static readonly int MaximumActions = 16;

        /// <summary>
        /// Action block types.
        /// </summary>
        public enum Type : byte
        {
            Enter = 0,
            Hold = 1,
            Exit = 2,
        }

        /// <summary>
        /// ActionBlock flags.
        /// </summary>
        [Flags]
        public enum Flags : byte
        {
            /// <summary>
            /// IsOpen is zero, so HasFlag(IsOpen) is always true; test whether the IsClosed bit is
            /// set instead.
            /// </summary>
            IsOpen = 0x00,
            IsClosed = 0x01,
        }

        /// <summary>
        /// A list of actions to execute.
        /// </summary>
        private List<Action> m_actions = new List<Action>();
        /// <summary>
        /// The last calculated hash, 0 when out of date.
        /// </summary>
        private UInt64 m_hash;

        /// <summary>
        /// Wraps m_actions without copying, so Children reflects every later Add, Insert or Remove.
        /// Callers cannot change the list through it.
        /// </summary>
        private ReadOnlyCollection<Action> m_readOnlyActions;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">The block type</param>
        public ActionBlock(Type id)
        {
            this.BlockId = id;
            // A block built without attributes starts closed.
            this.Attributes = Flags.IsClosed;
            this.m_readOnlyActions = new ReadOnlyCollection<Action>(m_actions);
            InvalidateHash();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">The type of block</param>
        /// <param name="attributes">Attributes</param>
        public ActionBlock(Type id, Flags attributes)
        {
            this.BlockId = id;
            this.Attributes = attributes;
            this.m_readOnlyActions = new ReadOnlyCollection<Action>(m_actions);
            InvalidateHash();
        }

        /// <summary>
        /// ActionBlock id
        /// </summary>
        public Type BlockId { get; private set; }

        /// <summary>
        /// Flags
        /// </summary>
        public Flags Attributes
        {
            get;
            set;
        }

        /// <summary>
        /// The number of actions in the block
        /// </summary>
        public int Count
        {
            get
            {
                return m_actions.Count;
            }
        }

        /// <summary>
        /// Get the last modified hash value
        /// </summary>
        public UInt64 Hash
        {
            get
            {
                // Zero means "not computed", so an empty block, or one whose hash works out to 0,
                // is recalculated on every read. The value is the same; it is just not cached.
                if (IsHashValid)
                    return m_hash;

                m_hash = RecalculateHash();
                return m_hash;
            }
        }

        /// <summary>
        /// Access the actions.
        /// </summary>
        public ReadOnlyCollection<Action> Children
        {
            get
            {
                return m_readOnlyActions;
            }
        }

        /// <summary>
        /// Is the hash valid
        /// </summary>
        private bool IsHashValid
        {
            get
            {
                return m_hash != 0;
            }
        }

        /// <summary>
        /// Get the action at the index, or insert an action at the index.
        /// </summary>
        /// <param name="index"></param>
        public Action this[int index]
        {
            get
            {
                return m_actions[index];
            }
            set
            {
                // The setter inserts rather than replaces. Count grows by one and later actions
                // move up one index.
                Insert(index, value);
            }
        }
        /// <summary>
        /// Add an action.
        /// </summary>
        /// <param name="action"></param>
        public void Add(Action action)
        {
            if (!CheckIfListIsFull())
            {
                m_actions.Add(action);
                InvalidateHash();
                return;
            }

            // The block holds at most MaximumActions (16) actions; adding beyond that throws.
            throw new OutOfMemoryException();
        }
        /// <summary>
        /// Does the action exist.
        /// </summary>
        /// <param name="action"></param>
        public bool Contains(Action action)
        {
            return m_actions.Contains(action);
        }
        /// <summary>
        /// Insert an action
        /// </summary>
        /// <param name="index"></param>
        /// <param name="action"></param>
        public void Insert(int index, Action action)
        {
            // Only the upper bound is checked here. A negative index, or one greater than Count,
            // is rejected by List.Insert with ArgumentOutOfRangeException.
            if (index >= ActionBlock.MaximumActions)
            {
                throw new IndexOutOfRangeException(
                    Assembly.GetExecutingAssembly().FullName + ": " +
                    "Index number: " + index + " is too large. " +
                    "Maximum number of actions are " + ActionBlock.MaximumActions);
            }

            if (!CheckIfListIsFull())
            {
                m_actions.Insert(index, action);
                InvalidateHash();
                return;
            }

            throw new OutOfMemoryException();
        }
        /// <summary>
        /// Remove an action
        /// </summary>
        /// <param name="action"></param>
        public bool Remove(Action action)
        {
            // The hash is invalidated even when nothing was removed; this only costs a
            // recalculation.
            bool result = m_actions.Remove(action);
            InvalidateHash();
            return result;
        }
        /// <summary>
        /// Remove an action at the index.
        /// </summary>
        /// <param name="index"></param>
        public void RemoveAt(int index)
        {
            m_actions.RemoveAt(index);
            InvalidateHash();
        }
        /// <summary>
        /// Remove the list of actions.
        /// </summary>
        public void Clear()
        {
            m_actions.Clear();
            InvalidateHash();
        }
        /// <summary>
        /// Return the index of the item.
        /// </summary>
        public int IndexOf(Action item)
        {
            return m_actions.IndexOf(item);
        }

        private bool CheckIfListIsFull()
        {
            // Equality is enough because Add and Insert, the only ways to grow the list, both call
            // this before adding.
            return m_actions.Count == ActionBlock.MaximumActions;
        }

        /// <summary>
        /// The result depends on each action's position. For hashes 13 then 5: ((13 &lt;&lt; 2) +
        /// 5) &lt;&lt; 2 = 228. With 16 actions the first one is shifted 32 bits left, and bits
        /// past 64 are dropped.
        /// </summary>
        private UInt64 RecalculateHash()
        {
            ulong hash = 0;
            for (int i = 0; i < m_actions.Count; i++)
            {
                if (m_actions[i] != null)
                    hash += m_actions[i].Hash;
                // The shift also runs for null entries and after the last action, so a null still
                // moves the others.
                hash <<= 2;
            }
            return hash;
        }

        private void InvalidateHash()
        {
            m_hash = 0;
        }
    }
}
