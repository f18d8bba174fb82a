/*
 * Edits one text file: Open and Save As configure the shared dialog objects in NativeFileAPI and
 * show them, and on success they read or write the editor text and record the chosen path in
 * filePath and the caption. The error callback only logs, so it leaves the editor, path and title
 * as they were.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Core.CoreOS.FileAPI;
using SolbeTec.Core.Utils;

namespace SolbeTec {
    // The IDE's main window: a File menu that opens and saves files through the platform's native dialogs, and an editor pane
    public class MainWindow : Form {
        const string Caption = "GameMaker Studio 2";

        TextBox editor = new TextBox();
        /// <summary>
        /// Path of the file last opened or saved; null until the first success.
        /// </summary>
        string filePath;

        public MainWindow() {
            Text = Caption;

            var file = new ToolStripMenuItem("File");
            file.DropDownItems.Add("Open...", null, OpenFile);
            file.DropDownItems.Add("Save As...", null, SaveFileAs);
            var menu = new MenuStrip();
            menu.Items.Add(file);

            editor.Multiline = true;
            editor.ScrollBars = ScrollBars.Both;
            editor.Dock = DockStyle.Fill;

            Controls.Add(editor);
            Controls.Add(menu);
            MainMenuStrip = menu;
        }

        /// <summary>
        /// Builds a new list on each call, pairing a description with a file pattern, so each
        /// dialog gets its own copy.
        /// </summary>
        static List<Tuple<string, string>> Filters() {
            return new List<Tuple<string, string>> {
                Tuple.Create("GML Scripts (*.gml)", "*.gml"),
                Tuple.Create("All Files (*.*)", "*.*")
            };
        }

        void OpenFile(object _sender, EventArgs _e) {
            // The dialog object is shared, so settings not set here, such as InitialDirectory,
            // keep their earlier values.
            OSOpenFileDialog dialog = NativeFileAPI.OpenFileDialog;
            dialog.Title = "Open";
            dialog.SelectFolder = false;
            dialog.MultiSelect = false;
            dialog.Filters = Filters();
            dialog.ShowDialog(_results => {
                // With single-file selection, the first result is the chosen path.
                string path = (string)_results[0];
                editor.Text = File.ReadAllText(path);
                ShowFile(path);
            }, LogFileError);
        }

        void SaveFileAs(object _sender, EventArgs _e) {
            OSSaveFileDialog dialog = NativeFileAPI.SaveFileDialog;
            // Before any file is shown filePath is null, and both Path calls then give null.
            dialog.FileName = Path.GetFileName(filePath);
            dialog.InitialDirectory = Path.GetDirectoryName(filePath);
            dialog.Filters = Filters();
            dialog.ShowDialog(_results => {
                string path = (string)_results[0];
                File.WriteAllText(path, editor.Text);
                ShowFile(path);
            }, LogFileError);
        }

        void ShowFile(string _path) {
            filePath = _path;
            Text = Caption + " - " + Path.GetFileName(_path);
        }

        static void LogFileError(FileError _error, string _message) {
            Log.WriteLine(eLog.Error, "File dialog: {0} {1}", _error, _message);
        }
    }
}
