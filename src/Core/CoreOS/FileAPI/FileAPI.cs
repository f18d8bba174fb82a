using System;
using System.Collections.Generic;

namespace Core.CoreOS.FileAPI {
    /// <summary>
    /// Dialogs report Cancelled only when the user cancels an open dialog. Every other non-OK
    /// answer is NotExist, and so is a cancel in the save dialog.
    /// </summary>
    public enum FileError {
        Cancelled,
        NotExist
    }

    // Called with a List<string> (several files or a folder), one file name, or a file name and the chosen filter's 0-based index
    public delegate void FileOpCompleteCallback(params object[] _results);

    /// <summary>
    /// The shown dialogs always pass an empty message. Callers may pass null, and nothing is
    /// reported then.
    /// </summary>
    public delegate void FileOpErrorCallback(FileError _error, string _message);

    public abstract class OSOpenFileDialog {
        public bool SelectFolder;
        public string InitialDirectory;
        public bool ShowNewFolder;
        /// <summary>
        /// Each pair is a description and a pattern, such as ("All Files (*.*)", "*.*"). List order
        /// sets the filter index.
        /// </summary>
        public List<Tuple<string, string>> Filters = new List<Tuple<string, string>>();
        public bool MultiSelect;
        public string Title;

        public abstract void ShowDialog(FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror);
    }

    public abstract class OSSaveFileDialog {
        public string InitialDirectory;
        public string FileName;
        public List<Tuple<string, string>> Filters = new List<Tuple<string, string>>();

        public abstract void ShowDialog(FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror);
    }

    // The platform's dialogs, registered by Program.Main
    public static class NativeFileAPI {
        public static OSOpenFileDialog OpenFileDialog;
        public static OSSaveFileDialog SaveFileDialog;
    }

    // Mono's Windows Forms shows the same dialogs on Linux
    public class OpenFileDialog_Linux : SolbeTec.FileAPI.OpenFileDialog_Windows {
    }

    public class SaveFileDialog_Linux : SolbeTec.FileAPI.SaveFileDialog_Windows {
    }
}
