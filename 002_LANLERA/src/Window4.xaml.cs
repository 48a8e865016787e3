/*
 * Lets the user pick a .yuc settings file, checks it and the media files it names, and turns it
 * into an ffmpeg-style argument string that combines an instructor recording with a slide video.
 * SetCombineFileName runs CheckCombineFile, which parses key:value lines into the static fields,
 * validates them and fills the info text; the combine button is enabled only when the check
 * succeeds. combineButton_Click then reads those static fields, builds the arguments and hands
 * them, with the date string, to AppsInformation, so it relies on the last successful check.
 * Because all parsed settings are static, they are shared by every instance and persist after the
 * window closes.
 */
using System;
using System.Linq;
using System.Windows;
using DirectShowLib;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO;
using System.Text;
using System.Windows.Forms;


namespace LANLERA
{
    /// <summary>
    /// Window4.xaml の相互作用ロジック
    /// </summary>
    public partial class Window4 : System.Windows.Window
    {
        /// <summary>
        /// These hold the full path of the chosen settings file and its folder, up to and including
        /// the last backslash. Media file names from the settings are resolved against this folder,
        /// and the output is written there.
        /// </summary>
        public static string combineFileName = "";
        public static string combineFilePath = "";

        /// <summary>
        /// dateTime holds the 12-digit string from the file; year through minute are slices of it,
        /// set only once the check passes.
        /// </summary>
        public static string dateTime = "";
        public static string year = "";
        public static string month = "";
        public static string day = "";
        public static string hour = "";
        public static string minute = "";

        /// <summary>
        /// Size of the final frame in pixels; the check requires both values to be positive and
        /// even.
        /// </summary>
        public static int videoWidth = 0;
        public static int videoHeight = 0;

        /// <summary>
        /// instructorFlag 1 means the instructor file is an MP4 video and 0 means an MP3; the
        /// instructor size and topMargin place it in the frame.
        /// </summary>
        public static int instructorFlag = 0;
        public static int instructorWidth = 0;
        public static int instructorHeight = 0;
        public static int topMargin = 0;
        public static string instructorFileName = "";

        public static string slideFileName = "";
        public static int slideWidth = 0;
        public static int slideHeight = 0;

        /// <summary>
        /// Encoding values copied into the command: videoRate and audioRate become kbit/s, fps the
        /// output frame rate, and audioFrequency the sample rate.
        /// </summary>
        public static int videoRate = 0;
        public static int fps = 0;
        public static int audioRate = 0;
        public static int audioFrequency = 0;

        //マージファイルを指定し、登録作業ダイアログ開始
        public void SetCombineFileName(string filename) 
        {
            // On success the box shows only the part after the last backslash. On failure the
            // selection fields are cleared and the combine button is disabled, so no file stays
            // selected.
            combineFileName = filename;
            if (CheckCombineFile())
            {
                string name = combineFileName.Substring(combineFileName.LastIndexOf('\\') + 1);
                fileBox.Text = name;
                // The box is enabled only long enough to take focus and move its caret to the end
                // of the name, then disabled again.
                fileBox.IsEnabled = true;
                fileBox.Focus();
                fileBox.CaretIndex = fileBox.Text.Length;
                fileBox.IsEnabled = false;
                combineButton.IsEnabled = true;
                return;
            }
            else 
            {
                fileBox.Text = "";
                infoBlock.Text = "";
                combineFileName = "";
                combineFilePath = "";
                combineButton.IsEnabled = false;
                return;
            }
        }

