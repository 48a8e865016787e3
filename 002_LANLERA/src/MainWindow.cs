/*
 * Runs a lecture recording session from one WPF window. At startup it checks that only one
 * instance is running and that preparation succeeded, and it shows a warning. When the settings
 * window closes with recording requested, it starts two encoder processes from the executable at
 * GetFFMpegFullPath, one for the slide desktop and one for the instructor. It then pumps the UI
 * until both processes end or an error flag is set, and judges the outcome. It can then run a
 * third process that combines the content, reading its progress from standard error. The handlers
 * coordinate mostly through flags kept in AppsInformation and through the static Process fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using Microsoft.Win32;

namespace LANLERA
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Private_Field
        /// <summary>
        /// Replaced on every StartRecording call and read by the polling loop, the exit callbacks
        /// and the application exit handler; it stays null until the first recording, which is why
        /// the exit handler tests for null.
        /// </summary>
        public static Process slideProcess;
        public static Process instructorProcess;
        public static bool versionFlag = false;
        /// <summary>
        /// A new instance is created on each click of the recording button; its Closed event drives
        /// the whole recording session.
        /// </summary>
        public static Window1 settingWindow;
        /// <summary>
        /// Its visibility separates the two ways it can close: closing it while visible counts as
        /// the user stopping the recording, while the program hides it before closing it itself.
        /// </summary>
        public static Window3 recordingWindow;

        /// <summary>
        /// Set by ExecuteCombine, then read by the progress loop in CombineWindow_Closed and by the
        /// application exit handler.
        /// </summary>
        public static Process combineProcess;
        #endregion
        #region Constructer
        /// <summary>
        /// Each startup check that fails closes the window and shuts the application down before
        /// any event handler is attached.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // Shutdown does not stop the constructor, so each failed check returns after it.
            bool singleExe = CheckSingleExecution();
            // False when another process with the same executable name already exists.
            if (!singleExe)
            {
                this.Close();
                System.Windows.Application.Current.Shutdown();
                return;
            }

            // A false result from Preparation ends the application in the same way as a second
            // instance.
            bool okFlag = AppsInformation.Preparation();
            if (!okFlag)
            {
                this.Close();
                System.Windows.Application.Current.Shutdown();
                return;
            }

            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();
            object[] attributes = assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyCopyrightAttribute), false);
            System.Reflection.AssemblyCopyrightAttribute copyright = (System.Reflection.AssemblyCopyrightAttribute)attributes[0];
            this.copyrightLabel.Content = copyright.Copyright;

            // Registers the cleanup that kills encoder or combine processes left running when the
            // application exits.
            System.Windows.Application.Current.Exit += this.Application_ApplicationExit;
            // While this subscription is active, SystemEvents_SessionEnding cancels a Windows
            // logoff or shutdown; the exit handler removes it.
            SystemEvents.SessionEnding += this.SystemEvents_SessionEnding;

            // コンテンツファイル数を初期化 
            AppsInformation.InitiateRecordingContents();

            // コンテンツファイル数を初期化 
            AppsInformation.InitiateRecordingContents();

            // バージョンチェック
            AppsInformation.CheckNewVersion(assembly.GetName().Version);

            if (singleExe && okFlag)
            {
                // Shown on every startup that passes both checks.
                PrintWarningMessage();
            }

        }

        /// <summary>
        /// Gets the process name by dropping the directory and the extension from the main module
        /// path: "C:\x\LANLERA.exe" gives "LANLERA". The file name must contain a '.', or Substring
        /// is called with a length of -1. The current process is included in the count, so two or
        /// more matches means another copy is running.
        /// </summary>
        public static bool CheckSingleExecution()
        {
            string exeName = Process.GetCurrentProcess().MainModule.FileName;
            int index = exeName.LastIndexOf('\\');
            string appName = exeName.Substring(index + 1);
            index = appName.LastIndexOf('.');
            appName = appName.Substring(0, index);

            Process[] localByNameProcesses =
                Process.GetProcessesByName(appName);
            if (localByNameProcesses.Length >= 2)
            {
                System.Windows.MessageBox.Show
                    (
                    "このアプリケーションはすでに実行中です",
                    "エラー",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand,
                    MessageBoxResult.OK,
                    MessageBoxOptions.DefaultDesktopOnly
                    );
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tells the user to mirror the display rather than extend it, to turn off PowerPoint
        /// presenter view, and not to connect a projector or change display settings while
        /// recording.
        /// </summary>
        public static void PrintWarningMessage()
        {
            System.Windows.MessageBox.Show
                       (
                            "液晶プロジェクタ等を使用するときは「拡張デスクトップ」ではなく「デスクトップの複製」を使用してください。" + Environment.NewLine +
                            "Microsoft PowerPointのスライドショーを使用するときは「発表者ツール」をオフにしてから使用してください。" + Environment.NewLine + 
                            "収録中にプロジェクタの接続・切断や画面設定の変更を行わないでください。",
                           "注意事項",
                            MessageBoxButton.OK,
                            MessageBoxImage.Exclamation,
                            MessageBoxResult.OK,
                            MessageBoxOptions.DefaultDesktopOnly
                       );
        }
        #endregion

        #region Events
        private void exitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
            return;
        }

        /// <summary>
        /// The main window hides while settings are edited. Ready is called only after Show, so the
        /// settings window is already on screen when it runs.
        /// </summary>
        private void recordingButton_Click(object sender, RoutedEventArgs e)
        {
            settingWindow = new Window1();
            settingWindow.Owner = this;
            settingWindow.Closed += this.SettingWindow_Closed;
            this.Hide();
            settingWindow.Show();
            settingWindow.Ready();
            return;
        }

        /// <summary>
        /// The whole recording session runs inside this Closed handler. It starts the encoders,
        /// keeps the UI alive with DoEvents loops instead of returning, judges the result, and
        /// optionally opens the combine window. When the settings window closes without starting a
        /// recording, the method only shows the main window again, or shuts down if the error flag
        /// is set.
        /// </summary>
        private void SettingWindow_Closed(object sender, System.EventArgs e)
        {
                if (AppsInformation.IsRecording())
                {
                 
                    // The recording window is created hidden, and its handlers are attached before
                    // the encoders start; it is shown only after the start is confirmed.
                    recordingWindow = new Window3();
                    recordingWindow.Hide();
                    recordingWindow.Owner = this;
                    recordingWindow.Closing += this.RecordingWindow_Closing;
                    recordingWindow.Closed += this.RecordingWindow_Closed;
                    StartRecording();
                    // Lets pending window messages run before the start and error flags are read.
                    System.Windows.Forms.Application.DoEvents();

                    // プロセスの開始状態を確認
                    if (!AppsInformation.GetRecordingStartFlag() || AppsInformation.GetRecordingErrorFlag())
                    {
                        // The start flag is true only when StartRecording ran to its end; the
                        // error flag may come from its catch block or from an exit callback that
                        // fired during startup.
                        AppsInformation.PrintErrorMessage(
                            "録画プロセスを開始できませんでした。", null);
                        AppsInformation.WriteLogFile("録画プロセスを開始できませんでした。");
                        // Removes any partial output left by the failed start.
                        AppsInformation.DeleteSlideFile();
                        AppsInformation.DeleteInstructorFile();
                        Close(); // メインウィンドウを閉じる
                        return;
                    }

                    Window2 window = new Window2();

                    System.Threading.Thread.Sleep(500);
                    recordingWindow.Show();


                    // Until the Closing handler of the recording window sets this flag, the exit
                    // callbacks treat any encoder exit as unrequested.
                    AppsInformation.SetManualStopFlag(false);
                    // Polls every 200 ms until both encoders have exited or an exit callback sets
                    // the error flag. DoEvents keeps the recording window responsive, so the user
                    // can close it to stop the recording.
                    while (!(slideProcess.HasExited && instructorProcess.HasExited) && AppsInformation.GetRecordingErrorFlag() == false)
                    {
                        System.Threading.Thread.Sleep(200);
                        System.Windows.Forms.Application.DoEvents();
                    }

                    // 収録フラグ
                    AppsInformation.SetRecordingFlag(false);

                    //異常終了の検知
                    if (slideProcess.HasExited && instructorProcess.HasExited
                        && (slideProcess.ExitCode == 0 && instructorProcess.ExitCode == 0))
                    {
                        // Reached only when both encoders exited, each with exit code 0.
                        AppsInformation.SetSafelyStopFlag(true);
                    }
                    else
                    {
                        // Covers a loop that ended on the error flag while one encoder is still
                        // running, and any non-zero exit code. A running encoder is sent q on
                        // standard input and awaited, so that reading ExitCode in the log line
                        // below does not throw.
                        if (!slideProcess.HasExited)
                        {
                            AppsInformation.WriteLogFile("講師映像の録画プロセスが異常停止したので、デスクトップの録画プロセスを停止します。");
                            slideProcess.StandardInput.WriteLine('q');
                            slideProcess.WaitForExit();
                        }
                        if (!instructorProcess.HasExited)
                        {
                            AppsInformation.WriteLogFile("デスクトップの録画プロセスが異常停止したので、講師映像の録画プロセスを停止します。");
                            instructorProcess.StandardInput.WriteLine('q');
                            instructorProcess.WaitForExit();
                        }
                        AppsInformation.WriteLogFile("instrucrProcess.ExitCode = " + instructorProcess.ExitCode + " slideProcess.ExitCode = " + slideProcess.ExitCode);
                        AppsInformation.SetRecordingErrorFlag(true);
                        AppsInformation.SetSafelyStopFlag(false);

                    }
              

                    // recordingWindowが表示中: 正常終了または異常終了した場合
                    if (recordingWindow.IsVisible == true)
                    {
                        // Hiding first makes RecordingWindow_Closing skip its stop logic, because
                        // the processes have already exited.
                        recordingWindow.Hide();
                        recordingWindow.Close();
                    }
                    slideProcess.Dispose();
                    instructorProcess.Dispose();

                    // 合成処理へと移行する
                    if (AppsInformation.CreateCombineFile() && AppsInformation.GetSafelyStopFlag() && !AppsInformation.GetRecordingErrorFlag())
                    {
                        // 収録終了 通常終了の場合 おつかれさまでしたの文言の表示
                        AppsInformation.WriteLogFile("収録プロセスが正常に終了しました。");
                        // CreateCombineFile is called first and runs even when the flags already
                        // show a failure; this message appears only when it returns true and both
                        // flags show a clean stop.
                        AppsInformation.PrintInformationMessage(
                            "正常に収録されました。\nおつかれさまでした。", "収録終了", null);


                        // コンテンツファイルの生成数を増やす
                        AppsInformation.IncrementRecordingContents();

                        // 「続けて下り合成処理を続けますか。」のモーダルダイアログ表示
                        Window7 modal_dialog = new Window7();
                        // ShowDialog blocks until the user answers; the answer is then read back
                        // through GetContinueFlag.
                        modal_dialog.Owner = this;
                        modal_dialog.ShowInTaskbar = true;
                        modal_dialog.ShowDialog();

                        if (AppsInformation.GetContinueFlag()) // YESボタンならば
                        {
                            // Switching Topmost on and then off brings the restored window to the
                            // front without keeping it above other windows.
                            this.WindowState = WindowState.Normal;
                            this.Topmost = true;
                            this.Topmost = false;
                            // 合成処理を実行する
                            Window4 combineWindow = new Window4();
                            combineWindow.Owner = this;

                            // Both combine flags are cleared before the window opens, so
                            // CombineWindow_Closed sees only this run's state.
                            AppsInformation.SetCombineStart(false);
                            AppsInformation.SetCombineComplete(false);

                            combineWindow.Closed += this.CombineWindow_Closed;
                            combineWindow.ShowInTaskbar = true;
                            combineWindow.Show();
                            // The file name is passed after Show, taken from AppsInformation.
                            combineWindow.SetCombineFileName(AppsInformation.GetCombineFileName());
                        }
                        else // Noボタンならば
                        {
                            // The user declined to combine now, so the main window closes.
                            Close();
                        }
                    }
                    else // 異常終了した場合
                    {
                        // 収録終了 エラー終了の場合 メッセージの表示
                        AppsInformation.WriteLogFile(
                            "録画プロセスが異常終了しました。ErrorFlag = "+ AppsInformation.GetRecordingErrorFlag() + " Safelyflag = "+AppsInformation.GetSafelyStopFlag()
                            );
                        // Shown when CreateCombineFile failed or either flag marks an abnormal
                        // stop.
                        AppsInformation.PrintErrorMessage(
                            "録画中にエラーが発生しました。\nコンテンツは記録されていません。", null);

                        Close();
                    }         
                }               
                else
                {

                    // No recording was started. A set error flag ends the application; otherwise
                    // the main window comes back.
                    if (AppsInformation.GetRecordingErrorFlag() == true)
                    {
                        System.Windows.Application.Current.Shutdown();
                    }
                    else
                    {
                        this.Show();
                    
                    }
                }
            

        }


        /// <summary>
        /// Builds a yyyyMMddHHmm stamp by padding each part to two digits; month 3, day 7, hour 9
        /// and minute 5 become "03", "07", "09" and "05". The stamp names both recordings. The
        /// method then starts the instructor encoder and, 500 ms later, the slide encoder. It
        /// reports success only by setting the start flag in its last lines, and every early return
        /// leaves that flag false for the caller.
        /// </summary>
        public void StartRecording()
        {
             bool slideStarted = false;
            bool instructorStarted = false;

            DateTime date = DateTime.Now;
            string year = date.Year.ToString();
            string month = date.Month.ToString();
            string day = date.Day.ToString();
            string hour = date.Hour.ToString();
            string minute = date.Minute.ToString();
            if (month.Length == 1)
            {
                month = "0" + month;
            }
            if (day.Length == 1)
            {
                day = "0" + day;
            }
            if (hour.Length == 1)
            {
                hour = "0" + hour;
            }
            if (minute.Length == 1)
            {
                minute = "0" + minute;
            }
            string dateNow = year + month + day + hour + minute;
            System.Threading.Thread.Sleep(500);
            // The recording flag is set before either process starts, so an exit callback that
            // fires during startup already treats the exit as part of a recording.
            AppsInformation.SetDateTime(dateNow);
            AppsInformation.SetRecordingFlag(true);// 録画を開始

            // Both argument strings are built from the same stamp.
            string slideArg = AppsInformation.GetSlideParameter(dateNow);
            string instructorArg = AppsInformation.GetInstructorParameter(dateNow);

            slideProcess = new Process();
            slideProcess.StartInfo.FileName = AppsInformation.GetFFMpegFullPath();
            slideProcess.StartInfo.Arguments = slideArg;
            slideProcess.StartInfo.CreateNoWindow = true;
            // Only standard input is redirected, so q can be written to stop each encoder. Its
            // output streams are not piped, so nothing has to drain them.
            slideProcess.StartInfo.UseShellExecute = false;
            slideProcess.StartInfo.RedirectStandardInput = true;
            slideProcess.StartInfo.RedirectStandardOutput = false;  
            slideProcess.StartInfo.RedirectStandardError = false;
            slideProcess.Exited += this.Slide_Callback;
            // Needed for Exited to fire and reach Slide_Callback.
            slideProcess.EnableRaisingEvents = true;

            instructorProcess = new Process();
            instructorProcess.StartInfo.FileName = AppsInformation.GetFFMpegFullPath();
            instructorProcess.StartInfo.Arguments = instructorArg;
            instructorProcess.StartInfo.CreateNoWindow = true;
            instructorProcess.StartInfo.UseShellExecute = false;
            instructorProcess.StartInfo.RedirectStandardInput = true;
            instructorProcess.StartInfo.RedirectStandardOutput = false;  
            instructorProcess.StartInfo.RedirectStandardError = false;
            instructorProcess.Exited += this.Instructor_Callback;
            instructorProcess.EnableRaisingEvents = true;

            AppsInformation.WriteLogFile("\"" + AppsInformation.GetFFMpegFullPath() + "\" " + slideArg);
            AppsInformation.WriteLogFile("\"" + AppsInformation.GetFFMpegFullPath() + "\" " + instructorArg);
            // Clears the start flag and records the start time, which the exit callbacks compare
            // against the time limit.
            AppsInformation.SetRecordingStartFlag(false);
            AppsInformation.SetStartTime(DateTime.Now);
            try
            {
                // The slide encoder starts only if the instructor encoder has started.
                instructorStarted = instructorProcess.Start();
                if (!instructorStarted)
                {
                    instructorProcess.Dispose();
                }
                else
                {                    
                    System.Threading.Thread.Sleep(500);
                    slideStarted = slideProcess.Start();
                    // The safe-stop flag stays false while the start is incomplete and becomes
                    // true only at the end of the method.
                    AppsInformation.SetSafelyStopFlag(false);
                    if (!slideStarted)//スライドプロセスが起動しない場合
                    {
                        if (instructorStarted)//もしインストラクタプロセスも起動していたら
                        {
                            instructorProcess.Close();
                            instructorProcess.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while starting sets the error flag and clears the recording flag,
                // so exit callbacks that arrive later do nothing.
                AppsInformation.WriteLogFile(ex.ToString());
                // エラーフラグを立てて強制終了させる
                AppsInformation.SetRecordingErrorFlag(true);
                AppsInformation.SetRecordingStartFlag(false);// 開始は失敗した
                AppsInformation.SetRecordingFlag(false);
            }

            // Returns with the start flag still false; SettingWindow_Closed reports this as a
            // failed start.
            if (!(instructorStarted && slideStarted))
            {
                return;
            }
           // An encoder that has already exited counts as a failed start.
           if (instructorProcess.HasExited || slideProcess.HasExited)
            {
                return;
            }

            // Both encoders run at high priority while recording.
            instructorProcess.PriorityClass = ProcessPriorityClass.High;
            slideProcess.PriorityClass = ProcessPriorityClass.High;
            System.Threading.Thread.Sleep(500);

            // プロセスを開始したあとに画面削除しWindow3を表示する
            this.WindowStyle = WindowStyle.ThreeDBorderWindow;
            // The main window is minimized once both encoders are running.
            this.WindowState = WindowState.Minimized;

            AppsInformation.WriteLogFile("録画プロセスを開始しました。");
            // These flags are set last, so the caller sees success only when every step above
            // succeeded.
            AppsInformation.SetRecordingErrorFlag(false);
            AppsInformation.SetRecordingStartFlag(true);
            AppsInformation.SetSafelyStopFlag(true);
        }

        /// <summary>
        /// Unsubscribes first, so the handler acts once per process. It does nothing unless the
        /// recording flag is set. A manual stop through the recording window is never treated as an
        /// error.
        /// </summary>
        private void Slide_Callback(object sender, EventArgs e)
        {
            slideProcess.Exited -= Slide_Callback;
            if(AppsInformation.GetRecordingFlag())
            {
                System.TimeSpan ts = DateTime.Now - AppsInformation.GetStartTime();

                // Checked before the limit test: an unrequested exit of the slide encoder also
                // stops the instructor encoder, if it still runs, so both recordings end together.
                if (!AppsInformation.GetManualStopFlag() && !instructorProcess.HasExited) // 手動停止ではない場合
                {
                    instructorProcess.StandardInput.WriteLine('q');
                    instructorProcess.WaitForExit();
                }
  
                if ( !AppsInformation.GetManualStopFlag()) // 手動停止ではない場合
                { 
                    // An exit counts as abnormal unless auto-stop is on and the time limit has
                    // passed. With a limit of 60 minutes (3600 s), an exit at 3590 s gives 3590 -
                    // 3600 < 0, which is an error, while an exit at 3605 s is a normal time-out.
                    if (!AppsInformation.GetAutoStopFlag()||
                        (AppsInformation.GetAutoStopFlag() && ((ts.TotalSeconds - AppsInformation.GetLimitTime() * 60) < 0)))//制限時間
                      {//異常終了した場合
                        AppsInformation.WriteLogFile
                            ("slideProcess.ExitCode=" + slideProcess.ExitCode + " ManualSttop=" + AppsInformation.GetManualStopFlag() + " AutoStop=" + AppsInformation.GetAutoStopFlag());
                        AppsInformation.WriteLogFile
                            ("ts=" + ts.TotalSeconds + "  limitTime=" + AppsInformation.GetLimitTime()*60 );
                        // Setting this flag makes the polling loop in SettingWindow_Closed stop
                        // waiting.
                        AppsInformation.SetRecordingErrorFlag(true);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Uses the same time-limit rule as Slide_Callback, but does not stop the slide encoder
        /// itself; the polling loop does that once it sees the error flag.
        /// </summary>
        private void Instructor_Callback(object sender, EventArgs e)
        {
            instructorProcess.Exited -= Instructor_Callback;
            if (AppsInformation.GetRecordingFlag())
            { 
                System.TimeSpan ts = DateTime.Now - AppsInformation.GetStartTime();

                if ( !AppsInformation.GetManualStopFlag()) // 手動停止ではない場合
                {
                    if (!AppsInformation.GetAutoStopFlag() ||
                        (AppsInformation.GetAutoStopFlag() && ((ts.TotalSeconds - AppsInformation.GetLimitTime() * 60) < 0)))//制限時間
                    {//異常終了した場合

                        AppsInformation.SetRecordingErrorFlag(true);
                        AppsInformation.WriteLogFile
                          ("instrucrProcess.ExitCode=" + instructorProcess.ExitCode + " ManualSttop=" + AppsInformation.GetManualStopFlag() + " AutoStop=" + AppsInformation.GetAutoStopFlag());
                        AppsInformation.WriteLogFile
                            ("ts=" + ts.TotalSeconds + "  limitTime=" + AppsInformation.GetLimitTime() * 60);
                       
                    }
                }
            }
        }

        /// <summary>
        /// Acts only while the window is visible, which means the user is closing it. The manual
        /// stop flag is set before the encoders are stopped, so their exit callbacks do not record
        /// an error.
        /// </summary>
        private void RecordingWindow_Closing(object sender, System.EventArgs e)
        {
            if (recordingWindow.IsVisible == true)
            {
                AppsInformation.SetManualStopFlag(true);
                TerminateProcess();
            }
        }
        private void RecordingWindow_Closed(object sender, System.EventArgs e)
        {
           
        }

        /// <summary>
        /// Without a prior error, sends q to both encoders, waits for both, and then clears the
        /// recording flag. After an error it only clears the safe-stop flag, leaving the polling
        /// loop to stop any encoder still running.
        /// </summary>
        private void TerminateProcess()
        {
            if (!AppsInformation.GetRecordingErrorFlag())
            {
                slideProcess.StandardInput.WriteLine('q');
                instructorProcess.StandardInput.WriteLine('q');
                slideProcess.WaitForExit();
                instructorProcess.WaitForExit();
                AppsInformation.SetRecordingFlag(false);
            }
            else
            {
                // 正常終了してないのでフラグを変更
                AppsInformation.SetSafelyStopFlag(false);
            }
        }

        /// <summary>
        /// Opens the combine window with fresh combine flags, like the Yes path after a recording,
        /// and hides the main window meanwhile.
        /// </summary>
        private void combineButton_Click(object sender, RoutedEventArgs e)
        {
            Window4 combineWindow = new Window4();
            combineWindow.Owner = this;

            AppsInformation.SetCombineStart(false);
            AppsInformation.SetCombineComplete(false);

            combineWindow.Closed += this.CombineWindow_Closed;
            combineWindow.ShowInTaskbar = true;
            combineWindow.Show();
            this.Hide();
        }

        /// <summary>
        /// If the combine window closed without starting a combine, the main window closes when
        /// more recordings exist than combined contents, and otherwise reappears. If a combine was
        /// started, the combine process runs here with a progress window. Its exit code decides
        /// whether the content is kept or deleted, and the main window closes in both cases.
        /// </summary>
        private void CombineWindow_Closed(object sender, System.EventArgs e)
        {
            if (!AppsInformation.CombineHasStart()) // 合成処理を実施する前の場合
            {
                // 表示すべきかBckに隠すべきか判定する処理
                if (AppsInformation.GetRecordingContents() > AppsInformation.GetCombineContents())
                { // 収録数です
                    this.Close();       
                }
                else
                {
                    this.Show();
                }
            }
            else
            {
                AppsInformation.SetCombineComplete(false);

                AppsInformation.WriteLogFile("\"" + AppsInformation.GetFFMpegFullPath() + "\" " + AppsInformation.GetCombineParameter());

                // When the process cannot start, the method returns before the progress loop ever
                // reads combineProcess.
                if (ExecuteCombine() == false)
                {
                    AppsInformation.WriteLogFile("合成プロセスを実行できませんでした。");
                    AppsInformation.PrintErrorMessage("合成プロセスを実行できません。",null);
                    this.Close();
                    return;
                }

                Window5 loading = new Window5();
                loading.Owner = this;
                loading.ShowInTaskbar = true;
                loading.Show();
                loading.ResizeMode = ResizeMode.NoResize;

                loading.Topmost = true;
                // SetOkClose stays false while the loop runs and becomes true just before the
                // program closes the window.
                loading.SetOkClose(false);

                double duration = AppsInformation.GetContentDuration();
                double time = 0;
                // Reads at most one standard error line per pass, with DoEvents in between keeping
                // the progress window responsive.
                while (!combineProcess.HasExited)
                {
                    System.Windows.Forms.Application.DoEvents();
                    if (!combineProcess.StandardError.EndOfStream) 
                    {
                        String line = combineProcess.StandardError.ReadLine();
                        // The negative lookahead (?!.*time=) accepts only the last "time=" on the
                        // line, which matches the LastIndexOf used below.
                        if (System.Text.RegularExpressions.Regex.IsMatch(line, @"time=\d\d:\d\d:\d\d\.\d\d(?!.*time=)"))
                        {
                            int index = line.LastIndexOf("time=");
                            // Only a progress line whose last "time=" holds a fixed-width
                            // hh:mm:ss.ff stamp is read, so "time=N/A" is skipped; for example
                            // "time=00:01:30.50" gives 0*3600 + 1*60 + 30.50 = 90.5 seconds.
                            string stamp = line.Substring(index + 5, 11);
                            time = Convert.ToInt32(stamp.Substring(0, 2)) * 3600;
                            time += Convert.ToInt32(stamp.Substring(3, 2)) * 60;
                            time += Convert.ToDouble(stamp.Substring(6, 5));

                            // Progress is the elapsed output time as a percentage of the content
                            // duration: 90.5 s of 181 s gives 50.
                            int progress = (int)((time / duration) * 100);

                            // Capped at 100, since output time can run past the reported duration.
                            if (progress > 100) progress = 100;

                            loading.progressBar.Value = progress;
                            loading.percentageLabel.Content = progress.ToString();
                        }
                    }
                }

                // Only exit code 0 marks the combine as complete; any other code leads to deletion
                // of the content below.
                if (combineProcess.ExitCode == 0)
                {
                    AppsInformation.SetCombineComplete(true);
                }

                combineProcess.Close();
                combineProcess.Dispose();

                loading.SetOkClose(true);
                loading.Close();

                if (AppsInformation.CombineHasComplete())
                {
                    // After a successful combine the combine content count is reset.
                    AppsInformation.InitiateCombineContents();// 収録コンテンツ数を初期化
                    AppsInformation.WriteLogFile("合成プロセスが正常に終了しました。");
                    AppsInformation.PrintInformationMessage(
                        "コンテンツの合成は正常に終了しました。\nおつかれさまでした。", "合成終了", null);
                }
                else
                {
                    AppsInformation.WriteLogFile("合成プロセスが異常終了しました。");
                    // Deletes the partial output of the failed combine.
                    AppsInformation.DeleteContentFile();
                    AppsInformation.PrintErrorMessage(
                        "合成処理の途中でエラーが発生しました。\nコンテンツは記録されていません。",null);
                }
                this.Close();
                return;
            }
        }

        /// <summary>
        /// Returns false when Start returns false or throws; any exception is logged. Standard
        /// error is redirected so CombineWindow_Closed can read progress lines from it.
        /// </summary>
        public bool ExecuteCombine()
        {
            try
            {
                combineProcess = new Process();
                combineProcess.StartInfo.FileName = AppsInformation.GetFFMpegFullPath();
                combineProcess.StartInfo.Arguments = AppsInformation.GetCombineParameter();
                combineProcess.StartInfo.CreateNoWindow = true;
                combineProcess.StartInfo.UseShellExecute = false;
                combineProcess.StartInfo.RedirectStandardInput = true;
                combineProcess.StartInfo.RedirectStandardError = true;
                combineProcess.StartInfo.RedirectStandardOutput = true;

                if (combineProcess.Start() == false)
                {
                    return false;
                }
                else
                {
                    AppsInformation.WriteLogFile("合成プロセスを開始しました。");
                    combineProcess.PriorityClass = ProcessPriorityClass.Normal;
                }

            }
            catch (Exception ex)
            {
                AppsInformation.WriteLogFile(ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs on application exit. Only when the recording error flag is set are the encoders
        /// still running killed and their files deleted. Likewise, a combine that started but did
        /// not complete is killed and its output deleted. Each kill has its own try block, so a
        /// failure on one process does not skip the others.
        /// </summary>
        private void Application_ApplicationExit(object sender, System.EventArgs e)//アプリケーションの終了処理
        {
            if (AppsInformation.GetRecordingErrorFlag())
            {
                // 収録プロセスを終了する
                try
                {
                    if (slideProcess != null)
                    {
                        if (!slideProcess.HasExited)
                        {
                            AppsInformation.WriteLogFile("アプリケーションの異常終了によりスライド録画プロセスを停止しました。");
                            slideProcess.Kill();
                            AppsInformation.DeleteSlideFile();
                        }
                    }

                }
                catch (Exception ex)
                {
                    AppsInformation.WriteLogFile(ex.ToString());
                }

                try
                {

                    if (instructorProcess != null)
                    {
                        if (!instructorProcess.HasExited)
                        {
                            AppsInformation.WriteLogFile("アプリケーションの異常終了により講師録画プロセスを停止しました。");
                            instructorProcess.Kill();
                            AppsInformation.DeleteInstructorFile();
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppsInformation.WriteLogFile(ex.ToString());
                }
            }

            // ファイル合成プロセスを終了する
        
           
            if (AppsInformation.CombineHasStart() && !AppsInformation.CombineHasComplete())
            {
                try
                {

                    if (combineProcess != null)
                    {
                        if (!combineProcess.HasExited)
                        {
                            AppsInformation.WriteLogFile("アプリケーションの異常終了により合成プロセスを停止しました。");
                            combineProcess.Kill();
                            AppsInformation.DeleteContentFile();
                        }
                    }
                }
                catch(Exception ex)
                {
                    AppsInformation.WriteLogFile(ex.ToString());
                }
            }

            // Removes the session-ending handler, so logoff and shutdown are no longer cancelled.
            SystemEvents.SessionEnding -= this.SystemEvents_SessionEnding;
        }

        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            // Asks Windows to cancel the logoff or shutdown for as long as the handler is
            // subscribed.
            e.Cancel = true;
        }

        private void AboutMenu_Click(object sender, RoutedEventArgs e)
        {
            Window8 window = new Window8();
            window.ShowDialog();
        }

        #endregion

        /// <summary>
        /// Handles visibility changes. When the window becomes visible, switching Topmost on and
        /// then off brings it to the front, and it subscribes to display setting changes. When it
        /// becomes Hidden, it unsubscribes. Each show adds one subscription and each hide removes
        /// one, so the two must stay paired.
        /// </summary>
        private void IsShown(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                 this.Topmost = true;
                this.Activate();
                this.Focus();
                this.Topmost = false;

                SystemEvents.DisplaySettingsChanged += this.SystemEvents_DisplaySettingChanged;
            }

            if(this.Visibility == Visibility.Hidden)
            {
                SystemEvents.DisplaySettingsChanged -= this.SystemEvents_DisplaySettingChanged;
            }

        }

        private void SystemEvents_DisplaySettingChanged(object sender, System.EventArgs e)
        {
            // Detects the resolution again after each change while the window is visible.
            AppsInformation.DetectResolution();
        }
    }
}
