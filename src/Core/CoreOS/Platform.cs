using System;

namespace Core.CoreOS {
    public enum OSFamily {
        Windows,
        Linux
    }

    /// <summary>
    /// Any PlatformID other than Win32NT, such as Unix or MacOSX, counts as Linux.
    /// </summary>
    public static class Platform {
        // The family of the OS we run on: Windows, or Linux under Mono
        public static OSFamily OSType = Environment.OSVersion.Platform == PlatformID.Win32NT ? OSFamily.Windows : OSFamily.Linux;
    }
}
