/*
 * Starts the IDE process: it reads command-line options, checks the install on Windows and sets up
 * a native crash handler, then hooks unobserved task and unhandled exceptions. The minidump option
 * is parsed first because CheckDLLs passes it to the native handler. The platform file dialogs and
 * the restart and shutdown-block delegates are registered around IDE.Bootstrap, before IDE.Execute
 * takes over. If Execute reports failure on Windows, the collected log is written to a temp file
 * and named in a message box.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using Core.CoreOS.FileAPI;
using Core.CoreOS.Graphics.Windowing;
using Core.CoreOS.System;
using SolbeTec.Core.Utils;
using Path = System.IO.Path;
using Core.CoreOS;
using System.Net;

namespace SolbeTec {
    public class Program {
        /// <summary>
        /// Win32 call that attaches a reason text to a window, which Windows shows while that
        /// window holds back a shutdown; ShutdownBlockReasonDestroy clears it again.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ShutdownBlockReasonCreate(IntPtr hWnd, [MarshalAs(UnmanagedType.LPWStr)] string pwszReason);

        [DllImport("user32.dll")]
        public static extern bool ShutdownBlockReasonDestroy(IntPtr hWnd);

        /// <summary>
        /// Groups the native imports and helpers used to check the Windows install before the IDE
        /// starts. Main creates one instance for CheckDLLs and calls the static members directly.
        /// </summary>
        public class TestInstall
        {
            [DllImport("winmm.dll")]
            public static extern UInt32 timeBeginPeriod(UInt32 uMilliseconds);

            [DllImport("winmm.dll")]
            public static extern UInt32 timeEndPeriod(UInt32 uMilliseconds);

            [DllImport("kernel32.dll")]
            public static extern IntPtr LoadLibrary(string dllToLoad);

            [DllImport("kernel32.dll")]
            public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

            [DllImport("kernel32.dll")]
            public static extern bool FreeLibrary(IntPtr hModule);

            [DllImport("User32", CharSet = CharSet.Auto)]
            public static extern int MessageBox(int Hwnd, string text, string caption, int type);

            /// <summary>
            /// MessageBox style flags that are combined with a bitwise or: the result is a box with
            /// one OK button that is system-modal and stays above other windows.
            /// </summary>
            public static int MB_OK = 0;
            public static int MB_SYSTEM_MODAL = 0x00001000;

            /// <summary>
            /// Imports from a native library that set up the crash handler, its version strings,
            /// and the text and links of its report dialog.
            /// </summary>
            [DllImport("NativeBase.dll", CharSet=CharSet.Ansi)]
            public static extern void SetExceptionHandler(string _pProgramPathDir, string _programDir, string _ideVersion, int _minidumpType);

            [DllImport("NativeBase.dll", CharSet = CharSet.Ansi)]
            public static extern void SetExceptionHandlerRuntimeVersion(string _runtimeVersion);

            [DllImport("NativeBase.dll", CharSet = CharSet.Ansi)]
            public static extern void SetExceptionHandlerFormVersion(string _formVersion);

            [DllImport("NativeBase.dll", CharSet = CharSet.Ansi)]
            public static extern void DieDieDie();

            [DllImport("NativeBase.dll", CharSet = CharSet.Ansi)]
            public static extern void SetDialogTextStrings(string _faqButtonCaption, string _dialogCaption, string _fatalErrorHeaderCaption, string _problemHeaderCaption, string _blurb, string _sendButtonCaption, string _dontSendButtonCaption, string _legalBlurb, string _privacyPolicyButtonCaption, string _uploadCaption, string _uploadConfirmationMessage);

            [DllImport("NativeBase.dll", CharSet = CharSet.Ansi)]
            public static extern void SetDialogUrls(string _faqUrl, string _privacyPolicyUrl);

            /// <summary>
            /// Returns true only when the font library can be loaded. Before that check, it always
            /// sets up the native crash handler and starts the upload of any queued crash dumps, so
            /// these run even when the check then fails.
            /// </summary>
            public bool CheckDLLs()
            {
                string myAppDirName = "";
                string myAppDir = "";
                // The shared application data folder holds the handler's files; if looking it up
                // throws, a fixed path is used instead.
                try {
                    string programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    myAppDirName = "GameMakerStudio2";
                    myAppDir = Path.Combine(programData, myAppDirName);
                }
                catch (Exception) {
                    myAppDir = "c:\\programData\\GameMakerStudio2";
                }

                // Load our Native DLL and set up the exception handler
                string formVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();

                // m_minidumpType must already hold the value parsed in Main; the enum is passed as
                // its int value, 0 for minimal and 1 for full.
                SetExceptionHandler(myAppDir, myAppDirName, formVersion, (int) m_minidumpType);
                SetExceptionHandlerFormVersion("crash-0.2");

                // The eleven strings fill, in order, the report dialog's captions, body texts and
                // button labels.
                SetDialogTextStrings("To see what data this report contains, <a href=\"https://www.studio.example/legal/privacy\">click here</a>",
                                     "GameMaker Studio 2",
                                     "Fatal Exception!\n\nA fatal exception has occurred in GameMaker Studio 2 and the program needs to close.\n\nWe are sorry for the inconvenience.",
                                     "Please tell us about this problem",
                                     "An error report has been created so that we can examine and prevent issues like this. It would be very helpful if you could provide further details relating to the context of this event. Specifically, what you were working on immediately beforehand.",
                                     "Send",
                                     "Don't Send",
                                     "Our Privacy Policy and Cookie Policy governs the way we collect, store and process your data. We strongly recommend you take the time to read them.\n\nRight to withdraw consent: You have the right to withdraw consent at any time. If you wish to withdraw consent, you may do so via our Preference Centre, or by logging a ticket with our Helpdesk.\n\nIf you have any concerns about our use of data, please email our data controller at datacontroller@studio.example\nForm version: ",
                                     "Privacy Policy",
                                     "Upload Status",
                                     "Upload successful.");

                SetDialogUrls("https://www.studio.example/learn", "https://www.studio.example/legal/privacy");

                // The queue file sits in the same application data folder that was given to the
                // crash handler.
                string mdQueueFile = System.IO.Path.Combine(myAppDir, @"mdqueue.ini");
                ProcessCrashMinidumps(mdQueueFile);

                // Try to get the proper freetype to load
                try {
                    // The library is loaded only as a probe and is freed again at once; a non-null
                    // handle is the only case that returns true.
                    IntPtr module = LoadLibrary("freetype6.dll");
                    if (module != IntPtr.Zero) {
                        FreeLibrary(module);
                        return true;
                    } else
                    {
                        Log.WriteLine(eLog.Error, "unable to load the freetype6.dll - check that x64 VS2012 Visual C++ redistributable is installed properly, see https://www.microsoft.com/en-us/download/details.aspx?id=30679#");
                    }

                } catch (Exception ex) {
                    System.Console.WriteLine("ERROR:  " + ex.Message);
                }
                // Reached both when loading returns a null handle and when it throws, so the user
                // sees a system-modal error before false is returned.
                MessageBox(0, "GMS2 was unable to load its font support library.\n\n"
                            + "Please ensure you installed the Visual C++ component during GMS2's installer and rebooted if you were asked to do so.\n\n"
                            + "See https://help.studio.example/hc/en-us/articles/115002062812 for more information.", "Fatal Error", MB_OK | MB_SYSTEM_MODAL);
                return false;
            }

            /// <summary>
            /// Does nothing when the queue file is missing. Otherwise it starts the uploader hidden
            /// with the queue path and does not wait for it, and a failure to start is only printed
            /// to the console.
            /// </summary>
            public void ProcessCrashMinidumps(string _queueFile)
            {
                if (!System.IO.File.Exists(_queueFile))
                    return;

                try
                {
                    System.Diagnostics.Process process = new System.Diagnostics.Process();
                    process.StartInfo.FileName = "MiniDumpUploader.exe";
                    process.StartInfo.Arguments = "-d=false -du=true -q=\"" + _queueFile + "\" -ma=3 -mat=86400 -mu=2 -au=\"https://auth.studio.example/Dev/auth\"";
                    process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    process.Start();
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("Error running MiniDumpUploader process: " + ex);
                }
            }

             /// <summary>
             /// Writes the log to a new temp file and names that file in a message box.
             /// GetTempFileName creates a unique empty file; if it throws, a relative fallback name
             /// is used, which CreateText creates under the current directory. If writing fails as
             /// well, the log text itself goes into the box.
             /// </summary>
             public static void DumpLog(string _logText)
            {
                string tempFile;
                try
                {
                    tempFile = Path.GetTempFileName();
                }
                catch {
                    tempFile = "CAN_NOT_ALLOCATE_FILE";
                }

                try
                {
                    System.IO.StreamWriter sLog = System.IO.File.CreateText(tempFile);
                    sLog.Write(_logText);
                    sLog.Close();

                    MessageBox(0, "Fatal Error\nPlease see LOG file for more details\n\n" + tempFile, "Fatal Error", MB_OK | MB_SYSTEM_MODAL);
                } catch (Exception ) {
                    MessageBox(0, "Fatal Error: Can not create TEMP log file\n\n  '" + _logText, "Fatal Error", MB_OK | MB_SYSTEM_MODAL);
                }
            }

        }

        /// <summary>
        /// Defaults to minimal and is changed only by the --minidump option parsed in Main.
        /// </summary>
        static MiniDumpType m_minidumpType = MiniDumpType.kMinimal;

        enum MiniDumpType {
            kMinimal = 0,
            kFull = 0x1
        }

        [STAThread]
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        [System.Security.SecurityCritical]
        public static void Main(string[] _main_args) {
            // The or keeps the protocols already enabled and adds TLS 1.1 and 1.2 for outgoing web
            // requests.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            Console.WriteLine("Starting......");
            // Ok so parse our args, see if we match any valid params for us to use
            if (Platform.OSType == OSFamily.Windows)
            {
                for (int i = 0; i < _main_args.Length; i++)
                {
                    // Only an argument of the form --minidump=value is acted on; for example,
                    // --minidump=full selects full dumps, and any other value selects minimal
                    // ones.
                    string[] argParts = _main_args[i].Split('=');

                    if (argParts[0] == "--minidump")
                    {
                        // A bare --minidump has no part after an equals sign, so indexing [1]
                        // throws. The catch keeps the minimal default and goes on scanning later
                        // arguments.
                        try
                        {
                            m_minidumpType = argParts[1] == "full" ? MiniDumpType.kFull : MiniDumpType.kMinimal;
                        }
                        catch (IndexOutOfRangeException e)
                        {
                            System.Console.Out.WriteLine("Incorrect minidump arguments provided, defaulting to minimal minidump format. \n{0}", e.ToString());
                            continue;
                        }

                        // The first well-formed --minidump argument wins, and later ones are
                        // ignored.
                        break;
                    }
                }
            }

            if (Platform.OSType == OSFamily.Windows)
            {
                var test = new TestInstall();

                // On failure the process returns before any handlers or dialogs are set up; the
                // font check has already shown its error box.
                if (test.CheckDLLs() == false)
                {
                    Log.WriteLine(eLog.Error, "Unable to verify the installation... ejecting...");
                    // Ends a 1 ms timer resolution request through winmm, as the normal exit at
                    // the end of Main also does.
                    TestInstall.timeEndPeriod(1);
                    return;
                }
            }

            // Use the setting through the code - else running from VS on the source module directory fails on opening existing projects 
            System.Reflection.Assembly _entryassembly = System.Reflection.Assembly.GetEntryAssembly();
            if (_entryassembly != null) {
                string _path = Path.GetDirectoryName(_entryassembly.GetName().CodeBase);
                if (_path.StartsWith(@"file:\"))
                    _path = _path.Substring(6);
                if (_path.StartsWith(@"file:/"))
                    _path = _path.Substring(5);
                // Setting the working directory to the program's folder makes later relative paths
                // resolve from there rather than from where the process was launched.
                Environment.CurrentDirectory = _path;
            }
            // Catch unobserved exceptions 
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (sender, eventArgs) => {
                // Marking the exception observed stops the runtime from escalating it, and Handle
                // returning true for every inner exception means none is rethrown.
                eventArgs.SetObserved();

                eventArgs.Exception.Handle(ex => {
                    Log.WriteLine(eLog.Fatal, "--------------------------------------------------------------------------------");
                    Log.WriteLine(eLog.Fatal, "Unobserved Task Exception: {0}", ex.GetType());
                    Log.WriteLine(eLog.Fatal, "Exception message: {0}", ex.Message);
                    Log.WriteLine(eLog.Fatal, "Exception stack: {0}", ex.StackTrace);
                    Log.WriteLine(eLog.Fatal, "--------------------------------------------------------------------------------");

                    SolbeTec.IDE.FatalErrorWarning();

                    return true;
                });
            };

            // Catch thread exceptions
            AppDomain.CurrentDomain.UnhandledException += (object sender, UnhandledExceptionEventArgs _args) => {
                // Only one level of inner exception is logged below.
                Exception ex = (Exception)_args.ExceptionObject;

                Log.WriteLine(eLog.Fatal, "--------------------------------------------------------------------------------");
                Log.WriteLine(eLog.Fatal, "Unhandled Exception: {0}", ex.GetType());
                Log.WriteLine(eLog.Fatal, "Exception message: {0}", ex.Message);
                Log.WriteLine(eLog.Fatal, "Exception stack: {0}", ex.StackTrace);
                if (ex.InnerException != null) {
                    Log.WriteLine(eLog.Fatal, "----------------------------------------");
                    Log.WriteLine(eLog.Fatal, "Inner Exception: {0}", ex.InnerException.GetType());
                    Log.WriteLine(eLog.Fatal, "Inner Exception message: {0}", ex.InnerException.Message);
                    Log.WriteLine(eLog.Fatal, "Inner Exception stack: {0}", ex.InnerException.StackTrace);
                }

                Log.WriteLine(eLog.Fatal, "--------------------------------------------------------------------------------");

                // While the runtime is not terminating, the IDE shows its fatal error warning;
                // when it is terminating, the fatal_error plugin command runs instead.
                if (!_args.IsTerminating) {
                    SolbeTec.IDE.FatalErrorWarning();
                } else {
                    Plugins.Command.execute(@"fatal_error");
                }
            };

            // Only Windows and Linux register native dialogs; on any other OS family the
            // NativeFileAPI dialogs are left as they were.
            switch (Platform.OSType)
            {
                case OSFamily.Windows:
                    NativeFileAPI.OpenFileDialog = new FileAPI.OpenFileDialog_Windows();
                    NativeFileAPI.SaveFileDialog = new FileAPI.SaveFileDialog_Windows();
                    break;

                case OSFamily.Linux:
                    NativeFileAPI.OpenFileDialog = new global::Core.CoreOS.FileAPI.OpenFileDialog_Linux();
                    NativeFileAPI.SaveFileDialog = new global::Core.CoreOS.FileAPI.SaveFileDialog_Linux();
                    break;
            }


            // Bootstrap runs after the exception handlers and dialogs are in place, so anything
            // unhandled during it reaches the handlers above.
            SolbeTec.IDE.Bootstrap();

            var OSVersion = Environment.OSVersion.Version;
            // Stored as major.minor.build.revision, for example 10.0.19045.0.
            SolbeTec.IDE.OSVersionNumber = string.Format("{0}.{1}.{2}.{3}", OSVersion.Major, OSVersion.Minor, OSVersion.Build, OSVersion.Revision);

            // The restart and shutdown-block operations are handed to SystemRestart as delegates;
            // the two block delegates do nothing outside Windows.
            SystemRestart.PlatformRestart = Application.Restart;
            SystemRestart.ShutdownReasonCreate = ShutdownBlockCreate;
            SystemRestart.ShutdownReasonDestroy = ShutdownBlockDestroy;

            // When Execute returns false on Windows, the collected log is dumped for the user; any
            // exception while doing so is swallowed so that shutdown continues.
            if (!SolbeTec.IDE.Execute(_main_args, 1024, 768) && Platform.OSType == OSFamily.Windows) {
                try {

                    TestInstall.DumpLog(Log.GetLog());
                }
                catch {}
            }

            if (Platform.OSType == OSFamily.Windows)
            {
                TestInstall.timeEndPeriod(1);
            }
        }

        //-----------------------------------------------------------------------
        // Shutdown blocking code we need to make sure we do not restart when doing an update.
        //-----------------------------------------------------------------------
        static void ShutdownBlockCreate(string _reason)
        {
            if (Platform.OSType == OSFamily.Windows)
            {
                // The reason is attached to PrimaryWindowDetails.Window, the handle that
                // ShutdownBlockDestroy later clears.
                ShutdownBlockReasonCreate(PrimaryWindowDetails.Window, _reason);
            }
        }

        static void ShutdownBlockDestroy()
        {
            if (Platform.OSType == OSFamily.Windows)
            {
                // Clears the reason that ShutdownBlockCreate set on the same window.
                ShutdownBlockReasonDestroy(PrimaryWindowDetails.Window);
            }
        }
    }
}
