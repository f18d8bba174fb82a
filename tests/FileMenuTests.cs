using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Core.CoreOS.FileAPI;
using SolbeTec;
using Xunit;

namespace GameMakerStudio.Tests {
    // Drives the IDE's File menu and Mono's real dialogs from a Timer on the UI thread, one step a tick
    public class FileMenuTests {
        /// <summary>
        /// First throws while no MainWindow is open, so a step that calls this must run after
        /// Application.Run shows it.
        /// </summary>
        static Form Window() {
            return Application.OpenForms.OfType<MainWindow>().First();
        }

        /// <summary>
        /// PerformClick runs the handler at once. A dialog it opens blocks this tick in a nested
        /// loop, where the next timer, already started, answers it.
        /// </summary>
        static void Click(string _item) {
            var menu = Window().MainMenuStrip;
            ((ToolStripMenuItem)menu.Items[0]).DropDownItems.Cast<ToolStripItem>().First(i => i.Text == _item).PerformClick();
        }

        // Answers the dialog on top with _fileName and _button; false while it isn't shown yet
        static bool Answer(string _fileName, string _button) {
            // The last visible form is taken as the topmost. While that is still the main window,
            // the dialog has not appeared yet.
            Form dialog = Application.OpenForms.Cast<Form>().Last(f => f.Visible);
            if (dialog is MainWindow)
                return false;
            var controls = dialog.Controls.Cast<Control>();
            Control label = controls.First(c => c.Text == "File name:");
            // The file-name box is found as the ComboBox level with its label.
            controls.OfType<ComboBox>().First(c => c.Top == label.Top).Text = _fileName;
            controls.OfType<Button>().First(b => b.Text == _button).PerformClick();
            return true;
        }

        [Fact]
        public void OpenAndSaveAsGoThroughTheNativeDialogsAndACancelChangesNothing() {
            // A fresh random folder for each run, removed only when every assert passes.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string script = Path.Combine(dir, "script.gml");
            string saved = Path.Combine(dir, "saved.gml");
            string cancelled = Path.Combine(dir, "cancelled.gml");
            File.WriteAllText(script, "show_debug_message(\"hello\");");
            string openedText = null, openedTitle = null, savedTitle = null, cancelledText = null, cancelledTitle = null;

            // A step returns false to be run again on the next tick, and each Answer does so until
            // its dialog is up. The last step closes the window, which ends Program.Main.
            Func<bool>[] steps = {
                // Mono starts a dialog with no InitialDirectory in the folder it last used, and warns when that is gone
                () => { NativeFileAPI.OpenFileDialog.InitialDirectory = dir; Click("Open..."); return true; },
                () => Answer(script, "Open"),
                () => { openedText = Window().Controls.OfType<TextBox>().First().Text; openedTitle = Window().Text; return true; },
                () => { Click("Save As..."); return true; },
                () => Answer(saved, "Save"),
                () => { savedTitle = Window().Text; Click("Open..."); return true; },
                () => Answer(script, "Cancel"),
                () => { Click("Save As..."); return true; },
                () => Answer(cancelled, "Cancel"),
                () => { cancelledText = Window().Controls.OfType<TextBox>().First().Text; cancelledTitle = Window().Text; Window().Close(); return true; },
            };
            // Mono fires no timer again while its own Tick runs, so each tick is a new timer, started before a step that shows a dialog
            int step = 0;
            // Declared first so the lambda can call itself.
            Action schedule = null;
            schedule = () => {
                var timer = new Timer { Interval = 300 };
                timer.Tick += (s, e) => {
                    // One tick per timer: disposing stops it before the step runs.
                    timer.Dispose();
                    if (step >= steps.Length)
                        return;
                    // The counter advances and the next timer starts before the step runs, so that
                    // timer is live while the step blocks in a dialog. A false result rewinds the
                    // counter, and that timer retries the step.
                    int current = step++;
                    schedule();
                    if (!steps[current]())
                        step = current;
                };
                timer.Start();
            };
            schedule();

            // Runs the whole IDE on the test thread and returns when the main window closes. With
            // no arguments the minidump type stays minimal.
            Program.Main(new string[0]);

            Assert.Equal("show_debug_message(\"hello\");", openedText);
            Assert.Equal("GameMaker Studio 2 - script.gml", openedTitle);
            Assert.Equal(openedText, File.ReadAllText(saved));
            Assert.Equal("GameMaker Studio 2 - saved.gml", savedTitle);
            // The two cancels must leave the editor text, the title and the disk unchanged.
            Assert.Equal(openedText, cancelledText);
            Assert.Equal(savedTitle, cancelledTitle);
            Assert.False(File.Exists(cancelled));
            Directory.Delete(dir, true);
        }
    }
}