        //ファイル読み込み
        public bool CheckCombineFile()
        {
            // Returns true only when the file reads without error and every check below passes.
            // Each failure shows its own message box and returns false at the first problem,
            // leaving infoBlock as it was.
            string infoText = "";

            // A key that this file omits must not keep the value of a file read earlier.
            instructorFlag = instructorWidth = instructorHeight = topMargin = slideWidth = slideHeight = videoWidth = videoHeight = videoRate = fps = audioRate = audioFrequency = 0;
            dateTime = instructorFileName = slideFileName = "";

            //フォルダ
            combineFilePath = combineFileName.Substring(0, combineFileName.LastIndexOf('\\') + 1);

            string line = "";
            try
            { 
                // The encoding name comes from AppsInformation.GetEncoding. A missing file, or any
                // other read or parse error such as a non-numeric value passed to Convert.ToInt32,
                // ends in one of the two catch blocks below.
                using (System.IO.StreamReader stream = new System.IO.StreamReader(combineFileName, Encoding.GetEncoding(AppsInformation.GetEncoding()))) 
                {
                    while ((line = stream.ReadLine()) != null)
                    {
                        line = line.Trim();
                        // Lines are trimmed first, so blank lines and lines whose first visible
                        // character is # are skipped.
                        if (line.Length < 1 || line.IndexOf('#') == 0) //空行・コメント行の処理
                        {
                            continue;
                        }
                        // A line without a colon, or one starting with a colon, has no key and is
                        // skipped.
                        int colon = line.IndexOf(":");
                        if (colon < 1)
                        {
                            continue;
                        }

                        //キーワードの下に値
                        string key = line.Substring(0, colon).ToLower();
                        string value = line.Substring(colon + 1);

                        //講師の映像か音声か
                        if (key.Contains("instructorflag")) 
                        {
                            instructorFlag = Convert.ToInt32(value);
                        }

                        //期日
                        if (key.Contains("datetime")) 
                        {
                            dateTime = value.Trim();
                        }

                        //講師映像の幅
                        if (key.Contains("instructorwidth")) 
                        {
                            instructorWidth = Convert.ToInt32(value);
                        }

                        //講師映像の高さ
                        if (key.Contains("instructorheight")) 
                        {
                            instructorHeight = Convert.ToInt32(value);
                        }

                        //講師映像のマージン
                        if (key.Contains("topmargin")) 
                        {
                            topMargin = Convert.ToInt32(value);
                        }

                        //講師映像 or 音声のファイル名
                        if (key.Contains("instructorfile")) 
                        {
                            instructorFileName = value.Trim();
                        }

                        //スライド映像のファイル名
                        if (key.Contains("slidefile")) 
                        {
                            slideFileName = value.Trim();
                        }

                        //スライド映像の幅
                        if (key.Contains("slidewidth")) 
                        {
                            slideWidth = Convert.ToInt32(value.Trim());
                        }

                        //スライド映像の高さ
                        if (key.Contains("slideheight")) 
                        {
                            slideHeight = Convert.ToInt32(value.Trim());
                        }

                        //ビデオの幅
                        if (key.Contains("videowidth")) 
                        {
                            videoWidth = Convert.ToInt32(value.Trim());
                        }

                        //ビデオの高さ
                        if (key.Contains("videoheight")) 
                        {
                            videoHeight = Convert.ToInt32(value.Trim());
                        }

                        //ビデオのビットレート
                        if (key.Contains("videorate")) 
                        {
                            videoRate = Convert.ToInt32(value.Trim());
                        }

                        //ビデオのフレームレート
                        if (key.Contains("fps")) 
                        {
                            fps = Convert.ToInt32(value.Trim());
                        }

                        //オーディオのビットレート
                        if (key.Contains("audiorate")) 
                        {
                            audioRate = Convert.ToInt32(value.Trim());
                        }

                        //オーディオのサンプリング周波数
                        if (key.Contains("audiofrequency")) 
                        {
                            audioFrequency = Convert.ToInt32(value.Trim());
                        }
                    }
                }
            }
            catch (System.IO.FileNotFoundException ex)
            {
                AppsInformation.WriteLogFile(ex.ToString());
                System.Windows.MessageBox.Show("設定ファイルが見つかりません。",
                           "エラー",
                           System.Windows.MessageBoxButton.OK,
                           System.Windows.MessageBoxImage.Error);

                return false;
            }
            catch (Exception ex)
            {
                AppsInformation.WriteLogFile(ex.ToString());
                System.Windows.MessageBox.Show("設定ファイルの読み取り中にエラーが発生しました。",
                           "エラー",
                           System.Windows.MessageBoxButton.OK,
                           System.Windows.MessageBoxImage.Error);

                return false;
            }

            //指定された講師ファイル、スライド映像ファイルが存在するか
            if (!System.IO.File.Exists(combineFilePath + instructorFileName) || !System.IO.File.Exists(combineFilePath + slideFileName)) 
            {
                System.Windows.MessageBox.Show("指定された映像・音声ファイルは存在しません。",
                                "エラー",
                                System.Windows.MessageBoxButton.OK,
                                System.Windows.MessageBoxImage.Error);

                return false;
            }

            // The extension tests are plain, case-sensitive suffix checks, so a name ending in
            // .MP4 is rejected.
            if (!(slideFileName.EndsWith(".mp4") || slideFileName.EndsWith(".m4v") || slideFileName.EndsWith(".mpeg4")))
            {
                System.Windows.MessageBox.Show("スライド映像がMP4ファイルではありません。",
                                "エラー",
                                System.Windows.MessageBoxButton.OK,
                                System.Windows.MessageBoxImage.Error);

                return false;
            }

            //映像か音声かのフラグによってMP3が紛れていないか、MP4が紛れていないかを調べる
            if (instructorFlag == 0 && !instructorFileName.EndsWith(".mp3")) 
            {
                System.Windows.MessageBox.Show("講師音声がMP3ファイルではありません。");
                return false;
            }

            if (instructorFlag == 1 && !(instructorFileName.EndsWith(".mp4") || instructorFileName.EndsWith(".m4v") || instructorFileName.EndsWith(".mpeg4"))) 
            {
                System.Windows.MessageBox.Show("講師映像がMP4ファイルではありません。",
                                "エラー",
                                System.Windows.MessageBoxButton.OK,
                                System.Windows.MessageBoxImage.Error);

                return false;
            }

            // The date must be exactly 12 characters long; whether they are all digits is checked
            // further down.
            if (dateTime.Length != 12) //12文字でない
            {
                System.Windows.MessageBox.Show("設定ファイル中の期日設定（" + dateTime + "）に誤りがあります。",
                                "エラー",
                                System.Windows.MessageBoxButton.OK,
                                System.Windows.MessageBoxImage.Error);

                return false;
            }

            // Instructor size matters only in the video case. Widths and heights must be positive
            // and even: 320x240 passes, 321x240 fails.
            if (instructorFlag == 1) //講師映像のサイズ指定
            {
                if (instructorWidth <= 0 || instructorHeight <= 0 || instructorWidth % 2 == 1 || instructorHeight % 2 == 1)
                {
                    System.Windows.MessageBox.Show("講師映像のサイズに誤りがあります。",
                                    "エラー",
                                    System.Windows.MessageBoxButton.OK,
                                    System.Windows.MessageBoxImage.Error);

                    return false;
                }
            }
            if (slideWidth <= 0 || slideHeight <= 0 || slideWidth % 2 == 1 || slideHeight % 2 == 1) //スライド映像のサイズ指定
            {
                System.Windows.MessageBox.Show("スライド映像のサイズに誤りがあります。",
                                "エラー",
                                System.Windows.MessageBoxButton.OK,
                                System.Windows.MessageBoxImage.Error);

                return false;
            }

            if (videoWidth <= 0 || videoHeight <= 0 || videoWidth % 2 == 1 || videoHeight % 2 == 1) //ビデオのサイズ指定
            {
                System.Windows.MessageBox.Show("ビデオのサイズに誤りがあります。",
                                "エラー",
                                System.Windows.MessageBoxButton.OK,
                                System.Windows.MessageBoxImage.Error);

                return false;
            }

            // Video bitrate must be 1 to 4000 and fps 1 to 30; the audio values below only need to
            // be positive.
            if (videoRate <= 0 || videoRate > 4000 || fps <= 0 || fps > 30) //ビデオの画質指定
            {
                System.Windows.MessageBox.Show("ビデオの画質設定に誤りがあります。",
                                "エラー",
                                System.Windows.MessageBoxButton.OK,
                                System.Windows.MessageBoxImage.Error);

                return false;
            }

            if (audioRate <= 0 || audioFrequency <= 0) //ビデオの音質指定
            {
                System.Windows.MessageBox.Show("ビデオの音質設定に誤りがあります。",
                                "エラー",
                                System.Windows.MessageBoxButton.OK,
                                System.Windows.MessageBoxImage.Error);

                return false;
            }

            //期日の文字列が半角数字であるのか確認
            bool check = true;
            foreach (char c in dateTime) 
            {
                if (c < '0' || c > '9')
                {
                    check = false;
                }
            }
            if (!check) 
            {
                System.Windows.MessageBox.Show("設定ファイル中の期日設定に誤りがあります。",
                                "エラー",
                                System.Windows.MessageBoxButton.OK,
                                System.Windows.MessageBoxImage.Error);

                return false;
            }

            // The digits are read as YYYYMMDDhhmm for display only; their values are never
            // range-checked as a calendar date here.
            year = dateTime.Substring(0, 4);
            month = dateTime.Substring(4, 2);
            day = dateTime.Substring(6, 2);
            hour = dateTime.Substring(8, 2);
            minute = dateTime.Substring(10, 2);
            infoText = "撮影期日: " + year + "年" + month + "月" + day + "日" + hour + "時" + minute + "分\n";
            if (instructorFlag == 1)
            {
                infoText += "講師映像: あり\n";
            }
            else 
            {
                infoText += "講師映像: なし（音声のみ）\n";
            }
            infoText += "講師ファイル: " + instructorFileName + "\n";
            infoText += "スライドファイル: " + slideFileName + "\n";
            infoBlock.Text = infoText;
            return true;
        }

