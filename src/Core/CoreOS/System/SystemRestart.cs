/*
 * Static restart and shutdown-reason hooks, null until something assigns them.
 */
using System;

namespace Core.CoreOS.System {
    public static class SystemRestart {
        public static Action PlatformRestart;
        public static Action<string> ShutdownReasonCreate;
        public static Action ShutdownReasonDestroy;
    }
}
