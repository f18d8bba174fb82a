/*
 * Implements the Windows open and save dialogs on top of WinForms. Options come from the
 * base-class properties, and results go back through the two callbacks passed to ShowDialog. The
 * open dialog becomes a folder picker when SelectFolder is set; otherwise both dialogs turn the
 * Filters pairs into a WinForms filter string. Each dialog is shown inside a loop of up to three
 * tries. Any exception is printed to the console and followed by a 500 ms pause and another try,
 * and after three failures neither callback runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Core.CoreOS.FileAPI;

namespace SolbeTec.FileAPI
{
    public class OpenFileDialog_Windows : OSOpenFileDialog
    {

        /// <summary>
        /// _onerror may be null and is then skipped, but _oncomplete is called without a check, so
        /// it must be set.
        /// </summary>
        public override void ShowDialog(FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror)
        {
            if (SelectFolder)
            {
                var dialog = new FolderBrowserDialog();

                dialog.SelectedPath = InitialDirectory;

                dialog.ShowNewFolderButton = ShowNewFolder;

                // A try ends by setting NTries to 0 once a result has been handed to a callback.
                // An exception thrown inside a callback also counts as a failed try, so the dialog
                // is shown again.
                int NTries = 3;
                while (NTries > 0)
                {
                    try
                    {
                        var result = dialog.ShowDialog();

                        if (result == DialogResult.OK) {
                            // The folder path is wrapped in a one-item list, so the callback gets
                            // the same shape as a multi-select file result.
                            var resultslist = new List<string>();
                            resultslist.Add(dialog.SelectedPath);

                            _oncomplete(resultslist);
                        } else  if (_onerror != null) {
                            // Cancel maps to Cancelled, and every other non-OK result is reported
                            // as NotExist, each with an empty message.
                            FileError err = result == DialogResult.Cancel ? FileError.Cancelled : FileError.NotExist;
                            _onerror(err, "");
                        }

                        NTries=0;
                    }
                    catch (Exception e) {
                        Console.WriteLine(e.Message);
                        NTries--;

                        System.Threading.Thread.Sleep(500);
                    }
                }

            }
            else
            {


                var openFileDialog = new OpenFileDialog();
                openFileDialog.InitialDirectory = InitialDirectory;
        
                string _Filter = string.Empty;
                // Each (description, pattern) pair is written as description|pattern| and the
                // trailing bar is cut later; for example ("Images","*.png") and ("All","*.*") give
                // Images|*.png|All|*.*.
                foreach (Tuple<string, string> fil in Filters)
                {
                    _Filter += fil.Item1 + "|" + fil.Item2;
                    _Filter += "|";
                }

                openFileDialog.ShowHelp = false;
                openFileDialog.AutoUpgradeEnabled = true;
                openFileDialog.ShowReadOnly = false;

                // TrimEnd strips the separator left after the last pair; with no filters the
                // string stays empty.
                openFileDialog.Filter = _Filter.TrimEnd('|');
                openFileDialog.Multiselect = MultiSelect;

                // A null or empty Title leaves the dialog's default caption.
                if (!String.IsNullOrEmpty(Title))
                    openFileDialog.Title = Title;

                int NTries = 3;
                while (NTries > 0)
                {
                    try
                    {
                        var result = openFileDialog.ShowDialog();

                        if (result == DialogResult.OK)
                        {
                            // With Multiselect on, every selected path goes to the callback as a
                            // list; otherwise only the single FileName string is passed.
                            if (openFileDialog.Multiselect)
                            {
                                _oncomplete(openFileDialog.FileNames.ToList());
                            }
                            else
                            {
                                _oncomplete(openFileDialog.FileName);
                            }
                        }
                        else if (_onerror != null) {
                            FileError err = result == DialogResult.Cancel ? FileError.Cancelled : FileError.NotExist;
                            _onerror(err, "");
                        }
                        NTries=0;
                    }
                    catch (Exception e) {
                        Console.WriteLine(e.Message);
                        NTries--;

                        System.Threading.Thread.Sleep(500);
                    }
                }
            }
        }
    }

    public class SaveFileDialog_Windows : OSSaveFileDialog
    {
        public override void ShowDialog(FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror)
        {
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = InitialDirectory;
            saveFileDialog.FileName = FileName;

            saveFileDialog.AutoUpgradeEnabled = true;
            // OverwritePrompt asks before replacing an existing file. CreatePrompt is off, so a
            // new file name is accepted without asking.
            saveFileDialog.CreatePrompt = false;
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.ShowHelp = false;

            string _filter = string.Empty;
            foreach (Tuple<string, string> fil in Filters)
            {
                // The separator is written only between pairs, which gives the same string as the
                // open dialog's filter without a trim.
                if (!string.IsNullOrEmpty(_filter))
                    _filter += "|";
                _filter += fil.Item1 + "|" + fil.Item2;
            }
            saveFileDialog.Filter = _filter;

            int NTries = 3;
            while (NTries > 0)
            {
                try
                {

                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        // WinForms FilterIndex counts from 1, so subtracting 1 gives the
                        // zero-based position of the chosen pair in Filters.
                        _oncomplete(saveFileDialog.FileName, saveFileDialog.FilterIndex - 1);
                    }
                    else if (_onerror != null) {
                        // Unlike the open dialog, any non-OK result here, Cancel included, is
                        // reported as NotExist.
                        _onerror(FileError.NotExist, "");
                    }
                    NTries=0;
                }
                catch (Exception e) {
                    Console.WriteLine(e.Message);
                    NTries--;

                    System.Threading.Thread.Sleep(500);
                }
            }
        }
    }

}
