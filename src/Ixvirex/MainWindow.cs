/*
 * Runs a timer-driven update check and then starts the game. Initialize parses the command-line
 * arguments, reads saved version values from the current user's registry key and creates the
 * CheckForUpdates iterator. A 16 ms timer then advances that iterator at most once per accumulated
 * second, and each yielded step number sets the progress-bar target. The steps fetch versions,
 * compare MD5 and CRC values, download the game and decompress it on a worker thread. When the
 * iterator ends with the work finished, GoPlay on the UI thread saves the new values to the
 * registry and launches the game. Any error shows a message box, stops the timer and closes the
 * window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Windows;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Timers;
using System.Threading;
using System.Diagnostics;
using CompressProject;

namespace Ixvirex
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// This static guard makes the Loaded handler's setup run once per process, even if Loaded
        /// fires again.
        /// </summary>
        private static bool isWorkActivated = false;
        /// <summary>
        /// This is set by the first constructed window. Later windows close themselves in the
        /// constructor, and calculateOpacity reaches the shortcut tip through this field.
        /// </summary>
        public static MainWindow MyWindow = null;
        public static GoogleAnalyticsV3 googleAnalytics = null;

        /// <summary>
        /// The compiler removes calls to this method unless SHOW_LOG is defined. A line is appended
        /// only when the log file already exists, so nothing is written while fullLogPath is empty
        /// or the file has not been created.
        /// </summary>
        [Conditional("SHOW_LOG")]
        private void WriteTxtLog(string contend)
        {
            if (string.IsNullOrEmpty(fullLogPath))
                return;
            // 檢查檔案是否存在
            if (System.IO.File.Exists(fullLogPath))
            {
                using (System.IO.StreamWriter sw = System.IO.File.AppendText(fullLogPath))
                    sw.WriteLine(contend);
            }
        }
            
        public static string fullLogPath = string.Empty;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so appTimer_Tick sends every
        /// UI change through the Dispatcher.
        /// </summary>
        private System.Timers.Timer appTimer = new System.Timers.Timer();
        /// <summary>
        /// This is the folder of the running executable followed by a separator. The game folder,
        /// the downloaded archive path and the launcher paths are all built from it.
        /// </summary>
        private static string FOLDER_PATH_PERSISTENT = AppDomain.CurrentDomain.BaseDirectory + System.IO.Path.DirectorySeparatorChar;
        private const string FILE_FOLDER_NAME = "Game";
        private const string FILE_EXE_NAME = "gunsrush.exe";
        private string UPDATER_SETTING_VER_URL = "http://updates.example/gunsrush/ver.php?updater_setting_ver";
        private string VER_URL = "http://updates.example/gunsrush/ver.php?client_version";
        private string BUNDLE_PARAM_URL = "http://updates.example/gunsrush/ClientCheckCopy.php";
        private const string FILE_TEST_BATCH_NAME = "pc_test.bat";
        private const string kSAVE_GUEST_ID_EXE_NAME = "datarun.exe";

        /// <summary>
        /// The MD5 reported for the current asset URL in this run. It is written to the registry
        /// only by GoPlay, after a successful run.
        /// </summary>
        private string mMD5Version = string.Empty;
        /// <summary>
        /// The client versions the server accepts. The version read from the asset source must be
        /// one of them, or the flow stops.
        /// </summary>
        private List<string> mRequireVersions = new List<string>();

        private string mName_updaterSettingVersion = "ixvirex_gunsrush_updater_ver";
        /// <summary>
        /// CheckRegistryPath loads these values and the flow compares them with this run's results.
        /// They stay empty when the key is new or unreadable, and then the MD5 comparison fails and
        /// forces a download.
        /// </summary>
        private string mValue_updaterSettingVersion = string.Empty;
        private string mName_md5version = "ixvirex_gunsrush_MD5_ver";
        private string mValue_md5version = string.Empty;

        /// <summary>
        /// The file name of the downloaded archive inside FOLDER_PATH_PERSISTENT. Decompression
        /// reads this file and GoPlay deletes it.
        /// </summary>
        private string DownloadFileName_md5version = "MD5File";

        private string mName_GunsrushFileCRC = "ixvirex_gunsrush_main_crc";
        private string mGunsrushFile_CRC = string.Empty;

        private string mName_shortcut = "ixvirex_gunsrush_shortcut";
        private string mName_ExePath = "ixvirex_gunsrush_updater_folder";
        private string registrySubKey = @"Software\Ixvirex Inc.\GUNS RUSH";


        /// <summary>
        /// The CheckForUpdates iterator. Its Current value sets the progress-bar target, and only
        /// appTimer_Tick calls its MoveNext.
        /// </summary>
        private IEnumerator<int> m_routine;
        private string Asset_URL;
        private bool mForceUpdate;

        /// <summary>
        /// These are the step numbers yielded by CheckForUpdates. A yielded value v sets the bar
        /// target to (v + 1) * 100, so DeleteAllFiles (2) aims at 300 and DecompressionCompleted
        /// (10) aims at 1100.
        /// </summary>
        private enum ProgressType
        {
            //int        state: step functions
            GetUpdaterSettingVersion = 1,
            DeleteAllFiles                  , // 2
            GetBundleURL                    , // 3
            CompareMD5                      , // 4
            GetRequireClientVersion         , // 5
            CompareClientVersion            , // 6
            DownloadBatchFile               , // 7
            Downloading                     , // 8
            DecompressionStart              , // 9
            DecompressionCompleted          , // 10
        }


        /// <summary>
        /// Empty means online mode. A server= argument fills it and switches the flow to the
        /// test-server path.
        /// </summary>
        private string mTestServer = "";
        /// <summary>
        /// Holds every argument except server= and force_update, each followed by a space. It is
        /// checked for RunMD5Check and then passed on to the game.
        /// </summary>
        private System.Text.StringBuilder argu_sb = new System.Text.StringBuilder();


        private string GameFolder = FOLDER_PATH_PERSISTENT + FILE_FOLDER_NAME + System.IO.Path.DirectorySeparatorChar.ToString();

        private bool mIsDownloading = false;
        private bool isShortcutCreatedInRegistry = false;

        private int mDownloadProgressing = 0;
        /// <summary>
        /// The tick length in milliseconds. It is also added to workStepInterval and passed to
        /// calculateOpacity as elapsed time, so all timing assumes ticks arrive on schedule.
        /// </summary>
        private double appTimerInterval = 16;
        /// <summary>
        /// The decompression thread writes this when GZip.Decompress returns. It stays null until
        /// then, and the timer uses that to hold the iterator at DecompressionStart.
        /// </summary>
        private CompressProject.GZipResult mGZipResult = null;
        private System.Threading.Thread m_decompressThread = null;

        /// <summary>
        /// How far the green bar moves per UpdateBar call. It drops to 1 once the flow waits for
        /// decompression and stays there.
        /// </summary>
        private int barForwardValue = 2;
        /// <summary>
        /// Milliseconds accumulated since the last iterator step. A step runs once this reaches
        /// 1000.
        /// </summary>
        private double workStepInterval = 0;
        private int barStatusValue = 0;
        private int barDestinationValue = 0;
        private bool isWorkFinished = false;
        private bool isGoplay = false;
        /// <summary>
        /// A 0 or 1 flag taken with Interlocked.CompareExchange, so overlapping timer callbacks
        /// cannot advance the iterator at the same time.
        /// </summary>
        private int mIsStepping = 0;

        /// <summary>
        /// The per-call speed of the looping blue bar. Each step picks a new value, and
        /// UpdateDownloadBar sets it to 0.
        /// </summary>
        private int bluebarDelta = 5;
        private int blueBarStatusValue = 0;

        public MainWindow()
        {
            // A second window in the same process closes at once, and MyWindow keeps pointing at
            // the first window.
            if (MainWindow.MyWindow != null)
            {
                Close();
                return;
            }

            InitializeComponent();
            MainWindow.MyWindow = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Removes a leftover start standalone.bat from the program folder on every start.
            if (System.IO.File.Exists(FOLDER_PATH_PERSISTENT + "start standalone.bat"))
            {
                System.IO.File.Delete(FOLDER_PATH_PERSISTENT + "start standalone.bat");
            }

            if (!MainWindow.isWorkActivated)
            {
                if (!this.Initialize())
                {
                    Close();
                    return;
                }

                // The shortcut is created and recorded when the registry flag is missing or points
                // at another folder, or when the desktop link is gone. Without a known launcher
                // nothing is created and the tip fade is skipped, so the tip fades only after a
                // shortcut has just been created.
                if (this.isShortcutCreatedInRegistry == false || this.isShortCutExist() == false)
                {
                    if (string.IsNullOrEmpty(appLauncherName))
                    {
                        MainWindow.isFadeFinished = true;
                    }
                    else
                    {
                        // 創捷徑, 存登錄
                        this.CreateShortcut();
                        this.SaveShortCutKeyValue();
                    }
                }
                else if (this.isShortcutCreatedInRegistry == true && this.isShortCutExist() == true)
                {
                    MainWindow.isFadeFinished = true;
                }
                MainWindow.isWorkActivated = true;
            }
        }

        // MARK: Initialize
        private bool Initialize()
        {
            // GetCommandLineArgs includes the executable path as its first element, so that path
            // is also scanned for launcher names and appended to argu_sb.
            string[] args = System.Environment.GetCommandLineArgs();
            const string kKeyForce = "force_update";

            bool nextEXE_isLauncher = false;

            foreach (string p in args)
            {
                // Arguments are matched by substring, so any argument containing server= or
                // force_update is consumed here and not passed on to the game.
                if (p.IndexOf("server=") >= 0)
                {
                    this.mTestServer = p.Replace("server=", "");
                }
                else if (p.IndexOf(kKeyForce) >= 0)
                {
                    this.mForceUpdate = true;
                }
                else
                {
                    this.argu_sb.Append(p + " ");

                    // The previous argument ended right after gunsrush_launcher, so this argument
                    // is taken as the rest of the launcher file name and joined with a space.
                    if (nextEXE_isLauncher)
                    {
                        appLauncherName = "gunsrush_launcher.exe";
                        launcherName_SourceEXE = "gunsrush_launcher " + p;
                        nextEXE_isLauncher = false;
                        continue;
                    }
                    int pathIndex = p.LastIndexOf("gunsrush_launcher");
                    // A name containing GRLauncher selects the launcher in this folder, and
                    // gunsrush_launcher selects the one in the parent folder.
                    if (p.IndexOf("GRLauncher") >= 0)
                    {
                        appLauncherName = "GRLauncher.exe";
                    }
                    else if (pathIndex >= 0)
                    {
                        // gunsrush_launcher counts only when it begins the argument or follows a
                        // directory separator. Otherwise the launcher name is cleared.
                        if (pathIndex > 0 && p[pathIndex - 1] != System.IO.Path.DirectorySeparatorChar)
                        {
                            appLauncherName = string.Empty;
                            continue;
                        }

                        pathIndex = p.LastIndexOf("gunsrush_launcher");
                        if (pathIndex >= 0)
                        {
                            // 17 is the length of gunsrush_launcher, so this tests whether nothing
                            // follows the name in this argument.
                            if (p.Length <= pathIndex + 17)
                            {
                                nextEXE_isLauncher = true;
                            }
                            else
                            {
                                // Records a differently named launcher for ReNameLauncherEXE. For
                                // C:\x\gunsrush_launcher_v2.exe, .exe starts 20 characters after
                                // the name, so the source becomes gunsrush_launcher_v2.exe. For a
                                // plain gunsrush_launcher.exe, .exe starts exactly 17 after the
                                // name, so nothing is recorded.
                                int indexOfEXE = p.IndexOf(".exe", pathIndex + 17);
                                if (indexOfEXE > pathIndex + 17)
                                {
                                    launcherName_SourceEXE = p.Substring(pathIndex, indexOfEXE - pathIndex + 4);
                                }
                                appLauncherName = "gunsrush_launcher.exe";
                            }
                        }
                    }
                }
            }
            // Without RunMD5Check among the arguments the update does not run. Instead, the code
            // starts gunsrush_launcher.exe from the parent folder, or GRLauncher.exe from this
            // folder, and returns false so the window closes.
            if (!argu_sb.ToString().Contains("RunMD5Check"))
            {
                string secondLauncherPath = Directory.GetParent(System.IO.Path.GetDirectoryName(FOLDER_PATH_PERSISTENT)).FullName;
                secondLauncherPath += System.IO.Path.DirectorySeparatorChar.ToString();
                secondLauncherPath += "gunsrush_launcher.exe";

                string fixLauncherPath = FOLDER_PATH_PERSISTENT + "GRLauncher.exe";
                if (File.Exists(secondLauncherPath))
                {
                    Process.Start(secondLauncherPath);
                }
                else if (File.Exists(fixLauncherPath))
                {
                    Process.Start(fixLauncherPath);
                }
                return false;
            }

            App.IsAppAlreadyRunning();

            // Analytics starts before any step, so failures in later steps can be reported.
            googleAnalytics = new GoogleAnalyticsV3();
            googleAnalytics.Awake();
            googleAnalytics.StartSession();

            // Registry values must be loaded before the iterator makes its comparisons. The
            // iterator body itself does nothing until the timer's first MoveNext.
            CheckRegistryPath();
            this.m_routine = this.CheckForUpdates();

            StartTimer();
            return true;
        }
        //////////////////////////////////////////////////////////////////////////////
        // MARK: Timer
        //////////////////////////////////////////////////////////////////////////////

        private void StartTimer()
        {
            // Elapsed is attached here only. StopTimer disposes and nulls the timer, so nothing
            // restarts it.
            appTimer.Interval = appTimerInterval;
            appTimer.Elapsed += new ElapsedEventHandler(appTimer_Tick);
            appTimer.Start();
        }

        private void StopTimer()
        {
            // A second call returns here, because the field is nulled after disposal.
            if (appTimer == null)
            {
                return;
            }
            appTimer.Stop();
            appTimer.Dispose();
            appTimer = null;
        }

        private void appTimer_Tick(object sender, ElapsedEventArgs e)
        {
            // About 63 ticks of 16 ms reach the 1000 ms threshold, so the iterator advances
            // roughly once per second. Each value yielded inside a MainFlow process also costs one
            // of these steps.
            this.workStepInterval += this.appTimerInterval;
            if (this.workStepInterval >= 1000 && Interlocked.CompareExchange(ref this.mIsStepping, 1, 0) == 0)
            {
                System.Random r = new System.Random();
                // Next(1, 26) gives a blue-bar speed from 1 to 25 for this step.
                this.bluebarDelta = r.Next(1, 26); //get rand int in [x, y)

                // The target is one hundred units past the current yielded value. For example,
                // after CompareMD5 (4) the target is 500.
                this.barDestinationValue = (m_routine.Current + 1) * 100;
                this.workStepInterval = 0;

                // While the decompression thread has no result yet, the iterator is not advanced
                // and the green bar slows to 1 per tick.
                if (m_routine.Current == (int)ProgressType.DecompressionStart && mGZipResult == null)
                {
                    this.barForwardValue = 1;
                }
                else if (!this.m_routine.MoveNext() && this.isWorkFinished && !this.isGoplay)
                {
                    // MoveNext returning false with isWorkFinished set means the flow succeeded,
                    // and isGoplay makes sure GoPlay is dispatched only once. If the iterator
                    // ended through an error, isWorkFinished stays false and nothing is launched.
                    this.isGoplay = true;
                    this.Dispatcher.Invoke(new System.Action(this.GoPlay));
                }
                this.mIsStepping = 0;
            }

            // On every tick, finished work fills both bars. Otherwise the green bar climbs toward
            // its target, except during a download, when the bars are left to UpdateDownloadBar.
            if (this.isWorkFinished)
            {
                this.Dispatcher.Invoke(new System.Action(this.FullBar));
            }
            else if (!this.mIsDownloading && this.barStatusValue < this.barDestinationValue)
            {
                this.Dispatcher.Invoke(new System.Action(this.UpdateBar));
            }

            // The shortcut tip fade runs on every tick until calculateOpacity marks it finished.
            if (MainWindow.isFadeFinished == false)
            {
                this.Dispatcher.Invoke(this.setShortcutOpacity, appTimerInterval);
            }
        }

        //////////////////////////////////////////////////////////////////////////////

        private void UpdateBar()
        {
            // The green bar moves 2 per tick by default, so going from 100 to 200 takes 50 ticks,
            // about 0.8 s, and the bar usually reaches its target before the next step. The new
            // value is shown only while it stays within both the target and Maximum.
            this.barStatusValue += this.barForwardValue;
            if (this.barStatusValue <= this.barDestinationValue && this.barStatusValue <= this.progressBar.Maximum)
            {
                this.progressBar.Value = this.barStatusValue;
            }

            // During a download, UpdateDownloadBar sets the blue bar instead.
            if (this.mIsDownloading)
            {
                return;
            }

            // The blue bar loops. It advances by the random delta and restarts from 0 once it
            // passes Maximum.
            this.blueBarStatusValue += this.bluebarDelta;
            if (this.blueBarStatusValue <= this.progressBar.Maximum)
            {
                this.progressBar_blue.Value = this.blueBarStatusValue;
            }
            else
            {
                this.blueBarStatusValue = 0;
                this.progressBar_blue.Value = 0;
            }
        }

        private void UpdateDownloadBar()
        {
            // Download progress is multiplied by 10, so a value of 50 shows as 500. Setting
            // bluebarDelta to 0 stops the looping animation until the next step picks a new delta.
            this.blueBarStatusValue = this.mDownloadProgressing * 10;
            this.bluebarDelta = 0;
            this.progressBar_blue.Value = this.blueBarStatusValue;
        }

        private void FullBar()
        {
            this.progressBar.Value = this.progressBar.Maximum;
            this.progressBar_blue.Value = this.progressBar.Maximum;
        }

        /// <summary>
        /// The log text goes to analytics, which is sent only in RELEASE_ONLY builds, and the
        /// message text goes to the user.
        /// </summary>
        private bool ErrorReport(string _log, string _msg)
        {
            GunsRush_Analytics.SentGoogleAnalyticException(_log, false);
            return ErrorReport(_msg);
        }

        private bool ErrorReport(string _msg)
        {
            // Stopping the timer first freezes the iterator, so no further step runs while the
            // message box is open. Confirming the box closes the window and tells the caller to
            // end its iteration.
            this.StopTimer();
            if (MessageBoxResult.OK == MessageBox.Show(_msg, "GunsRush Updater", MessageBoxButton.OK))
            {
                this.Dispatcher.Invoke(new System.Action(this.Close));
                return true;
            }
            return false;
        }

        // MARK: CheckForUpdates
        private IEnumerator<int> CheckForUpdates()
        {
            // Each stage runs a MainFlow process and forwards every value its enumerator yields,
            // so the timer drives the process one step per second. The stage then yields its
            // ProgressType value to move the bar target. A failed stage reports through
            // ErrorReport and ends the iteration.
            GunsRush_Analytics.SentGoogleAnalyticScreen(GunsRush_Analytics.GRUpdater_Progress_OtherTip);

            // No server= argument means the online flow. The test-server flow skips the MD5 and
            // version checks and always downloads.
            bool isOnline = string.IsNullOrEmpty(mTestServer);

            // MARK: 1. 取下updater_setting_version 版號
            IEnumerator<int> e;
            bool isSettingVersionChanged = false;
            {
                MainFlow.LoadUpdaterSettingVersion process = new MainFlow.LoadUpdaterSettingVersion(UPDATER_SETTING_VER_URL);

                e = process.GetEnumerator();
                while (e.MoveNext())
                {
                    yield return e.Current;
                }

                if (process.Result)
                {
                    // A changed updater setting version clears the saved MD5 and CRC, both in
                    // memory and in the registry, so the later skip check cannot match. It also
                    // triggers deletion of the local game folder.
                    if (mValue_updaterSettingVersion != process.Version)
                    {
                        this.ClearAllVersionValue();
                        mValue_updaterSettingVersion = process.Version;
                        isSettingVersionChanged = true;
                    }
                    yield return (int)ProgressType.GetUpdaterSettingVersion;
                }
                else if (this.ErrorReport(process.ErrorLog, process.ErrorMessage))
                {
                    yield break;
                }
            }


            // MARK: 1.1 版號變更, 刪除本地遊戲檔案
            if (isSettingVersionChanged)
            {
                MainFlow.DeleteLocalFiles process = new MainFlow.DeleteLocalFiles(GameFolder);

                e = process.GetEnumerator();
                while (e.MoveNext())
                {
                    yield return e.Current;
                }

                if (process.Result)
                {
                    yield return (int)ProgressType.DeleteAllFiles;
                }
                else if (this.ErrorReport(process.ErrorLog, process.ErrorMessage))
                {
                    yield break;
                }
            }


            // MARK: 2. 取下载URL
            {
                MainFlow.LoadSvnbinParam process = new MainFlow.LoadSvnbinParam(isOnline, mTestServer, BUNDLE_PARAM_URL);

                e = process.GetEnumerator();
                while (e.MoveNext())
                {
                    yield return e.Current;
                }

                if (process.Result)
                {
                    // Asset_URL feeds the MD5 lookup, the client version check and the download.
                    Asset_URL = process.AssetURL;
                    yield return (int)ProgressType.GetBundleURL;
                }
                else if (this.ErrorReport(process.ErrorLog, process.ErrorMessage))
                {
                    yield break;
                }
            }


            // MARK: 3. 取下MD5版本
            mMD5Version = isOnline ? SVNBIN.GetMD5(Asset_URL) : string.Empty;
            // Online, an empty MD5 is an error. Offline, the MD5 is always empty.
            if (isOnline && string.IsNullOrEmpty(mMD5Version) && this.ErrorReport(string.Format("<GRUpdater>取得MD5版本失敗 {0}", Asset_URL), "MD5 錯誤\nMD5 error."))
            {
                yield break;
            }
            yield return (int)ProgressType.CompareMD5;


            // MARK: 4. 線上版要先取需求版號
            if (isOnline)
            {
                MainFlow.LoadOnlineVersion process = new MainFlow.LoadOnlineVersion(VER_URL);
                e = process.GetEnumerator();
                while (e.MoveNext())
                {
                    yield return e.Current;
                }

                if (process.Result)
                {
                    mRequireVersions = process.RequireVersions;
                    yield return (int)ProgressType.GetRequireClientVersion;
                }
                else if (this.ErrorReport(process.ErrorLog, process.ErrorMessage))
                {
                    yield break;
                }
            }


            // MARK: 5.1 檢查client版本
            if (isOnline)
            {
                MainFlow.LoadSvnbinClientVersion process = new MainFlow.LoadSvnbinClientVersion(Asset_URL);

                e = process.GetEnumerator();
                while (e.MoveNext())
                {
                    yield return e.Current;
                }

                // The client version from the asset source must appear in the server's list of
                // required versions.
                if (this.mRequireVersions.Contains(process.SvnbinVersion))
                {
                    yield return (int)ProgressType.CompareClientVersion;
                }
                else
                {
                    string errLog = string.Format("<GRUpdater>版號不符 {0}", process.SvnbinVersion);
                    if (this.ErrorReport(errLog, "版本不正確, 請稍後再試\nVersion not match. Try again later."))
                    {
                        yield break;
                    }
                }
            }

            // MARK: 5.2 測試區, 下測試批次檔
            if (!isOnline)
            {
                MainFlow.DownloadTestBatchFile process = new MainFlow.DownloadTestBatchFile(GameFolder, MainWindow.FILE_TEST_BATCH_NAME);
                e = process.GetEnumerator();
                while (e.MoveNext())
                {
                    yield return e.Current;
                }

                if (process.Result)
                {
                    yield return (int)ProgressType.DownloadBatchFile;
                }
                else if (this.ErrorReport("下載測試區的批次檔失敗"))
                {
                    yield break;
                }
            }


            // MARK: 6. 若版本符合, 即可跳過下載與解壓縮
            GunsRush_Analytics.SentGoogleAnalyticScreen(GunsRush_Analytics.GRUpdater_Progress_CheckVersion);

            // The download is skipped only when it is not forced, the flow is online, the server
            // MD5 equals the saved one and the game executable passes the CRC check against the
            // saved CRC. Any error text from the CRC check stops the flow.
            if (!mForceUpdate & isOnline && mMD5Version == mValue_md5version)
            {
                string errLog = string.Empty;
                bool isHealthyFile = false == FileCheck.IsNeedUpdate(GameFolder + MainWindow.FILE_EXE_NAME, mGunsrushFile_CRC, out errLog);
                if (string.IsNullOrEmpty(errLog) == false && this.ErrorReport(string.Format("<GRUpdater>檢查CRC錯誤: {0}", ReplaceLocalPath(errLog)), errLog))
                {
                    yield break;
                }
                if (isHealthyFile == true)
                {
                    GunsRush_Analytics.SentGoogleAnalyticScreen(GunsRush_Analytics.GRUpdater_Progress_PlayGame);
                    // Ending with isWorkFinished set makes the timer's next MoveNext return false,
                    // which dispatches GoPlay.
                    isWorkFinished = true;
                    yield break;
                }
            }

            GunsRush_Analytics.SentGoogleAnalyticScreen(GunsRush_Analytics.GRUpdater_Progress_DownloadFile);

            // MARK: 7. 下載檔案
            this.mIsDownloading = true;
            {
                // The mIsDownloading flag set just above pauses the green bar and the random
                // blue-bar animation, and progress arrives through Event_DownloadProgressing. The
                // flag is cleared once the process ends, whether it succeeded or failed.
                MainFlow.DownloadMainFile process = new MainFlow.DownloadMainFile(Asset_URL, FOLDER_PATH_PERSISTENT, DownloadFileName_md5version);
                process.Event_Progress = Event_DownloadProgressing;

                e = process.GetEnumerator();
                while (e.MoveNext())
                {
                    yield return e.Current;
                }

                this.mIsDownloading = false;

                if (process.Result)
                {
                    yield return (int)ProgressType.Downloading;
                }
                else if (this.ErrorReport(process.ErrorLog, process.ErrorMessage))
                {
                    yield break;
                }
            }


            // MARK: 8. 開始解壓縮
            GunsRush_Analytics.SentGoogleAnalyticScreen(GunsRush_Analytics.GRUpdater_Progress_DecompressFile);

            // ExecuteDecompress only starts the worker thread. The timer holds at
            // DecompressionStart until mGZipResult is set, and then the next MoveNext resumes
            // below to check the result.
            if (this.ExecuteDecompress())
            {
                yield return (int)ProgressType.DecompressionStart;
            }
            else
            {
                yield break;
            }

            GunsRush_Analytics.SentGoogleAnalyticScreen(GunsRush_Analytics.GRUpdater_Progress_CheckResultFile);

            // MARK: 9. 檢查解壓縮結果
            if (mGZipResult.Errors)
            {
                // Decompression errors stop the flow. When the decompressor gives a message, the
                // user sees it in full, while the analytics log gets it with the local path prefix
                // stripped.
                string errLog = "解壓縮完成卻失敗";
                string errMsg = "檔案解壓縮失敗, 請稍後再試\nDecompress error. Try again Later.";
                if (!string.IsNullOrEmpty(mGZipResult.ErrorMessage))
                {
                    errMsg = string.Format("{0}\n\n{1}", errMsg, mGZipResult.ErrorMessage);
                    string localPath = ReplaceLocalPath(mGZipResult.ErrorMessage);
                    errLog = string.Format("{0}: {1}", errLog, localPath);
                }
                if (this.ErrorReport(errLog, errMsg))
                {
                    yield break;
                }
            }


            // MARK: Last. Done
            yield return (int)ProgressType.DecompressionCompleted;

            GunsRush_Analytics.SentGoogleAnalyticScreen(GunsRush_Analytics.GRUpdater_Progress_PlayGame);
            // This is reached only after a successful decompression. GoPlay then saves the version
            // values.
            isWorkFinished = true;
        }


#region download setting

        /// <summary>
        /// Only increases are forwarded, so repeated or lower values cause no UI update. The update
        /// is queued on the dispatcher without waiting.
        /// </summary>
        private void Event_DownloadProgressing(int _progress)
        {
            if (_progress > mDownloadProgressing)
            {
                mDownloadProgressing = _progress;
                this.Dispatcher.BeginInvoke(new System.Action(this.UpdateDownloadBar));
            }
        }
#endregion


#region decompress setting
        private string ReplaceLocalPath(string _data)
        {
            // Replaces a drive-letter path up to the first GunsRushGame with GunsRushGame alone.
            // For example, C:\Users\a\GunsRushGame\Game\x becomes GunsRushGame\Game\x.
            return System.Text.RegularExpressions.Regex.Replace(_data, @"[a-zA-Z]\:\\.*?GunsRushGame", "GunsRushGame");
        }

        /// <summary>
        /// Starts decompressing the downloaded archive into the game folder on a separate thread
        /// and returns right away. The result comes back only through mGZipResult. This returns
        /// false only when starting the thread throws and the error message is confirmed.
        /// </summary>
        private bool ExecuteDecompress()
        {
            try
            {
                m_decompressThread = new System.Threading.Thread(() =>
                {
                    this.mGZipResult = CompressProject.GZip.Decompress(FOLDER_PATH_PERSISTENT, GameFolder, DownloadFileName_md5version);
                });
                m_decompressThread.Start();
            }
            catch (Exception e)
            {
                string errLog = string.Format("<GRUpdater>解壓縮檔案失敗: {0}", ReplaceLocalPath(e.Message));
                string errMsg = string.Format("解壓縮錯誤, 請稍後再試\nDecompress error. Try again later.\n\n{0}", e.Message);

                if (this.ErrorReport(errLog, errMsg))
                {
                    return false;
                }
            }
            return true;
        }
#endregion

        /// <summary>
        /// Runs on the UI thread once the iterator finishes successfully. Order matters: the
        /// archive is removed, the launcher renamed and the executable's CRC read before the CRC,
        /// setting version and MD5 are written to the registry. These values are therefore saved
        /// only for runs that reach this point.
        /// </summary>
        private void GoPlay()
        {
            bool isOnline = string.IsNullOrEmpty(this.mTestServer);
            this.StopTimer();


            string filePath = FOLDER_PATH_PERSISTENT + DownloadFileName_md5version;
            if (System.IO.File.Exists(filePath))
            {
                System.IO.File.Delete(filePath);
            }

            this.mGZipResult = null;

            // This is set only when the launcher started under another gunsrush_launcher file
            // name.
            if (!string.IsNullOrEmpty(launcherName_SourceEXE))
            {
                ReNameLauncherEXE();
            }

            
            string errLog = string.Empty;
            // The CRC of the installed executable becomes the saved value that the next run's skip
            // check compares against.
            string checkIfGameExist = FileCheck.GetFileCRC(GameFolder + MainWindow.FILE_EXE_NAME, out errLog);
            if (string.IsNullOrEmpty(errLog) == false && this.ErrorReport(string.Format("<GRUpdater>啟動前CRC檢查失敗: {0}", ReplaceLocalPath(errLog)), errLog))
            {
                return;
            }

            this.SaveMainFileCRC(checkIfGameExist);
            this.SaveUpdaterSettingVersionKeyValue(this.mValue_updaterSettingVersion);
            this.SaveMD5KeyValue(mMD5Version);


            // The game receives gunsrush_startup_localmain followed by the forwarded arguments,
            // which include the executable path taken from GetCommandLineArgs.
            string parameterString = string.Format("{0} {1}", "gunsrush_startup_localmain", this.argu_sb.ToString());

            string guestIDFile = GameFolder + kSAVE_GUEST_ID_EXE_NAME;
            // When datarun.exe exists in the game folder, it is started with -batchmode first. The
            // game launch and the window close then move to a background thread that sleeps 3 ms,
            // and Close is sent back to the UI thread.
            if (File.Exists(guestIDFile))
            {
                Process.Start(guestIDFile, "-batchmode");
                System.Threading.Thread delayStart = new System.Threading.Thread ( () =>
                {
                    System.Threading.Thread.Sleep(3);
                    if (isOnline)
                    {
                        LaunchOnline(parameterString);
                    }
                    else
                    {
                        LaunchTestServer(parameterString);
                    }

                    this.Dispatcher.Invoke(new System.Action(this.Close));
                } );

                delayStart.Start();
                return;
            }

            if (isOnline)
            {
                LaunchOnline(parameterString);
            }
            else
            {
                LaunchTestServer(parameterString);
            }
            this.Close();
        }

        /// <summary>
        /// Online mode starts the game executable. Test mode starts the downloaded batch file with
        /// the same arguments.
        /// </summary>
        private void LaunchOnline(string _params)
        {
            Process.Start(string.Format("{0}{1}", this.GameFolder, MainWindow.FILE_EXE_NAME), _params);
        }

        private void LaunchTestServer(string _params)
        {
            Process.Start(string.Format("{0}{1}", this.GameFolder, MainWindow.FILE_TEST_BATCH_NAME), _params);
        }

        /// <summary>
        /// Stops the timer and aborts a still running decompression thread when the window closes,
        /// including after an error.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (appTimer != null)
            {
                appTimer.Stop();
                appTimer.Dispose();
            }
            if (m_decompressThread != null)
            {
                if (m_decompressThread.IsAlive)
                {
                    m_decompressThread.Abort();
                }
                m_decompressThread = null;
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens the current-user subkey read-only and creates it when absent, in which case every
        /// value stays empty. Exceptions are reported to analytics and swallowed, which leaves the
        /// defaults in place.
        /// </summary>
        private void CheckRegistryPath()
        {
            try
            {
                using (RegistryKey parentRegistryKey = Registry.CurrentUser)
                {
                    using (RegistryKey subRegistryKey = parentRegistryKey.OpenSubKey(this.registrySubKey))
                    {
                        if (subRegistryKey == null)
                        {
                            parentRegistryKey.CreateSubKey(this.registrySubKey).Close();
                        }
                        else
                        {
                            Object updaterSettingVersionObj = subRegistryKey.GetValue(mName_updaterSettingVersion);
                            mValue_updaterSettingVersion = updaterSettingVersionObj != null ? updaterSettingVersionObj.ToString() : string.Empty;
                            Object md5VersionObj = subRegistryKey.GetValue(mName_md5version);
                            if (md5VersionObj != null)
                                mValue_md5version = md5VersionObj.ToString();

                            Object checkCRCObj = subRegistryKey.GetValue(mName_GunsrushFileCRC);
                            if (checkCRCObj != null)
                                mGunsrushFile_CRC = checkCRCObj.ToString();

                            Object shortCutObj = subRegistryKey.GetValue(this.mName_shortcut);
                            Object exePathObj = subRegistryKey.GetValue(this.mName_ExePath);
                            int shortCutInt = (shortCutObj != null) ? Convert.ToInt32(shortCutObj) : 0;
                            string exePath = (exePathObj != null) ? exePathObj.ToString() : string.Empty;
                            // The shortcut counts as recorded only when the flag is 1 and the
                            // stored folder equals the current one, so moving the install folder
                            // recreates the shortcut.
                            if (shortCutInt == 1 && exePath == FOLDER_PATH_PERSISTENT)
                            {
                                this.isShortcutCreatedInRegistry = true;
                            }
                        }
                    }
                }
            }
            catch (System.Security.SecurityException exception)
            {
                GunsRush_Analytics.SentGoogleAnalyticException(
                    string.Format("<GRUpdater>建立或開啟登錄機碼時發生例外: {0}, Type: {1}, State: {2}"
                    , exception.Message, exception.PermissionType, exception.PermissionState), false);
            }
            catch (Exception exception)
            {
                GunsRush_Analytics.SentGoogleAnalyticException(
                    string.Format("<GRUpdater>登錄機碼例外狀態: {0}", exception.Message), false);
            }
        }

        /// <summary>
        /// Empties the saved MD5 and CRC in memory and in the registry. Step 3 sets mMD5Version
        /// again later in the same run.
        /// </summary>
        private void ClearAllVersionValue()
        {
            this.mMD5Version = string.Empty;
            this.mValue_md5version = string.Empty;
            this.SaveMD5KeyValue(this.mMD5Version);

            this.mGunsrushFile_CRC = string.Empty;
            this.SaveMainFileCRC(this.mGunsrushFile_CRC);
        }

        /// <summary>
        /// Writes flag 1 and the current folder, which is the pair CheckRegistryPath checks on the
        /// next start.
        /// </summary>
        private void SaveShortCutKeyValue()
        {
            // 沒有啟動器就不用存捷徑變數到登錄
            if (string.IsNullOrEmpty(appLauncherName))
                return;

            // 設定 deskop/launcher 變數到登錄(shortcut + path)
            Registry.SetValue(Registry.CurrentUser.ToString() + @"\" + this.registrySubKey, this.mName_shortcut, 1); //創捷徑給桌面, 登錄設 1
            Registry.SetValue(Registry.CurrentUser.ToString() + @"\" + this.registrySubKey, this.mName_ExePath, FOLDER_PATH_PERSISTENT); //改變目前遊戲路徑給登錄
        }

        private void SaveUpdaterSettingVersionKeyValue(string _version)
        {
            // 設定 updater_setting_version 變數到登錄
            Registry.SetValue(Registry.CurrentUser.ToString() + @"\" + this.registrySubKey, this.mName_updaterSettingVersion, _version);

        }
        private void SaveMD5KeyValue(string _md5)
        {
            // 設定 MD5 變數到登錄
            Registry.SetValue(Registry.CurrentUser.ToString() + @"\" + this.registrySubKey, this.mName_md5version, _md5);
        }

        private void SaveMainFileCRC(string _crc)
        {
            // 設定主程式CRC到登錄
            Registry.SetValue(Registry.CurrentUser.ToString() + @"\" + this.registrySubKey, this.mName_GunsrushFileCRC, _crc);
        }

        private bool isShortCutExist()
        {
            return System.IO.File.Exists(targetFullPath);
        }


        /// <summary>
        /// The desktop link path shared by isShortCutExist and CreateShortcut.
        /// </summary>
        private String targetFullPath = System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\即刻槍戰.lnk";
        private void CreateShortcut()
        {
            if (string.IsNullOrEmpty(appLauncherName))
                return;

            // gunsrush_launcher.exe lives in the parent folder, while GRLauncher.exe, or any other
            // name, is taken from this folder.
            string shortCutPath = (appLauncherName == "gunsrush_launcher.exe") ?
                    (Directory.GetParent(System.IO.Path.GetDirectoryName(FOLDER_PATH_PERSISTENT)).FullName + System.IO.Path.DirectorySeparatorChar.ToString()
                    + "gunsrush_launcher.exe") :
                    (FOLDER_PATH_PERSISTENT + appLauncherName);

            // A late-bound COM object is created from this CLSID and driven through reflection to
            // create the link, set its target and save it. Both COM references are released in
            // finally blocks, even if a call throws.
            Type t = Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"));
            object persistFile = Activator.CreateInstance(t);
            try
            {
                object link = t.InvokeMember("CreateShortcut", System.Reflection.BindingFlags.InvokeMethod, null, persistFile, new object[] { targetFullPath });
                try
                {
                    t.InvokeMember("TargetPath", System.Reflection.BindingFlags.SetProperty,
                        null, link, new object[] { shortCutPath });
                    t.InvokeMember("Save", System.Reflection.BindingFlags.InvokeMethod, null, link, null);
                }
                finally
                {
                    Marshal.FinalReleaseComObject(link);
                }
            }
            finally
            {
                Marshal.FinalReleaseComObject(persistFile);
            }

        }

        private delegate void SetOpacity(double value);
        /// <summary>
        /// The fade state is static and shared with calculateOpacity. That method runs on the UI
        /// thread through the dispatcher, with the 16 ms tick length as deltaTime.
        /// </summary>
        private static double ShortcutOpacityCounter = 0.0;
        private static bool isFadeIn = true;
        private static bool isFadeFinished = false;
        private static bool isStartFade = false;
        private SetOpacity setShortcutOpacity = new SetOpacity(calculateOpacity);

        //============================================================================

        private static void calculateOpacity(double deltaTime)
        {
            // Phase 1 waits until more than 1000 ms have accumulated, then restarts the counter.
            if (isStartFade == false)
            {
                ShortcutOpacityCounter += deltaTime;
                if (ShortcutOpacityCounter > 1000.0)
                {
                    isStartFade = true;
                    ShortcutOpacityCounter = 0.0;
                }
                else
                {
                    return;
                }
            }

            // Phase 2 raises opacity from 0 to 1 over about 1000 ms. For example, a counter of 496
            // gives 0.496.
            if (isFadeIn == true)
            {
                ShortcutOpacityCounter += deltaTime;
                MainWindow.MyWindow.ShortCutTip.Opacity = ShortcutOpacityCounter / 1000.0;
                if (ShortcutOpacityCounter >= 1000.0)
                {
                    isFadeIn = false;
                }
            }
            else
            {
                // Phase 3 first counts from about 1000 back down to 0, which holds the opacity for
                // about a second. Opacity then falls as (counter + 1000) / 1000, so a counter of
                // -250 gives 0.75.
                ShortcutOpacityCounter -= deltaTime;
                if (ShortcutOpacityCounter >= 0.0)
                {
                    return;
                }

                // Once the counter drops below -1000, the fade is marked finished and the timer
                // stops calling this method. The opacity line below still runs on that same tick.
                if (ShortcutOpacityCounter < -1000.0)
                {
                    isFadeFinished = true;
                }
                MainWindow.MyWindow.ShortCutTip.Opacity = (ShortcutOpacityCounter + 1000.0) / 1000.0;

            }
        }

        //============================================================================

        private static string appLauncherName = string.Empty;
        /// <summary>
        /// The file name, through .exe, of a launcher started under another gunsrush_launcher name.
        /// It is empty when no rename is needed.
        /// </summary>
        private string launcherName_SourceEXE = string.Empty;

        /// <summary>
        /// In the parent folder, the recorded launcher file replaces gunsrush_launcher.exe: the old
        /// file is deleted and the source moved into its place. Nothing happens when the source
        /// file is missing.
        /// </summary>
        private void ReNameLauncherEXE()
        {
            string launcherFolder = Directory.GetParent(System.IO.Path.GetDirectoryName(FOLDER_PATH_PERSISTENT)).FullName + System.IO.Path.DirectorySeparatorChar.ToString();
            string fromPath = launcherFolder + launcherName_SourceEXE;
            if (File.Exists(fromPath))
            {
                string toPath = launcherFolder + "gunsrush_launcher.exe";
                if (File.Exists(toPath))
                {
                    File.Delete(toPath);
                }
                File.Move(fromPath, toPath);
            }
        }
    }
}
