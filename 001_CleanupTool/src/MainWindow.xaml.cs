/*
 * Checks that no other copy of this program is running, then force-kills the LANLERA and ffmpeg
 * tool processes, then shows a label and enables the OK button, which closes the window. All of
 * this runs synchronously in the constructor, so the window cannot finish constructing until every
 * taskkill call has returned.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace CleanupTool
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// These are image names passed to taskkill's /im option, so they include the .exe
        /// extension.
        /// </summary>
        static string ffmpegProgramName = "ffmpeg.exe";
        static string ffprobeProgramName = "ffprobe.exe";
        static string ffplayProgramName = "ffplay.exe";
        static string lanleraProgramName = "LANLERA.exe";
        public MainWindow()
        {
            InitializeComponent();
            
            label2.Visibility = Visibility.Collapsed;
            okButton.IsEnabled = false;
            
            // If another copy is running, the window closes and the application shuts down, so
            // nothing is killed.
            if (!CheckSingleExecution())
            {
                Close();
                Application.Current.Shutdown();
                return;
            }

            CleanupProgram();

            // These are reached only after the single-instance check has passed and the cleanup
            // has finished.
            label2.Visibility = Visibility.Visible;
            okButton.IsEnabled = true;
        }

        /// <summary>
        /// すでに同じソフトが実行中かどうか確認する
        /// </summary>
        /// <returns></returns>
        public static bool CheckSingleExecution()
        {
            string exe_path = Process.GetCurrentProcess().MainModule.FileName;
            string file_name;
            string app_name;
            int index;

            // For example, C:\tools\CleanupTool.exe gives file_name CleanupTool.exe and app_name
            // CleanupTool, the extension-free form that GetProcessesByName expects.
            index = exe_path.LastIndexOf('\\');
            file_name = exe_path.Substring(index + 1);

            index = file_name.LastIndexOf('.');
            app_name = file_name.Substring(0, index);

            // The count includes this process itself, so a value of two or more means another copy
            // is running.
            if (Process.GetProcessesByName(app_name).Length >= 2)
            {
                System.Windows.MessageBox.Show("このアプリケーションはすでに実行中です","エラー", System.Windows.MessageBoxButton.OK,
                    MessageBoxImage.Error, System.Windows.MessageBoxResult.OK, System.Windows.MessageBoxOptions.DefaultDesktopOnly);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 様々なプログラムを終了させる
        /// </summary>
        public static void CleanupProgram()
        {
            TerminateProcess(lanleraProgramName);
            TerminateProcess(ffmpegProgramName);
            TerminateProcess(ffprobeProgramName);
            TerminateProcess(ffplayProgramName);
        }

        /// <summary>
        /// タスクキルコマンドを使ってプロセスを殺す
        /// </summary>
        public static void TerminateProcess(String filename)
        {
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            // ファイル名を設定
            p.StartInfo.FileName = @"taskkill";
            // 実行時引数を設定
            p.StartInfo.Arguments = "/im " + filename + " /f";
            try
            {
                // CreateNoWindowプロパティをtrueにすると、ウィンドウを表示しない
                p.StartInfo.CreateNoWindow = true;
                // UseShellExecuteをfalseに設定する必要もある
                p.StartInfo.UseShellExecute = false;
                // プロセス開始
                // リダイレクトを使用する設定にした場合はWaitForExitメソッドで待つ
                p.StartInfo.RedirectStandardInput = true; // 標準入力
                p.StartInfo.RedirectStandardError = true; // 標準エラー出力
                p.StartInfo.RedirectStandardOutput = true; // 標準出力
                p.Start(); // プロセス開始
                // Each kill finishes before the next one starts, so the targets end in the order
                // CleanupProgram lists them.
                p.WaitForExit();
            }
            catch(Exception e)
            {
                // A failure is only reported, so CleanupProgram still goes on to the remaining
                // names.
                System.Windows.MessageBox.Show(e.ToString());
            }
            finally
            {
                p.Dispose();
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
