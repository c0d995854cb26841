using System;

using Zalvazo.Helpers;

namespace Zalvazo.ProfileControl.StoredProfiles
{
    /// <summary>
    /// An action consists of usage, page, endpoint, value and timeout. 
    /// It allows for simulation or both mouse and keyboard input.
    /// </summary>
    public sealed class Action
    {
        /// <summary>
        /// End point values
        /// </summary>
        public enum EndPointType : byte
        {
            Invalid = 0,
            Keyboard = 1,
            Mouse = 2,
            Consumer = 3,
        }

        /// <summary>
        /// The endpoint type.
        /// </summary>
        public EndPointType EndPoint { get; private set; }
        /// <summary>
        /// The USB page.
        /// </summary>
        public UInt16 Page { get; private set; }
        /// <summary>
        /// The USB usage.
        /// </summary>
        public UInt16 Usage { get; private set; }
        /// <summary>
        /// 0 or 1. Use as a toggle.
        /// </summary>
        public byte Value { get; private set; }
        /// <summary>
        /// Use for delayed events.
        /// </summary>
        public UInt16 Timeout { get; private set; }

        /// <summary>
        /// Sums the five fields, so the result ignores field order. Page 1 with usage 2 hashes the
        /// same as page 2 with usage 1. Equality still compares each field.
        /// </summary>
        public UInt64 Hash
        {
            // The sum is done in int before the cast, and its largest value (3 × 65535 + 255 + 3)
            // fits. For example, keyboard page 0x07, usage 0x04, value 1, timeout 0 gives 7 + 4 +
            // 1 + 0 + 1 = 13.
            get { return (UInt64)(Page + Usage + Value + Timeout + (byte)EndPoint); }
        }
        /// <summary>
        /// Construct an action.
        /// </summary>
        public Action(EndPointType endPoint, UInt16 page, UInt16 usage, byte value, UInt16 timeout)
        {
            SetDefaults();
            this.EndPoint = endPoint;
            this.Page = page;
            this.Usage = usage;
            this.Value = value;
            this.Timeout = timeout;
        }

        /// <summary>
        /// object.Equals is used for the null tests because == here would call this operator again.
        /// Two nulls are equal, one null is never equal, and otherwise all five fields must match.
        /// </summary>
        public static bool operator ==(Action x, Action y)
        {
            if (object.Equals(x, null) && object.Equals(y, null))
                return true;

            if (object.Equals(x, null))
                return false;

            if (object.Equals(y, null))
                return false;

            if (x.Page != y.Page)
                return false;
            if (x.Usage != y.Usage)
                return false;
            if (x.Value != y.Value)
                return false;
            if (x.Timeout != y.Timeout)
                return false;
            if (x.EndPoint != y.EndPoint)
                return false;

            return true;
        }

        public static bool operator !=(Action x, Action y)
        {
            return !(x == y);
        }

        /// <summary>
        /// A non-Action argument becomes null through "as", so the result is false because this
        /// instance is not null.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this == (obj as Action);
        }

        /// <summary>
        /// Equal actions have equal field sums, so equal actions always give equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return Hash.GetHashCode();
        }

        private void SetDefaults()
        {
            this.EndPoint = EndPointType.Invalid;
            this.Page = 0;
            this.Usage = 0;
            this.Value = 0;
            this.Timeout = 0;
        }
    }
}