        public Window4()
        {
            InitializeComponent();

            //ICON
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(AppsInformation.GetIconFullPath(), UriKind.RelativeOrAbsolute));
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void selectButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.FileName = "*.yuc"; // Default file name
            dialog.InitialDirectory = AppsInformation.GetDataPath();
            dialog.Filter = "YUCファイル(*.yuc)|*.yuc|すべてのファイル(*.*)|*.*"; // Filter files by extension
            dialog.FilterIndex = 0;
            dialog.Title = "設定ファイルを選択してください";
            dialog.RestoreDirectory = true;
            dialog.CheckFileExists = true;
            dialog.CheckPathExists = true;
            // Cancelling the dialog leaves the current selection untouched; choosing a file
            // replaces it and reruns the full check.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string filename = dialog.FileName;
                combineFileName = filename;
                SetCombineFileName(filename);
            }
        }

        //マージ実行
        private void combineButton_Click(object sender, RoutedEventArgs e)
        {
            // Title and author are placed inside quoted -metadata arguments further down, which is
            // why some characters are banned below.
            string title = titleBox.Text.Trim();
            string author = authorBox.Text.Trim();
            //保存先ファイルパス
            string combineFilePathName = combineFilePath + AppsInformation.GetContentPrefix() + dateTime + ".mp4";

            double instructorOffset = 0;
            double slideOffset = 0;

            //出力先ファイルが存在かチェック
            if (File.Exists(combineFilePathName))
            {
                // Answering No closes the whole dialog without storing a command. Yes continues,
                // and the -y below lets the existing file be replaced.
                if (System.Windows.MessageBox.Show(combineFilePathName + "はすでに存在します。上書きしますか？", "上書きの確認", MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    this.Close();
                    return;
                }
            }

            // This is half the width left after the instructor and slide. For example, a 1280
            // frame with a 320 instructor and a 640 slide gives 160, and the slide lands at x=480
            // once the instructor width is added below. With no instructor width in the file,
            // (1280-640)/2 = 320 centres the slide.
            int wedgeWidth = (videoWidth - instructorWidth - slideWidth) / 2; //ビデオの真ん中の黒帯の幅

            // A rejected title or author returns without closing, so the user can edit the text
            // and press the button again.
            if (title.Contains("#") || title.Contains(",") || title.Contains("\"") || title.Contains("'") || title.Contains("\\"))
            {
                System.Windows.MessageBox.Show("タイトルには「#」「,」「\"」「'」「\\」を使用することはできません。",
                                "エラー",
                                MessageBoxButton.OK,
                                System.Windows.MessageBoxImage.Warning);
                return;
            }
            if (author.Contains("#") || author.Contains(",") || author.Contains("\"") || author.Contains("'") || author.Contains("\\"))
            {
                System.Windows.MessageBox.Show("作成者には「#」「,」「\"」「'」「\\」を使用することはできません。",
                                "エラー",
                                MessageBoxButton.OK,
                                System.Windows.MessageBoxImage.Warning);
                return;
            }

            //動画ファイルの先頭がスライド（映像１）ではなく講師（映像２）である場合 = 再撮影記録とマージした場合
            double timeOffset = AppsInformation.GetTimeOffset(combineFilePath + instructorFileName, combineFilePath + slideFileName);
            if (timeOffset > 1) 
            {
                instructorOffset = timeOffset;
                slideOffset = 0;
            }
            else
            {
                slideOffset = timeOffset;
            }

            // -y overwrites the output without asking; the buffer and probe sizes come before the
            // first -i, so they apply to the instructor input.
            string command = " -y -rtbufsize 512M -probesize 512M";

            if (instructorFlag == 1)
            {
                wedgeWidth += instructorWidth;
            }

            if (instructorOffset > 0)
            {
                //コマンドに変更を加えることで2.9秒以下のオフセットにも対応
                command += " -ss " + instructorOffset;
            }

            // A positive odd margin is lowered by one to keep the offset even, so 15 becomes 14.
            // Because topMargin is static, the changed value stays in the field.
            if (topMargin % 2 != 0 && topMargin > 0)
            {
                topMargin--;
            }

            // Input order fixes the stream indices used below: 0 is the instructor file, 1 the
            // slide video, and 2 the watermark image when it is enabled.
            command += " -i \"" + combineFilePath + instructorFileName + "\""; //講師
            // -itsoffset is an input option, so it shifts only the slide input that follows it.
            command += " -itsoffset " + slideOffset;
            command += " -i \"" + combineFilePath + slideFileName + "\""; //スライド映像

            if (AppsInformation.GetWatermarkFlag()) //透かし有効の時
            {
                command += " -i \"" + AppsInformation.GetWatermarkFullPath() + "\"";
            }

            // With instructor video, its first stream is padded with black to the full frame at
            // x=0, y=topMargin, and the slide is overlaid at (wedgeWidth, topMargin). Any
            // watermark goes 10 pixels in from the top-right corner, before the sharpening and
            // denoise filters.
            if (instructorFlag == 1) //講師映像あり
            {
                if (AppsInformation.GetWatermarkFlag()) //透かしあり
                {
                    command += " -filter_complex \"[0:0]pad=" + videoWidth + ":" + videoHeight + ":0:" + topMargin + ":black[A];[A][1:0]overlay=" + wedgeWidth + ":" + topMargin + "[B];[B][2:0]overlay=main_w-overlay_w-10:10,pp=dr,unsharp=5:5:0.20:5:5:0.10,hqdn3d\"";
                }
                else
                {
                    command += " -filter_complex \"[0:0]pad=" + videoWidth + ":" + videoHeight + ":0:" + topMargin + ":black[A];[A][1:0]overlay=" + wedgeWidth + ":" + topMargin + ",pp=dr,unsharp=5:5:0.20:5:5:0.10,hqdn3d\"";
                }
            }
            else //音声のみ=単音の時
            {
                // In the audio-only case the slide stream itself is padded to the full frame and
                // placed at (wedgeWidth, topMargin).
                if (AppsInformation.GetWatermarkFlag()) //透かしあり
                {
                    command += " -filter_complex \"[1:0]pad=" + videoWidth + ":" + videoHeight + ":" + wedgeWidth + ":" + topMargin + ":black[B];[B][2:0]overlay=main_w-overlay_w-10:10,pp=dr,unsharp=5:5:0.20:5:5:0.10,hqdn3d\"";
                }
                else
                {
                    command += " -filter_complex \"[1:0]pad=" + videoWidth + ":" + videoHeight + ":" + wedgeWidth + ":" + topMargin + ":black,pp=dr,unsharp=5:5:0.20:5:5:0.10,hqdn3d\"";
                }
            }

            // Rates are written as kilobits per second with a k suffix, so videoRate 1500 gives
            // -b:v 1500k, and fps sets the output frame rate.
            command += " -pix_fmt yuv420p -r " + fps + " -vcodec libx264 -preset medium -b:v " + videoRate + "k -acodec aac -ac 2 -strict experimental -ab " + audioRate + "k -ar " + audioFrequency + " -cutoff 17000 -tune zerolatency";
            command += " -sws_flags lanczos"; //高画質スケーリングへの挑戦
            // Audio comes only from the instructor input: stream 1 of the MP4, or stream 0 of the
            // MP3.
            if (instructorFlag == 1)
            {
                command += " -map 0:1"; //指定映像の音声のみ埋め込む
            }
            else
            {
                command += " -map 0:0"; //0番 = 単純な指定順番
            }

            // An empty title or author adds no metadata; the author fills both artist and
            // composer.
            if (!title.Equals(""))
            {
                command += " -metadata \"title\"=\"" + title + "\"";
            }
            if (!author.Equals(""))
            {
                command += " -metadata \"artist\"=\"" + author + "\" -metadata \"composer\"=\"" + author + "\"";
            }

            command += " -movflags faststart";

            // The quoted output path comes last, after all options.
            command += " -threads 1 \"" + combineFilePathName + "\"";

            //実行すべきコマンドを記録
            AppsInformation.SetDateTime(dateTime);
            AppsInformation.SetCombineParameter(command);

            // The combine-start flag is set only when the exit flag was not already set, and the
            // exit flag is cleared afterwards in both cases.
            if (!AppsInformation.GetExitFlag()) 
            {
                AppsInformation.SetCombineStart(true);
            }
            AppsInformation.SetExitFlag(false);
            this.Close();
        }
    }
}
