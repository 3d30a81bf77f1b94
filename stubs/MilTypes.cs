// Stand-in for the value types of the Matrox Imaging Library (MIL), which no registry serves.
// Written from the calls in src/: identifiers and integers over a 64-bit value, and the MIL exception.
using System;

namespace Matrox.MatroxImagingLibrary
{
    public struct MIL_ID : IEquatable<MIL_ID>
    {
        internal readonly long Value;

        internal MIL_ID(long value)
        {
            Value = value;
        }

        public static explicit operator MIL_ID(long value) => new MIL_ID(value);
        public static explicit operator MIL_ID(MIL_INT value) => new MIL_ID(value.Value);
        public static implicit operator MIL_INT(MIL_ID id) => id.Value;
        public static bool operator ==(MIL_ID a, MIL_ID b) => a.Value == b.Value;
        public static bool operator !=(MIL_ID a, MIL_ID b) => a.Value != b.Value;
        public bool Equals(MIL_ID other) => Value == other.Value;
        public override bool Equals(object obj) => obj is MIL_ID other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }

    public struct MIL_INT : IEquatable<MIL_INT>
    {
        internal readonly long Value;

        private MIL_INT(long value)
        {
            Value = value;
        }

        public static implicit operator MIL_INT(long value) => new MIL_INT(value);
        public static explicit operator int(MIL_INT value) => (int)value.Value;
        public static MIL_INT operator &(MIL_INT a, MIL_INT b) => a.Value & b.Value;
        public static bool operator ==(MIL_INT a, MIL_INT b) => a.Value == b.Value;
        public static bool operator !=(MIL_INT a, MIL_INT b) => a.Value != b.Value;
        public bool Equals(MIL_INT other) => Value == other.Value;
        public override bool Equals(object obj) => obj is MIL_INT other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }

    public struct MIL_WINDOW_HANDLE
    {
        internal readonly IntPtr Handle;

        private MIL_WINDOW_HANDLE(IntPtr handle)
        {
            Handle = handle;
        }

        public static explicit operator MIL_WINDOW_HANDLE(IntPtr handle) => new MIL_WINDOW_HANDLE(handle);
    }

    public class MILException : Exception
    {
        public MILException(string message) : base(message)
        {
        }
    }
}
