/*
 * Starts the IDE: Bootstrap registers the fatal_error command, and Execute builds the main window,
 * records its handle and runs the message loop until the window closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Core.CoreOS.Graphics.Windowing;
using SolbeTec.Core.Utils;

namespace SolbeTec {
    public static class IDE {
        public static string OSVersionNumber;

        public static void Bootstrap() {
            Plugins.Command.register(@"fatal_error", FatalErrorWarning);
        }

        public static bool Execute(string[] _args, int _width, int _height) {
            Log.WriteLine(eLog.Info, "OS Version: {0}", OSVersionNumber);
            try {
                // On Mono this is where Windows Forms first needs the X display
                Application.EnableVisualStyles();
                var window = new MainWindow();
                window.ClientSize = new Size(_width, _height);
                // Reading Handle creates the native window now, so its handle is known before the
                // loop starts.
                PrimaryWindowDetails.Window = window.Handle;
                // Blocks until the window closes; only then does Execute return true.
                Application.Run(window);
                return true;
            }
            catch (Exception ex) {
                // An exception thrown from this block is logged with its innermost message, and
                // Execute returns false.
                Log.WriteLine(eLog.Error, "Unable to create the main window: {0}", ex.GetBaseException().Message);
                return false;
            }
        }

        public static void FatalErrorWarning() {
            MessageBox.Show("A fatal error has occurred in GameMaker Studio 2.\n\nPlease see the log for more details.", "GameMaker Studio 2", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
