/*
 * Keeps a stored profile: a list of commands, unique by Guid, and a fixed-size array of
 * programmable sections, each of which may point at one command by its Guid. Both collections are
 * exposed only through read-only wrappers built once in the constructor over the live array and
 * list, so callers see every later change but must edit through the methods here. The cached Hash
 * covers the profile Id and the commands; it uses all-ones as its out-of-date marker and is reset
 * by the methods that change the command list and by Clear.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zalvazo.ProfileControl.StoredProfiles
{
    /// <summary>
    /// Profile hold the commands executed by one or more controllers and the programmable sections that invoke the commands.
    /// </summary>
    public sealed class Profile
    {
        /// <summary>
        /// Unlike Command and ActionBlock, which treat 0 as out of date, this class uses all-ones,
        /// so a computed hash of 0 is still cached.
        /// </summary>
        private const UInt64 INVALID_HASH = 0xFFFFFFFFFFFFFFFF;

        private UInt64 m_hash;

        /// <summary>
        /// The section count is fixed here, and every slot is filled with a fresh
        /// ProgrammableSection, so no element of the array is null.
        /// </summary>
        public Profile(int programmableSectionCount)
        {
            m_programmableSections = new ProgrammableSection[programmableSectionCount];
            m_readOnlyProgrammableSections = new ReadOnlyCollection<ProgrammableSection>(m_programmableSections);
            m_readOnlyCommands = new ReadOnlyCollection<Command>(m_commands);
            for (int i = 0; i < m_programmableSections.Length; ++i)
            {
                m_programmableSections[i] = new ProgrammableSection();
            }
            InvalidateHash();
        }

        public string Name { get; set; }

        public Guid Id { get; set; }

        /// <summary>
        /// The programmable sections
        /// </summary>
        public ReadOnlyCollection<ProgrammableSection> ProgrammableSections
        {
            get
            {
                return m_readOnlyProgrammableSections;
            }
        }

        /// <summary>
        /// A list of the avaiable commands.
        /// </summary>
        public ReadOnlyCollection<Command> Commands
        {
            get
            {
                return m_readOnlyCommands;
            }
        }
        /// <summary>
        /// Time the profile last changed.
        /// </summary>
        public DateTime ModifiedTime { get; internal set; }

        /// <summary>
        /// Last generated hash.
        /// </summary>
        public UInt64 Hash
        {
            get
            {
                if (IsHashValid)
                    return m_hash;
                if (m_commands == null)
                    return 0;
                // The sum wraps on overflow. It adds every byte of Id, then each command's Hash in
                // list order, stopping at the first null entry. Setting Id or editing a contained
                // Command does not reset the cache, so the stored value only changes after a
                // method that calls InvalidateHash.
                m_hash = 0;
                foreach (byte i in this.Id.ToByteArray())
                {
                    m_hash += i;
                }
                for (int i = 0; i < m_commands.Count; ++i)
                {
                    if (m_commands[i] == null)
                        break;
                    m_hash += m_commands[i].Hash;
                }
                return m_hash;
            }
        }

        private bool IsHashValid
        {
            get
            {
                return !(this.m_hash == Profile.INVALID_HASH);
            }
        }

        /// <summary>
        /// Programmable sections
        /// </summary>
        private ProgrammableSection[] m_programmableSections;
        /// <summary>
        /// Commands. Multiple sections can respond to the same command.
        /// </summary>
        private List<Command> m_commands = new List<Command>();

        private ReadOnlyCollection<Command> m_readOnlyCommands;

        private ReadOnlyCollection<ProgrammableSection> m_readOnlyProgrammableSections;

        /// <summary>
        /// Assigns only when a command with that Guid is in the list and returns false otherwise;
        /// sectionId indexes the array directly, so a value at or past the section count throws
        /// IndexOutOfRangeException.
        /// </summary>
        public bool InsertProgrammingAssignment(byte sectionId, Guid command)
        {
            bool success = IsCommandPresent(command);
            if (success)
                m_programmableSections[sectionId].Assignment = command;
            return success;
        }

        public void RemoveProgrammingAssignment(byte sectionId)
        {
            m_programmableSections[sectionId].Assignment = Guid.Empty;        
        }

        public void AddCommand(Command command)
        {
            // Command ids must be unique; a duplicate Guid throws instead of being added.
            if (IsCommandPresent(command.Id))
            {
                throw new InvalidOperationException("Command id already present");
            }

            m_commands.Add(command);
            InvalidateHash();
        }

        public void RemoveCommand(Guid id)
        {
            Command command = null;
            foreach (Command key in m_commands)
            {
                if (key.Id == id) {
                    command = key;
                    break;
                }
            }
            if (command != null)
                m_commands.Remove(command);
            // The hash is reset even when no command had that id. Sections still assigned to the
            // removed Guid keep that Guid.
            InvalidateHash();
        }

        public void ClearCommands()
        {
            m_commands.Clear();
            InvalidateHash();
        }

        public void SetProgrammableSectionFlag(int id, ProgrammableSection.Flags flags)
        {
            m_programmableSections[id].SectionFlags = flags;
        }

        public void Clear()
        {          
            // Resets the profile to empty while keeping the section array and its length; each
            // section loses its assignment and its flags.
            this.Name = string.Empty;
            this.Id = Guid.Empty;
            m_commands.Clear();
            for (int i = 0; i < m_programmableSections.Length; ++i)
            {
                m_programmableSections[i].Clear();
            }
            InvalidateHash();
        }
        /// <summary>
        /// Return if the command id was found in the commands
        /// </summary>
        /// <param name="id"></param>
        private bool IsCommandPresent(Guid id)
        {
            bool found = false;

            foreach (Command key in m_commands)
            {
                if (key.Id == id)
                {
                    found = true;
                    break;
                }
            }

            return found;
        }
        /// <summary>
        /// Invalidate the calculated hash.
        /// </summary>
        private void InvalidateHash()
        {
            m_hash = INVALID_HASH;
        }
    }
}
