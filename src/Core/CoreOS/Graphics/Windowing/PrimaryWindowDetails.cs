using System;

namespace Core.CoreOS.Graphics.Windowing {
    /// <summary>
    /// The handle is IntPtr.Zero until then. The shutdown-block calls pass it to Windows.
    /// </summary>
    public static class PrimaryWindowDetails {
        // Handle of the IDE's main window, set when IDE.Execute creates it
        public static IntPtr Window;
    }
}
