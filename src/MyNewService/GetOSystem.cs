/*
 * Tells whether the running system is Windows XP, 7 or 10 by matching the NT platform and an exact
 * major.minor version.
 */
using System;

namespace MyNewService
{
    class GetOSystem
    {
        public bool IsWindowsXP()
        {
            return IsWindowsVersion(5, 1);
        }

        public bool IsWindows7()
        {
            return IsWindowsVersion(6, 1);
        }

        public bool IsWindows10()
        {
            return IsWindowsVersion(10, 0);
        }

        private static bool IsWindowsVersion(int major, int minor)
        {
            OperatingSystem os = Environment.OSVersion;
            // Both numbers must match exactly, so Windows 8.1, which reports 6.3, answers false to
            // all three.
            return os.Platform == PlatformID.Win32NT && os.Version.Major == major && os.Version.Minor == minor;
        }
    }
}
