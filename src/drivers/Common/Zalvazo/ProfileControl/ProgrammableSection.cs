/*
 * Holds one programmable section's command assignment, by command Guid, and its flags; Guid.Empty
 * means unassigned, and Clear returns both to their empty values.
 */
using System;

namespace Zalvazo.ProfileControl.StoredProfiles
{
    public sealed class ProgrammableSection
    {
        /// <summary>
        /// A value used to mark the section is unassigned.
        /// </summary>
        public const byte UNASSIGNED = 0xFF;

        [Flags]
        public enum Flags : uint
        {
            None = 0x00000000,
            Latched = 0x00000001,
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ProgrammableSection()
        {
            Clear();
        }

        public Guid Assignment { get; set; }

        public Flags SectionFlags { get; set; }

        public bool IsAssigned
        {
            get
            {
                // Assignment is not checked against the profile's commands here;
                // Profile.InsertProgrammingAssignment does that.
                return Assignment != Guid.Empty;
            }
        }

        public void Clear()
        {
            Assignment = Guid.Empty;
            SectionFlags = Flags.None;
        }
    }
}
