/*
 * Tests startup, logging and commands; test parallelism is off because they share static state
 * such as Log, Command and the open forms.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Core.CoreOS.FileAPI;
using Core.CoreOS.Graphics.Windowing;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameMakerStudio.Tests {
    public class StartTests {
        [Fact]
        public void MainOpensTheWindowWithTheLinuxDialogsAndReturnsWhenItCloses() {
            Size clientSize = Size.Empty;
            bool handleMatches = false;
            // The timer ticks on the UI thread once Main's message loop runs, so it can inspect
            // and then close the window.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) => {
                timer.Stop();
                Form window = Application.OpenForms[0];
                clientSize = window.ClientSize;
                handleMatches = PrimaryWindowDetails.Window == window.Handle;
                // Closing the window ends Application.Run, letting Main return to the asserts.
                window.Close();
            };
            timer.Start();

            Program.Main(new string[0]);

            Assert.Equal(new Size(1024, 768), clientSize);
            Assert.True(handleMatches);
            Assert.IsType<OpenFileDialog_Linux>(NativeFileAPI.OpenFileDialog);
            Assert.IsType<SaveFileDialog_Linux>(NativeFileAPI.SaveFileDialog);
        }

        [Fact]
        public void LogFormatsItsLinesAndKeepsThemInOrderWithTheirLevels() {
            Log.WriteLine(eLog.Error, "first {0}", 1);
            Log.WriteLine(eLog.Fatal, "second {0}", "two");

            string log = Log.GetLog();
            // AppendLine ends each line with Environment.NewLine, so the two entries must appear
            // adjacent and in order.
            Assert.Contains("Error: first 1" + Environment.NewLine + "Fatal: second two", log);
        }

        [Fact]
        public void CommandRunsARegisteredCommandAndLogsAnUnknownOne() {
            int runs = 0;
            // runs counts the calls, so the assert can tell that the action ran exactly once.
            Command.register("test_command", () => runs++);

            Command.execute("test_command");
            Command.execute("no_such_command");

            Assert.Equal(1, runs);
            // The unknown name is logged at Error level, not thrown.
            Assert.Contains("Error: Unknown command: no_such_command", Log.GetLog());
        }
    }
}
