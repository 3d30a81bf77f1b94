using System;
using Matrox.MatroxImagingLibrary;

namespace VisionCommon
{
    /// <summary>
    /// Compares the MIL that is installed with the one this program is built for: its version, and
    /// its type (32 or 64 bits), which must match the program's.
    /// </summary>
    public static class VersionChecker
    {
        private const int ExpectedMilVersion = 10;

        public static bool CheckMilVersionAndType()
        {
            return GetMilVersion() == ExpectedMilVersion && GetMilType() == IntPtr.Size * 8;
        }

        public static int GetMilVersion()
        {
            MIL_INT version = 0;
            MIL.MappInquire(MIL.M_DEFAULT, MIL.M_VERSION, ref version);
            return (int)version;
        }

        public static int GetMilType()
        {
            MIL_INT bitness = 0;
            MIL.MappInquire(MIL.M_DEFAULT, MIL.M_PLATFORM_BITNESS, ref bitness);
            return (int)bitness;
        }
    }
}
