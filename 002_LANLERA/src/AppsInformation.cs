/*
 * Holds the recorder's settings and run-time state in static fields, loads and checks them at
 * startup, and builds ffmpeg argument strings for screen capture and for camera or microphone
 * capture. It also reads recording durations with ffprobe, writes the combine instruction file,
 * deletes one recording's files, and reports problems through a log file and modal windows.
 * Preparation must run first: SetAssemblyPath fills assemblyPath, and Configuration uses it to
 * find the ini file, icons, tools and license, then sets dataPath and logPath and records the
 * desktop size and DPI. Callers then fill devices, sizes, limitTime and dateTime through setters,
 * and the argument builders and file methods read those fields. Calling them earlier gives empty
 * or default values.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Drawing;


namespace LANLERA
{
	/// <summary>
	/// アプリケーションの情報や共通の関数を管理する
	/// </summary>
	public class AppsInformation
	{
		/// <summary>
		/// Win32 entry points used by the Detect methods at the end of the class. Each of those
		/// methods calls SetProcessDPIAware first, so Windows does not scale the screen values it
		/// reports to this process.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "SetProcessDPIAware")]
		static extern bool SetProcessDPIAware();
		[DllImport("user32.dll", EntryPoint = "GetWindowDC")]
		static extern IntPtr GetWindowDC(IntPtr hwnd);

		/// <summary>
		/// GetWindowDC and ReleaseDC are used as a pair in DetectDpi: the device context is
		/// released right after a single GetDeviceCaps query.
		/// </summary>
		[DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
		static extern int GetDeviceCaps(IntPtr hdc, int index);
		[DllImport("user32.dll", EntryPoint = "ReleaseDC")]
		static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);


		/// <summary>
		/// Read from the program folder by Configuration. Lines are "key:value", and lines starting
		/// with # or ; are comments.
		/// </summary>
		public const string configurationFileName = "LANLERA.ini";		// 設定ファイル
		public const string licenseFile = "License.txt";				// ライセンス
		/// <summary>
		/// The same code page is used to read the ini file and to write the combine file and the
		/// log, so all three share one encoding.
		/// </summary>
		public const string encoding = "Shift_JIS";						// 文字コード

		/// <summary>
		/// A recording's file names are prefix + dateTime stamp + "." + extension, for example
		/// slide&lt;stamp&gt;.mp4. Several methods write ".mp4" and ".mp3" literally, so changing
		/// only these constants does not change every name.
		/// </summary>
		public const string slide_prefix = "slide";						// 画面ファイルの接頭辞
		public const string slide_extention = "mp4";					// 画面ファイルの拡張子
		public const string instructor_prefix = "instructor";			// 講師ファイルの接頭辞
		public const string instructor_movie_extention = "mp4";			// 講師ビデオファイルの拡張子
		public const string instructor_audio_extention = "mp3";			// 音声ファイルの拡張子
		/// <summary>
		/// CreateCombineFile writes this file and GetCombineFileName returns its path. Both build
		/// the name from the same prefix, stamp and extension.
		/// </summary>
		public const string combine_prefix = "combine";					// 合成指示ファイルの接頭辞
		public const string combine_extention = "yuc";					// 合成指示ファイルの拡張子
		public const string content_prefix = "content";					// 合成されたファイルの接頭辞
		public const string content_extention = "mp4";					// 合成されたファイルの拡張子

		public const string logfile_name = "logfile.txt";				// ログファイル名
		
		/// <summary>
		/// Configuration requires both DLL names to exist next to the executable and stops startup
		/// if either is missing.
		/// </summary>
		public const string DirectShowDLLFileName = "DirectShowLib-2005.dll";	// DirectShow API のラッパー
		public const string NAudioDLLFileName = "NAudio.dll";					// NAudio

		public const string faviconFileName = "favicon-yu.ico";			// アイコンファイルの名前

		/// <summary>
		/// These public flags can be changed directly or through the Get/Set pairs further down.
		/// Both routes act on the same static field.
		/// </summary>
		public static bool exitFlag = false;			// 終了フラグ
		public static bool safelyStopFlag = false;		// 録画を終了して欲しくない状況を把握するフラグ
		public static bool speakerMuteFlag = false;		// スピーカミュートフラグ

		/// <summary>
		/// recordingErrorFlag is also set to true by DetectResolution when the display settings
		/// change during a run.
		/// </summary>
		public static bool recordingStartFlag = false;	// 録画開始フラグ
		public static bool recordingErrorFlag = false;	// 録画エラーフラグ

		public static bool manualStopFlag = false;		// 手動停止フラグ

		public static bool continueFlag = false;		// 録画を続けられるかどうかのフラグ

		/// <summary>
		/// Both counters are set to zero by the Initiate methods and raised one at a time by the
		/// Increment methods.
		/// </summary>
		public static int recordingContents = 0;		// 録画されたファイル数
		public static int combineContents = 0;			// 合成されたファイル数

		/// <summary>
		/// Set by SetAssemblyPath with a trailing backslash, so every other path in this class adds
		/// a subfolder or file name by plain concatenation.
		/// </summary>
		public static string assemblyPath = "";			// プログラム本体のあるフォルダ
		/// <summary>
		/// toolPath, logPath, licensePath and faviconPath stay empty until Configuration fills
		/// them. Any path built from them before that is relative.
		/// </summary>
		public static string toolPath = "";				// 各種ツールのあるフォルダ(プログラム本体のフォルダ\tools\)
		public static string ffmpeg_exename = "";		// ffmpegの実行ファイル名
		public static string ffprobe_exename = "";		// ffprobeの実行ファイル名
		public static string ffplay_exename = "";		// ffplayの実行ファイル名
		public static string logPath = "";				// ログファイルを置くフォルダ
		public static string licensePath = "";			// ライセンスファイルのパス(プログラム本体のフォルダ\licenses\License.txt)

		public static string faviconPath = "";			// アイコンファイルのフォルダ(プログラム本体のフォルダ\icons\)

		/// <summary>
		/// watermarkPath is filled only when the ini enables the watermark. Otherwise
		/// GetWatermarkFullPath returns the bare file name.
		/// </summary>
		public static bool watermarkFlag = false;		// true:透かしファイルの使用　false:透かしファイルの不使用
		public static string watermarkPath = "";		// 透かしファイルのフォルダ(プログラム本体のフォルダ\images\)
		public static string watermarkFileName = "";	// 透かしファイルの名前

		/// <summary>
		/// defaultLimitTime comes from the ini and is limited to 10..180 in steps of 10. limitTime
		/// is set separately through SetLimitTime and is the value, in minutes, that the argument
		/// builders turn into "-t" seconds.
		/// </summary>
		public static bool autoStopFlag = false;		// 自動停止の有無
		public static int defaultLimitTime = 0;			// 自動停止を選択した際の停止時間：デフォルト
		public static int limitTime = 0;				// 自動停止を選択した際の停止時間

		public static string combineParameter = "";		// 合成するときのパラメータ

		public static string currentUser = "";			// 現在のユーザ名
		/// <summary>
		/// Holds the raw ini word "Desktop" or "Documents" until Configuration replaces it with the
		/// full path of a "contents" folder inside that location.
		/// </summary>
		public static string dataPath = "";				// 出力ファイルを置くフォルダ


		//--------各パラメータ
		private static bool instructorFlag = true;	// 講師ビデオの取り込みが可能か否かを示すフラグ(true/false)

		/// <summary>
		/// IsRecording and GetRecordingFlag both return this same field.
		/// </summary>
		private static bool recordingFlag = false;	// false:録画停止中　true:録画中

		/// <summary>
		/// Set through SetCombineStart and SetCombineComplete, and read through CombineHasStart and
		/// CombineHasComplete.
		/// </summary>
		private static bool startCombineFlag = false;		// 重複動作の防止
		private static bool completeCombineFlag = false;	// 重複動作の防止

		/// <summary>
		/// Set by GetTimeOffset to the longer of the two probed durations, in seconds.
		/// </summary>
		private static double contentDuration = 0.0;	// 録画時間

		private static string title = "";				// 講義名
		private static string author = "";				// 講義人
		/// <summary>
		/// Configuration leaves the slide size at these defaults, but it zeroes the video and
		/// camera sizes so that the ini must supply them.
		/// </summary>
		private static int slideWidth = 1280;			// 画面ファイルの横ピクセル数
		private static int slideHeight = 720;			// 画面ファイルの縦ピクセル数
		private static int instructorWidth = 480;		// 講師ビデオの横ピクセル数
		private static int instructorHeight = 360;		// 講師ビデオの縦ピクセル数
		/// <summary>
		/// The camera scale filter in GetInstructorParameter uses this height, not
		/// instructorHeight. instructorHeight is what the combine file records.
		/// </summary>
		private static int detectInstructorHeight = 360;	// 上にカーソルを置いた講師ビデオの縦ピクセル数
		/// <summary>
		/// Zero until Configuration measures the screen. DetectResolution treats zero as "no
		/// baseline yet" and skips the comparison.
		/// </summary>
		private static int desktopWidth = 0;			// デスクトップの横ピクセル数
		private static int desktopHeight = 0;			// デスクトップの縦ピクセル数
		private static int videoWidth = 1280;			// 映像の横ピクセル数
		private static int videoHeight = 720;			// 映像の縦ピクセル数
		private static int topMargin = 0;				// 講師ビデオ挿入前後の差
		private static string videoDevice = "";			// Webカメラ
		/// <summary>
		/// Only a positive value raises the eq contrast factor, while the value itself is always
		/// passed as the brightness argument.
		/// </summary>
		private static double brightnessLevel = 0;		// 明るさの補正値
		private static string audioDevice = "";			// マイク
		private static double volumeLevel = 0;			// 音声の補正値

		private static int videoRate = 0;				// ビデオビットレート
		private static int fps = 0;						// フレームレート
		private static int audioRate = 0;				// 音声ビットレート
		private static int audioFrequency = 0;			// 音声サンプリングレート

		private static string date = "";				// 日		動作チェック用
		private static string hour = "";				// 時		動作チェック用
		private static string minute = "";				// 分		動作チェック用
		/// <summary>
		/// Must be set through SetDateTime before CreateCombineFile, GetCombineFileName or any
		/// Delete method runs, because they all build file names from it.
		/// </summary>
		private static string dateTime = "";			// yyyymmddhhmmss			各ファイルの名称末尾に使用

		private static DateTime startTime;				// 開始時刻

		/// <summary>
		/// Stored by Configuration and compared by DetectResolution to notice a DPI change.
		/// </summary>
		private static int dpi = 0;						// 記録開始時のディスプレイ解像度




		/// <summary>
		/// ゆくラーレを動かすために最低限必要な前準備
		/// </summary>
		/// <returns>true:正常終了　false:異常終了</returns>
		public static bool Preparation()
		{
			//--------作業ディレクトリの取得
			if (SetAssemblyPath() == false)
				return false;

			//--------設定ファイルの読込み
			if (Configuration() == false)
				return false;

			// Both steps must succeed, in this order, because Configuration builds every path from
			// the assemblyPath found first.
			return true;
		}



		/// <summary>
		/// プログラム本体のあるフォルダの取得と、そのチェック
		/// </summary>
		public static bool SetAssemblyPath()
		{
			// Cleared first so that a failed lookup leaves an empty path rather than a stale one.
			assemblyPath = "";

			try
			{
				// 実行ファイルのフルパス
				assemblyPath = Assembly.GetEntryAssembly().Location;

				// 最後の「\」の位置
				int p = assemblyPath.LastIndexOf("\\");
				// Everything after the last backslash is cut off and the separator is kept. For
				// example, C:\App\LANLERA.exe becomes C:\App\.
				if (p >= 0)
				{
					// 実行ファイル名を削除して作業フォルダを切り出す
					assemblyPath = assemblyPath.Substring(0, p + 1);
				}
				else
				{
					// A location with no backslash gives no folder to work from, so startup stops.
					MessageBox.Show("正常な作業ディレクトリを取得できませんでした。\n" + assemblyPath, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
					return false;
				}
			}
			catch (Exception e1)
			{
				// Any exception while reading the location is shown to the user and ends the
				// preparation.
				MessageBox.Show(e1.ToString(), "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}

			return true;
		}



		/// <summary>
		/// 設定ファイルの読込みと、そのチェック
		/// </summary>
		public static bool Configuration()
		{
			// Zeroed before parsing so that a key missing from the ini fails the checks below
			// instead of keeping an older value.
			videoWidth = 0;
			videoHeight = 0;
			instructorWidth = 0;
			instructorHeight = 0;

			ffmpeg_exename = "";
			ffplay_exename = "";
			ffprobe_exename = "";

			dataPath = "";

			// アイコンのパス
			faviconPath = assemblyPath + "icons\\";
			// アイコンの有無確認
			if (File.Exists(faviconPath + faviconFileName) == false)
			{
				// This check runs before logPath is known, so it shows a plain message box rather
				// than the program's error window.
				MessageBox.Show("アイコンファイルが存在しません。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}


			// 設定ファイルの読み取り
			try
			{
				string line;
				int colon;

				// The using block closes the reader even when a parse error leaves the loop early.
				using (StreamReader file = new StreamReader(assemblyPath + configurationFileName, Encoding.GetEncoding(encoding)))
				{
					while ((line = file.ReadLine()) != null)
					{
						// Trimming first lets indented comment lines and lines of only spaces
						// count as skippable.
						line = line.Trim();

						// .iniファイルの空行とコメント行の除去
						if ((line.Length < 1) || (line.IndexOf('#') == 0) || (line.IndexOf(';') == 0))
						{
							continue;
						}

						// 文字の取り出し
						colon = line.IndexOf(':');
						// A colon at position 0 or no colon at all skips the line without a
						// message. The value is everything after the first colon, so a value can
						// itself contain colons.
						if (colon >= 1)
						{
							string key = line.Substring(0, colon);
							string value = line.Substring(colon + 1);

							// Keys are matched case-insensitively by substring, not equality, so
							// "AutoStopMode" also counts. If a key appears twice, the later line
							// wins.
							if (key.ToLower().Contains("autostop"))
							{
								// A non-numeric value makes Convert.ToInt32 throw, which the
								// general catch below reports as a read error. Any number other
								// than 1 turns the option off.
								if (Convert.ToInt32(value) == 1)
									autoStopFlag = true;
								else
									autoStopFlag = false;
							}

							if (key.ToLower().Contains("speakermute"))
							{
								if (Convert.ToInt32(value) == 1)
									speakerMuteFlag = true;
								else
									speakerMuteFlag = false;
							}

							// Only the default is read here. limitTime, which the capture
							// arguments use, is set elsewhere through SetLimitTime.
							if (key.ToLower().Contains("limittime"))
							{
								defaultLimitTime = Convert.ToInt32(value);
							}

							if (key.ToLower().Contains("videowidth"))
							{
								videoWidth = Convert.ToInt32(value);
							}

							if (key.ToLower().Contains("videoheight"))
							{
								videoHeight = Convert.ToInt32(value);
							}

							if (key.ToLower().Contains("instructorwidth"))
							{
								instructorWidth = Convert.ToInt32(value);
							}

							if (key.ToLower().Contains("instructorheight"))
							{
								instructorHeight = Convert.ToInt32(value);
							}

							if (key.ToLower().Contains("videorate"))
							{
								videoRate = Convert.ToInt32(value.Trim());
							}

							if (key.ToLower().Contains("fps"))
							{
								fps = Convert.ToInt32(value.Trim());
							}

							if (key.ToLower().Contains("audiorate"))
							{
								audioRate = Convert.ToInt32(value.Trim());
							}

							if (key.ToLower().Contains("audiofrequency"))
							{
								audioFrequency = Convert.ToInt32(value.Trim());
							}

							if (key.ToLower().Contains("ffmpeg"))
							{
								ffmpeg_exename = value.Trim();
							}

							if (key.ToLower().Contains("ffplay"))
							{
								ffplay_exename = value.Trim();
							}

							if (key.ToLower().Contains("ffprobe"))
							{
								ffprobe_exename = value.Trim();
							}

							if (key.ToLower().Contains("datapath"))
							{
								dataPath = value.Trim();
							}

							if (key.ToLower().Contains("watermarkflag"))
							{
								if (Convert.ToInt32(value.Trim()) == 1)
									watermarkFlag = true;
								else
									watermarkFlag = false;
							}

							if (key.ToLower().Contains("watermarkfile"))
							{
								watermarkFileName = value.Trim();
							}
						}
					}	// while
				}
			}	// try
			catch (FileNotFoundException e1)
			{
				// logPath is still empty at this point, so this entry goes to "logfile.txt"
				// relative to the current directory.
				WriteLogFile(e1.ToString());
				PrintErrorMessage("設定ファイルが見つかりません。", null);
				return false;
			}
			catch (Exception e1)
			{
				WriteLogFile(e1.ToString());
				PrintErrorMessage("設定ファイルの読み取り中にエラーが発生しました。", null);
				return false;
			}


			// 設定ファイルの妥当性チェック
			if ((defaultLimitTime <= 0) || (defaultLimitTime > 180) || (defaultLimitTime % 10 != 0) ||
				(instructorWidth <= 0) || (instructorHeight <= 0) || (instructorWidth % 2 == 1) || (instructorHeight % 2 == 1) ||
				(videoWidth <= 0) || (videoHeight <= 0) || (videoWidth % 2 == 1) || (videoHeight % 2 == 1) ||
				(videoRate <= 0) || (videoRate > 4000) ||
				(audioRate <= 0) ||
				(audioFrequency <= 0) ||
				(fps <= 0) || (fps >= 31) ||
				(ffmpeg_exename.Equals("")) || (ffplay_exename.Equals("")) || (ffprobe_exename.Equals("")) ||
				((!dataPath.Equals("Desktop")) && (!dataPath.Equals("Documents"))) ||
				(watermarkFlag && watermarkFileName.Equals("")))
			{
				// Checks that the limit is 10..180 minutes in steps of 10 (90 passes, 95 fails),
				// that all sizes are positive and even, that the video rate is 1..4000, that fps
				// is 1..30 and that the three tool names are non-empty. The data location must be
				// exactly "Desktop" or "Documents" (case-sensitive), and a file name is required
				// when the watermark is on.
				PrintErrorMessage("設定ファイルの内容に誤りがあります。", null);
				return false;
			}


			// LANLERA.ini で指定された変換ツールの実行ファイルパス
			toolPath = assemblyPath + "tools\\";
			// LANLERA.ini で指定された変換ツールの有無確認
			if (File.Exists(toolPath + ffmpeg_exename) == false)
			{
				// The tool names from the ini are looked up only in the tools subfolder of the
				// program folder.
				PrintErrorMessage("FFMpegの実行ファイルが存在しません。", null);
				return false;
			}
			if (File.Exists(toolPath + ffprobe_exename) == false)
			{
				PrintErrorMessage("FFProbeの実行ファイルが存在しません。", null);
				return false;
			}
			if (File.Exists(toolPath + ffplay_exename) == false)
			{
				PrintErrorMessage("FFPlayの実行ファイルが存在しません。", null);
				return false;
			}

			// The DLLs are looked up in the program folder itself, not in tools.
			if(File.Exists(assemblyPath + DirectShowDLLFileName) == false)
			{
				PrintErrorMessage("DirectShowのDLLファイルが存在しません。", null);
				return false;
			}
			if (File.Exists(assemblyPath + NAudioDLLFileName) == false)
			{
				PrintErrorMessage("NAudioのDLLファイルが存在しません。", null);
				return false;
			}

			// 透かし画像のパス
			if (watermarkFlag == true)
			{
				// The watermark image must sit in the images subfolder, and only when the
				// watermark is enabled.
				watermarkPath = assemblyPath + "images\\";
				if (File.Exists(watermarkPath + watermarkFileName) == false)
				{
					PrintErrorMessage("透かし画像のファイルが存在しません。", null);
					return false;
				}
			}

			// OS に登録されたユーザ名を取得
			currentUser = System.Environment.UserName;
			// An empty Windows user name stops startup.
			if (currentUser.Equals(""))
			{
				PrintErrorMessage("コンピュータのユーザ名を取得できません。", null);
				return false;
			}

			// 出力ファイルのフォルダ
			dataPath = Environment.GetFolderPath(dataPath.Equals("Desktop") ? Environment.SpecialFolder.DesktopDirectory : Environment.SpecialFolder.MyDocuments) + "\\contents\\";
			// dataPath now ends in "\contents\" under the Desktop or Documents folder. The folder
			// is created when missing.
			if (Directory.Exists(dataPath) == false)
			{
				if (Directory.CreateDirectory(dataPath).Exists == false)
				{
					PrintErrorMessage("データ用フォルダを作成することができません。", null);
					return false;
				}
			}

			// title takes the assembly title here, which also names the log folder. A later
			// SetTitle call replaces it.
			Assembly myAssembly = Assembly.GetExecutingAssembly();
			title = ((AssemblyTitleAttribute)myAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0]).Title;

			// ログファイルのフォルダ
			logPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + title + "\\";
			// After this point WriteLogFile writes to LocalApplicationData\<title>\logfile.txt.
			if (Directory.Exists(logPath) == false)
			{
				if (Directory.CreateDirectory(logPath).Exists == false)
				{
					PrintErrorMessage("ログ用フォルダを作成することができません。", null);
					return false;
				}
			}

			// ライセンスファイルのフォルダ
			licensePath = assemblyPath + "licenses\\";
			// The folder and the license file are checked separately so the user sees which one is
			// missing.
			if (Directory.Exists(licensePath) == false)
			{
				PrintErrorMessage("ライセンス用のフォルダが存在しません。", null);
				return false;
			}

			// ライセンスファイル
			licensePath += licenseFile;
			if (File.Exists(licensePath) == false)
			{
				PrintErrorMessage("ライセンスファイルが存在しません。", null);
				return false;
			}


			// 作業中のディスプレイ解像度
			SetDesktopWidth(DetectDesktopWidth());
			// Desktop width, height and DPI measured here become the baseline that
			// DetectResolution compares against later.
			SetDesktopHeight(DetectDesktopHeight());
			// 作業中のディスプレイの DPI
			SetDpi(DetectDpi());

			return true;
		}



		/// <summary>
		/// 新しいバージョンがリリースされているか、ネットワークにアクセスして調査する
		/// （フォームが開いている状態だと終了処理がしばらく待たされるので、ウィンドウを開く前に処理する）
		/// </summary>
		public static void CheckNewVersion(Version myVersion)
		{
			// Any failure, including network errors, timeouts and unexpected replies, is only
			// logged, so a failed check never blocks startup.
			try
			{
				// ネットワークに接続されていない場合は飛ばす
				if (NetworkInterface.GetIsNetworkAvailable() == false)
					return;

				// php を実行
				string url = "http://www.univ.example/guides/app/check_new_version.php";

				// The current version goes into the query string in the four-part dotted form.
				url = url + "?version=" + myVersion.ToString();

				// タイムアウト付きで問い合わせる
				WebClient httpClient = new WebClientWithTimeout();

				// Uses the system proxy settings so the request follows the same route as the rest
				// of Windows.
				httpClient.Proxy = WebRequest.GetSystemWebProxy();
				string str;
				// The client, the stream and the reader are all disposed when the block ends.
				using (httpClient)
				using (Stream st = httpClient.OpenRead(url))
				using (StreamReader sr = new StreamReader(st, Encoding.GetEncoding("UTF-8")))
				{
					str = sr.ReadToEnd();
				}

				// 前後の空白(スペース・改行など)を除く
				str = str.Trim();

				// IsMatch finds the pattern anywhere, but the split uses the whole trimmed reply.
				// Extra text makes int.Parse throw, and the catch logs it.
				if (Regex.IsMatch(str, @"\d+\.\d+\.\d+\.\d+"))
				{
					string[] new_str = str.Split('.');
					int[] new_version = { int.Parse(new_str[0]), int.Parse(new_str[1]), int.Parse(new_str[2]), int.Parse(new_str[3]) };

					string[] my_str = myVersion.ToString().Split('.');
					// Version.ToString leaves out components that were not set, so a two-part
					// version gives too few parts and the exception is logged.
					int[] my_version = { int.Parse(my_str[0]), int.Parse(my_str[1]), int.Parse(my_str[2]), int.Parse(my_str[3]) };

					if ((new_version[0] > my_version[0]) ||									// メジャーアップ
						((new_version[0] == my_version[0]) && (new_version[1] > my_version[1])) ||	// マイナーアップ
						((new_version[0] == my_version[0]) && (new_version[1] == my_version[1]) && (new_version[2] > my_version[2])) ||	// リビジョンアップ
						((new_version[0] == my_version[0]) && (new_version[1] == my_version[1]) && (new_version[2] == my_version[2]) && (new_version[3] > my_version[3])))	// ビルドナンバーアップ
					{
						string message = "新しいバージョン(" + new_version[0] + "." + new_version[1] + "." + new_version[2] + "." + new_version[3] + ")がリリースされています。";
						message += "\n";
						message += "このソフトの現在のバージョンは" + my_version[0] + "." + my_version[1] + "." + my_version[2] + "." + my_version[3] + "です。\n";
						message += "配布サイト(http://www.univ.example/guides/app/ )より最新版への更新を推奨します。";
						// The notice is informational only. The program continues either way.
						MessageBox.Show(message, "最新版のお知らせ", MessageBoxButton.OK, MessageBoxImage.Information);
					}
				}
			}
			catch (Exception e1)
			{
				WriteLogFile(e1.ToString());
			}
		}



		/// <summary>
		/// アイコンのフルパスを返す
		/// </summary>
		public static string GetIconFullPath()
		{
			// Empty until Configuration sets faviconPath, which then guarantees the file exists.
			return faviconPath + faviconFileName;
		}



		/// <summary>
		/// The auto-stop flag starts from the ini and can be changed later through SetAutoStopFlag.
		/// </summary>
		public static bool GetAutoStopFlag()
		{
			return autoStopFlag;
		}

		public static bool GetManualStopFlag()
		{
			return manualStopFlag;
		}

		public static bool GetSpeakerMuteFlag()
		{
			return speakerMuteFlag;
		}

		public static int GetDefaultLimitTime()
		{
			return defaultLimitTime;
		}

		/// <summary>
		/// limitTime is in minutes. Zero means the capture arguments carry no "-t" limit.
		/// </summary>
		public static int GetLimitTime()
		{
			return limitTime;
		}

		public static DateTime GetStartTime()
		{
			return startTime;
		}


		public static string GetAssemblyPath()
		{
			return assemblyPath;
		}

		public static string GetDataPath()
		{
			return dataPath;
		}

		public static string GetLicensePath()
		{
			return licensePath;
		}

		public static string GetTitle()
		{
			return title;
		}

		public static string GetAuthor()
		{
			return author;
		}
		
		public static int GetVideoWidth()
		{
			return videoWidth;
		}

		public static int GetVideoHeight()
		{
			return videoHeight;
		}

		public static int GetInstructorWidth()
		{
			return instructorWidth;
		}

		public static int GetInstructorHeight()
		{
			return instructorHeight;
		}

		public static int GetDesktopWidth()
		{
			return desktopWidth;
		}

		public static int GetDesktopHeight()
		{
			return desktopHeight;
		}

		public static int GetSlideWidth()
		{
			return slideWidth;
		}

		public static int GetSlideHeight()
		{
			return slideHeight;
		}

		public static int GetTopMargin()
		{
			return topMargin;
		}

		public static double GetVolumeLevel()
		{
			return volumeLevel;
		}

		public static int GetFPS()
		{
			return fps;
		}

		public static bool GetWatermarkFlag()
		{
			return watermarkFlag;
		}

		/// <summary>
		/// Returns only the file name when the watermark is off, because watermarkPath is then
		/// never set.
		/// </summary>
		public static string GetWatermarkFullPath()
		{
			return watermarkPath + watermarkFileName;
		}

		public static int GetVideoRate()
		{
			return videoRate;
		}

		public static string GetVideoDevice()
		{
			return videoDevice;
		}

		public static string GetAudioDevice()
		{
			return audioDevice;
		}

		public static string GetFFMpegFullPath()
		{
			// The three tool paths are checked for existence only once, during Configuration.
			return toolPath + ffmpeg_exename;
		}

		public static string GetFFProbeFullPath()
		{
			return toolPath + ffprobe_exename;
		}

		public static string GetFFPlayFullPath()
		{
			return toolPath + ffplay_exename;
		}

		public static string GetCombineParameter()
		{
			return combineParameter;
		}

		public static string GetDate()
		{
			return date;
		}

		public static string GetHour()
		{
			return hour;
		}

		public static string GetMinute()
		{
			return minute;
		}

		public static string GetDateTime()
		{
			return dateTime;
		}
		 
		public static string GetEncoding()
		{
			return encoding;
		}

		public static string GetLogfileFullPath()
		{
			// Before Configuration this is just "logfile.txt", a path relative to the current
			// directory.
			return logPath + logfile_name;
		}

		public static string GetDirectShowDLLFileName()
		{
			return DirectShowDLLFileName;
		}
		 
		public static string GetNAudioDLLFileName()
		{
			return NAudioDLLFileName;
		}

		public static string GetDirectShowDLLFullPath()
		{
			return toolPath + DirectShowDLLFileName;
		}
		 
		public static string GetNAudioDLLFullPath()
		{
			return toolPath + NAudioDLLFileName;
		}



		/// <summary>
		/// 画面録画の開始パラメータの作成
		/// </summary>
		public static string GetSlideParameter(string datetime)
		{
			// Builds the ffmpeg arguments that capture the whole desktop through gdigrab, with the
			// mouse pointer, and write H.264 to dataPath\slide<stamp>.mp4. "-y" overwrites an
			// existing file.
			string str = "";

			//--------定型部分
				str += "-y -rtbufsize 128M -probesize 128M -f gdigrab -draw_mouse 1 -thread_queue_size 128 -i desktop";
				// “-thread_queue_size”は、映像取得の先読みバッファサイズを指定する。



			//--------スライド部分

				str += " -pix_fmt yuv420p -vcodec libx264 -b:v " + videoRate + "k -preset ultrafast -sws_flags lanczos";

				// 画面取り込みは slideWidth x slideHeight、映像サイズは videoWidth x videoHeight なので、中央に配置する位置
				int x = (videoWidth - slideWidth) / 2;

				int y = (videoHeight - slideHeight) / 2;
				if (x % 2 == 1)
					x++;

				if (y % 2 == 1)
					y++;

				// Samples at fps, crops the full measured desktop from its top-left corner, then
				// scales to the slide size. For a 1920x1080 desktop this gives
				// crop=1920:1080:0:0,scale=1280:720.
				str += " -filter_complex \"fps=" + fps + ",crop=" + desktopWidth + ":" + desktopHeight + ":0:0,scale=" + slideWidth + ":" + slideHeight + "\"";

				// Both builders add the same low-latency tuning and a single encoder thread.
				str += " -tune zerolatency -threads 1";

				// "-ss" で録画される際の待機時間

				str += " -ss 7.5";


				//--------時間指定
				int totalSec = GetLimitTime() * 60;
				// Minutes are converted to seconds, so a 90-minute limit gives "-t 5400". Zero or
				// a negative value leaves the recording open-ended.
				if (totalSec > 0)
					str += " -t " + totalSec;



				//--------作成時刻の記録
				str += " -metadata \"creation_time\"=now";



				//--------出力ファイル部分
				str += " " + "\"" + dataPath + slide_prefix + datetime + ".mp4\"";

			// The stamp passed in must be the same dateTime that the combine and delete methods
			// later use, or they will not find this file.
			return str;
		}



		/// <summary>
		/// 講師ビデオ(または音声)録画の開始パラメータの作成
		/// </summary>
		public static string GetInstructorParameter(string datetime)
		{
			// Builds the ffmpeg dshow arguments for the microphone, plus the camera when
			// instructorFlag is set. The output is instructor<stamp>.mp4 with video or
			// instructor<stamp>.mp3 with audio only.
			string str = "";


			//--------定型部分
			str += "-y -rtbufsize 128M -probesize 128M -f dshow -thread_queue_size 128";
			// “-thread_queue_size”は、映像取得の先読みバッファサイズを指定する。

			// 映像をとる場合
			if (GetInstructorFlag())
				str += " -vsync 1";



			//--------入力デバイス
			str += " -i ";


			// With a camera the input becomes video="<camera>":audio="<mic>". Without one it is
			// the audio part alone.
			if (GetInstructorFlag())
				str += "video=\"" + videoDevice + "\":";

			
			
			//--------講師ビデオ部分
			str += "audio=\"" + audioDevice + "\"";
			if (GetInstructorFlag())
			{
				// The first two eq values are contrast and brightness. A level of 0.2 gives
				// "eq=1.2:0.2", while a negative level keeps contrast at 1 and passes the negative
				// brightness.
				double eq = 1;

				if (brightnessLevel > 0)
					eq = eq + brightnessLevel;


				// 指定された解像度より横幅が小さい映像を取り込む場合はビットレートを調整
				int instructorVideoRate;
				// A narrower camera picture gets a proportional share of the bit rate. With width
				// 480, video width 1280 and rate 2000, that is 480/1280*2000 = 750k. Otherwise the
				// full rate is used.
				if (instructorWidth < slideWidth)
				{
					instructorVideoRate = (int)((double)instructorWidth / videoWidth * videoRate);
				}
				else
				{
					instructorVideoRate = videoRate;
				}

				str += " -pix_fmt yuv420p -vcodec libx264 -b:v " + instructorVideoRate + "k -preset ultrafast";
				str += " -vf \"eq=" + eq + ":" + brightnessLevel + ",scale=" + instructorWidth + ":" + detectInstructorHeight + " ,fps=" + fps + "\"";
			}
			else
			{
				// "-vn" drops any video so that only the audio stream is encoded.
				str += " -vn";
			}


			//--------音声部分
			// 音声コーデック、チャンネル数、ビットレート、サンプリングレート
			str += " -acodec mp3 -ac 2 -ab " + audioRate + "k -ar " + audioFrequency;

			// 音量調整
			str += " -af \"volume=" + GetVolumeLevel() + "\"";



			//--------共通部分
			str += " -tune zerolatency -threads 1";
			if (GetInstructorFlag())
			{
				str += " -sws_flags lanczos";
			}

			// "-ss" で録画される際の待機時間
			str += " -ss 8.0";



			//--------時間指定
			int totalSec = GetLimitTime() * 60;
			// Uses the same limitTime rule as the screen capture, so both recordings end after the
			// same number of seconds.
			if (totalSec > 0)
				str += " -t " + totalSec;



			//--------作成時刻の記録
			str += " -metadata \"creation_time\"=now";



			//--------出力ファイル部分
			if (GetInstructorFlag())
				str += " " + "\"" + dataPath + instructor_prefix + datetime + ".mp4\"";
			else
				str += " " + "\"" + dataPath + instructor_prefix + datetime + ".mp3\"";
			return str;
		}



		/// <summary>
		/// 合成する２つのファイルの時間差を特定する
		/// </summary>
		public static double GetTimeOffset(string instructorFileName, string slideFileName)
		{
			// offset is assigned only after both durations are parsed, so any failure returns 0.0.
			double offset = 0.0;
			// Tracks whether a started probe has not been disposed yet, so the catch disposes it
			// only in that case.
			bool startProcess = false;
			Process probe = null;
			try
			{
				probe = new Process();
				probe.StartInfo.FileName = GetFFProbeFullPath();
				probe.StartInfo.Arguments = "\"" + instructorFileName + "\"";
				WriteLogFile("\"" + probe.StartInfo.FileName + "\" " + probe.StartInfo.Arguments);
				probe.StartInfo.CreateNoWindow = true;
				probe.StartInfo.UseShellExecute = false;
				probe.StartInfo.RedirectStandardInput = true;
				probe.StartInfo.RedirectStandardError = true;
				probe.StartInfo.RedirectStandardOutput = true;
				probe.Start();
				startProcess = true;

				// ffprobe prints its stream report on standard error. The stream is read to its
				// end before WaitForExit, and standard output is not read.
				string errout = probe.StandardError.ReadToEnd();
				probe.WaitForExit();
				probe.Dispose();
				startProcess = false;


				// 取得した元データから時間を特定する
				int index = errout.IndexOf("Duration: ");
				// Takes the 11 characters after "Duration: " as HH:MM:SS.ss. For example,
				// "00:12:34.56" gives 0*3600 + 12*60 + 34.56 = 754.56 seconds.
				string str = errout.Substring(index + 10, 11);
				double instructor_time = Convert.ToInt32(str.Substring(0, 2)) * 3600;
				instructor_time += Convert.ToInt32(str.Substring(3, 2)) * 60;
				instructor_time += Convert.ToDouble(str.Substring(6, 5));
				

				// The second probe repeats the same steps for the screen file.
				probe = new Process();
				probe.StartInfo.FileName = GetFFProbeFullPath();
				probe.StartInfo.Arguments = "\"" + slideFileName + "\"";
				WriteLogFile("\"" + probe.StartInfo.FileName + "\" " + probe.StartInfo.Arguments);
				probe.StartInfo.CreateNoWindow = true;
				probe.StartInfo.UseShellExecute = false;
				probe.StartInfo.RedirectStandardInput = true;
				probe.StartInfo.RedirectStandardError = true;
				probe.StartInfo.RedirectStandardOutput = true;
				probe.Start();
				startProcess = true;

				errout = probe.StandardError.ReadToEnd();
				probe.WaitForExit();
				probe.Dispose();
				startProcess = false;


				// 取得した元データから時間を特定する
				index = errout.IndexOf("Duration: ");
				str = errout.Substring(index + 10, 11);
				double slide_time = Convert.ToInt32(str.Substring(0, 2)) * 3600;
				slide_time += Convert.ToInt32(str.Substring(3, 2)) * 60;
				slide_time += Convert.ToDouble(str.Substring(6, 5));


				// 長い方のファイルの時間を録画時間とする
				if (instructor_time > slide_time)
					SetContentDuration(instructor_time);
				else
					SetContentDuration(slide_time);

				// 講師ファイルと画面ファイルの時間差(0.1秒単位で切り捨て)
				offset = instructor_time - slide_time;
				// The cast truncates toward zero at 0.1 s. For example, 754.56 - 752.13 = 2.43
				// gives 2.4, and -0.37 gives -0.3. A positive result means the camera file is
				// longer.
				offset = (int)(offset * 10.0) / 10.0;
			}
			catch (Exception e1)
			{
				WriteLogFile(e1.ToString());

				// When the failure came while a probe was still open, that probe is closed and
				// disposed before the error is reported.
				if (startProcess == true)
				{
					probe.Close();
					probe.Dispose();
				}

				PrintErrorMessage("コンテンツに異常があるため合成できません。", null);
				// Setting the exit flag signals the rest of the program that the combine cannot
				// continue.
				AppsInformation.SetExitFlag(true);
			}

			return offset;
		}



		/// <summary>
		/// 録画時間を求める
		/// </summary>
		public static double GetContentDuration()
		{
			return contentDuration;
		}


		/// <summary>
		/// 講師ビデオの取り込みが可能か否かを示すフラグ(true/false)を求める
		/// </summary>
		public static bool GetInstructorFlag()
		{
			// Starts as true and is changed only through SetInstructorFlag.
			return instructorFlag;
		}


		/// <summary>
		/// 録画プロセス中かどうか
		/// </summary>
		public static bool GetRecordingFlag()
		{
			return recordingFlag;
		}


		/// <summary>
		/// 録画を開始できるかどうかに関するフラグ
		/// </summary>
		public static bool GetRecordingStartFlag()
		{
			return recordingStartFlag;
		}


		/// <summary>
		/// 録画に失敗したかどうかに関するフラグ
		/// </summary>
		public static bool GetRecordingErrorFlag()
		{
			return recordingErrorFlag;
		}


		/// <summary>
		/// 続けて録画できるかどうか
		/// </summary>
		public static bool GetContinueFlag()
		{
			return continueFlag;
		}


		public static string GetContentPrefix()
		{
			return content_prefix;
		}
		 
		public static string GetCombinePrefix()
		{
			return combine_prefix;
		}


		/// <summary>
		/// 合成指示ファイルの拡張子
		/// </summary>
		public static string GetCombineExtention()
		{
			return combine_extention;
		}


		/// <summary>
		/// 合成の設定ファイル名を取得する
		/// </summary>
		public static string GetCombineFileName()
		{
			// Gives the same path that CreateCombineFile writes, so dataPath and dateTime must be
			// unchanged between the two calls.
			return GetDataPath() + GetCombinePrefix() + GetDateTime() + "." + GetCombineExtention();
		}


		/// <summary>
		/// 合成されたファイル数を求める
		/// </summary>
		public static int GetCombineContents()
		{
			return combineContents;
		}


		/// <summary>
		/// 録画されたファイル数を求める
		/// </summary>
		public static int GetRecordingContents()
		{
			return recordingContents;
		}


		/// <summary>
		/// ディスプレイの DPI を取得する
		/// </summary>
		public static int GetDpi()
		{
			return dpi;
		}



		/// <summary>
		/// 手動停止フラグの設定
		/// </summary>
		public static void SetManualStopFlag(bool flag)
		{
			manualStopFlag = flag;
		}


		/// <summary>
		/// 自動停止フラグの設定
		/// </summary>
		public static void SetAutoStopFlag(bool flag)
		{
			autoStopFlag = flag;
		}


		/// <summary>
		/// 制限時間の設定
		/// </summary>
		public static void SetLimitTime(int data)
		{
			limitTime = data;
		}


		/// <summary>
		/// 開始時刻の記録
		/// </summary>
		public static void SetStartTime(DateTime date)
		{
			startTime = date;
		}


		/// <summary>
		/// 講義名の設定
		/// </summary>
		public static void SetTitle(string str)
		{
			// Surrounding spaces are removed. A null argument throws.
			title = str.Trim();
		}


		/// <summary>
		/// 講演者名の設定
		/// </summary>
		public static void SetAuthor(string str)
		{
			author = str.Trim();
		}




		/// <summary>
		/// 画面の横サイズを指定する
		/// </summary>
		public static void SetSlideWidth(int width)
		{
			slideWidth = width;
		}


		/// <summary>
		/// 画面の縦サイズを指定する
		/// </summary>
		public static void SetSlideHeight(int height)
		{
			slideHeight = height;
		}


		/// <summary>
		/// デスクトップの横サイズを指定する
		/// </summary>
		public static void SetDesktopWidth(int width)
		{
			desktopWidth = width;
		}


		/// <summary>
		/// デスクトップの縦サイズを指定する
		/// </summary>
		public static void SetDesktopHeight(int height)
		{
			desktopHeight = height;
		}


		/// <summary>
		/// 講師ビデオ挿入前後のずれを設定する
		/// </summary>
		public static void SetTopMargin(int margin)
		{
			topMargin = margin;
		}


		/// <summary>
		/// 講師ビデオの出力サイズのうち、カーソルを上に置いた際の縦ピクセル数を指定する
		/// </summary>
		public static void SetDetectInstructorHeight(int height)
		{
			// This height is the one the camera scale filter uses when the capture arguments are
			// built.
			detectInstructorHeight = height;
		}


		/// <summary>
		/// 輝度の補正を指定する
		/// </summary>
		public static void SetBrightnessLevel(double level)
		{
			brightnessLevel = level;
		}


		/// <summary>
		/// 音量の補正を指定する
		/// </summary>
		public static void SetVolumeLevel(double level)
		{
			volumeLevel = level;
		}


		/// <summary>
		/// Webカメラを設定する
		/// </summary>
		public static void SetVideoDevice(string device)
		{
			videoDevice = device;
		}


		/// <summary>
		/// マイクを設定する
		/// </summary>
		public static void SetAudioDevice(string device)
		{
			audioDevice = device;
		}


		/// <summary>
		/// 日付の設定
		/// </summary>
		public static void SetDate(string str)
		{
			date = str;
		}


		/// <summary>
		/// フレームレートの設定
		/// </summary>
		public static void SetFPS(int data)
		{
			fps = data;
		}


		/// <summary>
		/// ビデオのビットレートを設定する
		/// </summary>
		public static void SetVideoRate(int data)
		{
			videoRate = data;
		}


		/// <summary>
		/// 時刻(時)の設定
		/// </summary>
		public static void SetHour(string str)
		{
			hour = str;
		}


		/// <summary>
		/// 時刻(分)の設定
		/// </summary>
		public static void SetMinute(string str)
		{
			minute = str;
		}



		/// <summary>
		/// 現在の時刻(年月日時分秒)の設定
		/// </summary>
		public static void SetDateTime(string str)
		{
			// Every file name of one recording is built from this stamp, so it should be set once
			// before recording starts and left unchanged until combining and cleanup finish.
			dateTime = str;
		}


		/// <summary>
		/// 現時点で録画されたファイル数を０と認識
		/// </summary>
		public static void InitiateRecordingContents()
		{
			recordingContents = 0;
		}


		/// <summary>
		/// 現時点で合成されたファイル数を０と認識
		/// </summary>
		public static void InitiateCombineContents()
		{
			combineContents = 0;
		}


		/// <summary>
		/// ファイルが録画されたことの通知
		/// </summary>
		public static void IncrementRecordingContents()
		{
			// No upper bound is checked. The counter only grows until the next Initiate call.
			recordingContents ++;
		}


		/// <summary>
		/// ファイルが合成されたことの通知
		/// </summary>
		public static void IncrementCombineContents()
		{
			combineContents ++;
		}


		/// <summary>
		/// 講師ビデオの取り込みが可能か否かを示すフラグ(true/false)を設定する
		/// </summary>
		public static void SetInstructorFlag(bool flag)
		{
			instructorFlag = flag;
		}


		/// <summary>
		/// 録画プロセス中かどうかのフラグの設定
		/// </summary>
		public static void SetRecordingFlag(bool flag)
		{
			// Both GetRecordingFlag and IsRecording read the field set here.
			recordingFlag = flag;
		}


		/// <summary>
		/// 録画を開始できるかどうかに関するフラグの設定
		/// </summary>
		public static void SetRecordingStartFlag(bool flag)
		{
			recordingStartFlag = flag;
		}


		/// <summary>
		/// 録画に失敗したかどうかに関するフラグの設定
		/// </summary>
		public static void SetRecordingErrorFlag(bool flag)
		{
			recordingErrorFlag = flag;
		}


		/// <summary>
		/// 録画を続けられるかどうかのフラグの設定
		/// </summary>
		public static void SetContinueFlag(bool flag)
		{
			continueFlag = flag;
		}


		/// <summary>
		/// 合成パラメータの設定
		/// </summary>
		public static void SetCombineParameter(string parameter)
		{
			combineParameter = parameter;
		}


		/// <summary>
		///合成プロセス中かどうかのフラグの設定
		/// </summary>
		public static void SetCombineStart(bool flag)
		{
			startCombineFlag = flag;
		}


		/// <summary>
		/// ビデオ素材の経過時間を設定
		/// </summary>
		public static void SetContentDuration(double data)
		{
			contentDuration = data;
		}


		/// <summary>
		/// 合成終了フラグの設定
		/// </summary>
		public static void SetCombineComplete(bool flag)
		{
			completeCombineFlag = flag;
		}


		/// <summary>
		/// ディスプレイの DPI を設定する
		/// </summary>
		public static void SetDpi(int newDpi)
		{
			dpi = newDpi;
		}



		//--------Getting flags
		/// <summary>
		/// Recording フラグの取得
		/// </summary>
		public static bool IsRecording()
		{
			return recordingFlag;
		}


		/// <summary>
		/// 合成処理開始の確認
		/// </summary>
		public static bool CombineHasStart()
		{
			return startCombineFlag;
		}


		/// <summary>
		/// 合成処理完了の確認
		/// </summary>
		public static bool CombineHasComplete()
		{
			return completeCombineFlag;
		}



		/// <summary>
		/// マイクやカメラの情報を記録しておく、合成指示記録ファイルを作る
		/// </summary>
		public static bool CreateCombineFile()
		{
			// 文字コード
			Encoding enc = Encoding.GetEncoding(AppsInformation.encoding);

			// Overwrites any earlier combine file of the same stamp. An exception from opening the
			// file is not caught here and reaches the caller.
			StreamWriter file = new StreamWriter(dataPath + combine_prefix + dateTime + "." + combine_extention, false, enc);
			if (file == null)
				return false;

			try
			{
				// Each line uses the same "Key:value" form that Configuration parses, so the file
				// can be read back with the same colon rule.
				file.WriteLine("DateTime:" + dateTime);

				if (instructorFlag == true)
				{
					// With a camera the file records the .mp4 name and the camera size. Without
					// one it records the .mp3 name and zero size.
					file.WriteLine("InstructorFlag:1");
					file.WriteLine("InstructorFile:instructor" + dateTime + ".mp4");
					file.WriteLine("InstructorWidth:" + instructorWidth);
					file.WriteLine("InstructorHeight:" + instructorHeight);
				}
				else
				{
					file.WriteLine("InstructorFlag:0");
					file.WriteLine("InstructorFile:instructor" + dateTime + ".mp3");
					file.WriteLine("InstructorWidth:0");
					file.WriteLine("InstructorHeight:0");
				}
				// The remaining lines store the values in effect at recording time, so a later
				// combine does not depend on the current ini.
				file.WriteLine("TopMargin:" + topMargin);			
				file.WriteLine("SlideFile:slide" + dateTime + ".mp4");
				file.WriteLine("SlideWidth:" + slideWidth);
				file.WriteLine("SlideHeight:" + slideHeight);
				file.WriteLine("VideoWidth:" + videoWidth);
				file.WriteLine("VideoHeight:" + videoHeight);
				file.WriteLine("VideoRate:" + videoRate);
				file.WriteLine("FPS:" + fps);
				file.WriteLine("AudioRate:" + audioRate);
				file.WriteLine("AudioFrequency:" + audioFrequency);
				file.Flush();
				// Closing here also releases the file for the combine step that reads it.
				file.Close();
			}
			catch (Exception e1)
			{
				// The file is closed here too, so it stays neither open nor locked. Closing flushes
				// again, and a write that failed once fails again, so that error is passed over.
				try
				{
					file.Close();
				}
				catch (Exception)
				{
				}
				MessageBox.Show(e1.ToString(), "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}

			return true;
		}



		/// <summary>
		/// ゆくラーレが作っている画面ファイルを削除する
		/// </summary>
		public static void DeleteSlideFile()
		{
			try
			{
				// Checking existence first lets a missing file pass quietly. Errors such as a file
				// still held by ffmpeg are only logged.
				if (File.Exists(dataPath + slide_prefix + dateTime + ".mp4") == true)
						File.Delete(dataPath + slide_prefix + dateTime + ".mp4");
			}
			catch (Exception e1)
			{
				WriteLogFile(e1.ToString());
			}
		}



		/// <summary>
		/// ゆくラーレが作っている講師ビデオ(音声)ファイルを削除する
		/// </summary>
		public static void DeleteInstructorFile()
		{
			try
			{
				// The extension is chosen by the current instructorFlag, which must match the one
				// used when recording.
				if (GetInstructorFlag() == true)
				{
					if (File.Exists(dataPath + instructor_prefix + dateTime + ".mp4") == true)
						File.Delete(dataPath + instructor_prefix + dateTime + ".mp4");
				}
				else
				{
					if (File.Exists(dataPath + instructor_prefix + dateTime + ".mp3") == true)
						File.Delete(dataPath + instructor_prefix + dateTime + ".mp3");
				}
			}
			catch (Exception e1)
			{
				WriteLogFile(e1.ToString());
			}
		}



		/// <summary>
		/// ゆくラーレが作っているコンテンツファイルを削除する
		/// </summary>
		public static void DeleteContentFile()
		{
			// Removes only the combined output of the current stamp. The screen and camera files
			// are handled by the two methods above.
			try
			{
				// コンテンツファイルがあれば削除する
				if (File.Exists(dataPath + content_prefix + dateTime + ".mp4") == true)
					File.Delete(dataPath + content_prefix + dateTime + ".mp4");
			}
			catch (Exception e1)
			{
				WriteLogFile(e1.ToString());
			}
		}


		/// <summary>
		/// 作業ログを書き出す
		/// </summary>
		/// <param name="str">ログに記録したい文字</param>
		public static void WriteLogFile(string str)
		{
			// Each call appends one timestamped line. Every error is swallowed, so logging never
			// throws into its caller.
			try
			{
				// 時刻の取得
				DateTime date = DateTime.Now;

				// ログファイルを最終行に追加記述
				using (StreamWriter file = new StreamWriter(GetLogfileFullPath(), true, Encoding.GetEncoding(GetEncoding())))
				{
					// The entry starts with the current local time in the default format, followed
					// by " : " and the text.
					file.WriteLine(date.ToString() + " : " + str);
					file.Flush();
				}
			}
			catch (Exception)
			{
				// 何もせず、とりあえず読み飛ばす
			}
		}


		/// <summary>
		/// エラーメッセージを表示する
		/// </summary>
		/// <param name="message">表示したい文字列</param>
		public static void PrintErrorMessage(string message, Window owner = null)
		{
			// プログラムのアセンブリ情報を取得
			Assembly assy = Assembly.GetExecutingAssembly();

			// プログラムの名称を取得
			String title = ((AssemblyTitleAttribute)assy.GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0]).Title;

			// エラー表示
			Window6 win = new Window6();
			// The window title is the assembly title plus a suffix, and ShowDialog blocks the
			// caller until the user closes the window.
			win.Title = title + " : エラー";		// ウィンドウのタイトルバーを指定
			// A null owner is allowed, and the window then shows on the taskbar by itself.
			win.Owner = owner;
			win.ShowInTaskbar = true;	// ウィンドウをタスクバーに表示させる
			// Topmost keeps the message above the full-screen windows being recorded.
			win.Topmost = true;
			win.resultBlock.Foreground = new SolidColorBrush(Colors.Red);
			win.resultBlock.Text = message;
			win.resultBlock.TextAlignment = TextAlignment.Center;
			win.button.Content = "OK";
			win.ShowDialog();
		}


		/// <summary>
		/// 警告メッセージを表示する
		/// </summary>
		/// <param name="message">表示したい文字列</param>
		public static void PrintWarningMessage(string message, Window owner = null)
		{
			// プログラムのアセンブリ情報を取得
			Assembly assy = Assembly.GetExecutingAssembly();

			// プログラムの名称を取得
			string title = ((AssemblyTitleAttribute)assy.GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0]).Title;

			// 警告表示
			Window6 win = new Window6();
			// This window looks the same as the error window. Only the title suffix differs.
			win.Title = title + " : 警告";		// ウィンドウのタイトルバーを指定
			win.Owner = owner;
			win.ShowInTaskbar = true;		// ウィンドウをタスクバーに表示させる
			win.Topmost = true;
			win.resultBlock.Foreground = new SolidColorBrush(Colors.Red);
			win.resultBlock.Text = message;
			win.resultBlock.TextAlignment = TextAlignment.Center;
			win.button.Content = "OK";
			win.ShowDialog();
		}


		/// <summary>
		/// 一般メッセージを表示する
		/// </summary>
		/// <param name="message">表示したい文字列</param>
		public static void PrintInformationMessage(string message, string title, Window owner)
		{
			// プログラムのアセンブリ情報を取得
			Assembly assy = Assembly.GetExecutingAssembly();

			// プログラムの名称を取得
			string prg_title = ((AssemblyTitleAttribute)assy.GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0]).Title;

			// メッセージ表示
			Window6 win = new Window6();
			// The caller supplies the title suffix. The text is blue and the button label is left
			// as Window6 defines it.
			win.Title = prg_title + " : " + title;		// ウィンドウのタイトルバーを指定
			win.Owner = owner;
			win.ShowInTaskbar = true;		// ウィンドウをタスクバーに表示させる
			win.Topmost = true;
			win.resultBlock.Foreground = new SolidColorBrush(Colors.Blue);
			win.resultBlock.Text = message;
			win.resultBlock.TextAlignment = TextAlignment.Center;
			win.ShowDialog();
		}



		/// <summary>
		/// exitFlag の値を書き換える
		/// </summary>
		public static void SetExitFlag(bool flag)
		{
			// GetTimeOffset sets this flag on failure, and other code reads it through
			// GetExitFlag.
			exitFlag = flag;
		}

		/// <summary>
		/// exitFlag の値を取得する
		/// </summary>
		public static bool GetExitFlag()
		{
			return exitFlag;
		}

		/// <summary>
		/// safelyStopFlag値を書き換える
		/// </summary>
		public static void SetSafelyStopFlag(bool flag)
		{
			// Set and read only through this pair or through direct access to the public field.
			safelyStopFlag = flag;
		}

		/// <summary>
		/// safelyStopFlag の値を取得する
		/// </summary>
		public static bool GetSafelyStopFlag()
		{
			return safelyStopFlag;
		}



		/// <summary>
		/// Win API を利用してディスプレイの DPI(横方向)を求める
		/// </summary>
		public static int DetectDpi()
		{
			// Device-caps index 88 is read from the screen DC, and the DC is released before
			// returning.
			SetProcessDPIAware();
			// Passing IntPtr.Zero gets the DC of the whole screen. Device-caps index 88 gives the
			// horizontal value that is returned.
			IntPtr dc = GetWindowDC(IntPtr.Zero);
			int dpiX = GetDeviceCaps(dc, 88);
			ReleaseDC(IntPtr.Zero, dc);
			return dpiX;
		}

		/// <summary>
		/// 現在の解像度(横ピクセル数)を調べる
		/// </summary>
		public static int DetectDesktopWidth()
		{
			// The screen that contains point (0,0) is the primary display, so only its size is
			// returned.
			SetProcessDPIAware();

			// 現在の解像度(横ピクセル数)を調べて返却
			return System.Windows.Forms.Screen.GetBounds(new System.Drawing.Point(0, 0)).Width;
		}

		/// <summary>
		/// 現在の解像度(縦ピクセル数)を調べる
		/// </summary>
		public static int DetectDesktopHeight()
		{
			SetProcessDPIAware();
			// 現在の解像度(縦ピクセル数)を調べて返却
			return System.Windows.Forms.Screen.GetBounds(new System.Drawing.Point(0, 0)).Height;
		}

		/// <summary>
		/// 画面の解像度が変わった時の挙動を記述する
		/// </summary>
		public static void DetectResolution()
		{
			// 動画ファイルを作りながら Desktop サイズが変わった場合のエラー防止
			try
			{
				// ディスプレイの解像度や拡大率を現在の値に取得し直す
				System.Windows.Media.Matrix transform = PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow).CompositionTarget.TransformToDevice;
				// M11 and M22 are the DPI scale factors of the main window's display. At 150%
				// scaling both are 1.5.
				double scaleX = transform.M11;
				double scaleY = transform.M22;

				int desktopWidth = 0;
				int desktopHeight = 0;
				Rectangle deskTopArea = System.Windows.Forms.Screen.GetBounds(new System.Drawing.Point(0, 0));
				desktopWidth = deskTopArea.Width;
				desktopHeight = deskTopArea.Height;

				// 現在の DPI 値
				int dpi = AppsInformation.DetectDpi();

				// 仮想スクリーン全体の物理ピクセル数
				int virtualScreenWidth = (int)(System.Windows.SystemParameters.VirtualScreenWidth * scaleX);
				// Virtual screen sizes come in device-independent units and are scaled to physical
				// pixels. Two 1920x1080 screens side by side at 100% give 3840 against a primary
				// width of 1920, which triggers the warning below.
				int virtualScreenHeight = (int)(System.Windows.SystemParameters.VirtualScreenHeight * scaleY);

				// 拡張デスクトップの場合は終了する
				if ((desktopWidth != virtualScreenWidth) || (desktopHeight != virtualScreenHeight))
				{
					PrintWarningMessage("拡張デスクトップには対応していません。\n液晶プロジェクター等をご利用の場合は\n「ディスプレイの複製」を選択してください。", null);

					// The warning appears before Shutdown, and the return keeps the rest of the
					// method from running.
					System.Windows.Application.Current.Shutdown();
					return;
				}

				// These baseline values were stored by Configuration. A zero means no baseline
				// yet, so that part of the check is skipped.
				int initDesktopWidth = AppsInformation.GetDesktopWidth();		// 起動時の値（幅）
				int initDesktopHeight = AppsInformation.GetDesktopHeight();	// 起動時の値（高さ）
				int initDpi = AppsInformation.GetDpi();						// 起動時の DPI値

				// A change in DPI, width or height against a non-zero baseline stops the program
				// and marks the recording as failed.
				if ((initDpi > 0) && (initDpi != dpi) ||
					((initDesktopWidth > 0) && (initDesktopWidth != desktopWidth)) || ((initDesktopHeight > 0) && (initDesktopHeight != desktopHeight)))
				{
					// ユーザにエラー告知
					AppsInformation.PrintErrorMessage("ディスプレイの設定が変更されました。\n機器は接続したまま再度ログインしてください。", null);

					AppsInformation.SetRecordingErrorFlag(true);
					// Shutdown only queues application exit, so the explicit return stops the
					// changed values from being stored.
					System.Windows.Application.Current.Shutdown();
					return;
				}
				
				// When nothing changed, or no baseline existed, the current values are stored as
				// the new baseline.
				AppsInformation.SetDpi(dpi);
				
				AppsInformation.SetDesktopWidth(desktopWidth);
				AppsInformation.SetDesktopHeight(desktopHeight);
			}
			catch (Exception e1)
			{
				// Failures, such as a missing main window or presentation source, are only logged
				// and nothing is updated.
				WriteLogFile(e1.ToString());
			}
		}
	}
}
