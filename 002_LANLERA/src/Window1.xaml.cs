/*
 * Runs the setup window shown before a recording. It lists DirectShow video and audio capture
 * devices, drives a live input level meter from an NAudio WaveIn, and checks the display layout to
 * derive the slide area size. It can also start an external ffplay preview of the camera to
 * measure the camera picture size. Ready must run after construction: it hooks embedded-assembly
 * resolution and display-change events, fills the device lists and applies stored defaults.
 * Settings are read from and written to the static AppsInformation store, which the record button
 * fills before closing the window, and Window1_Closing undoes the hooks and ends any preview.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using DirectShowLib;
using Microsoft.Win32;

namespace LANLERA
{
    public partial class Window1 : Window
    {
        /// <summary>
        /// instructorFlag mirrors the camera-mode radio buttons and decides how the record button
        /// is enabled. previewFlag is true only while a preview process runs and tells ClosePreview
        /// whether to kill it. resolutionFlag ends the preview log parsing loop once a size is
        /// found. recordingFlag is set only by the record button and copied into AppsInformation.
        /// </summary>
        private bool recordingFlag, instructorFlag, previewFlag, resolutionFlag;
        /// <summary>
        /// Replaced by each preview run and released by Preview_Callback when the process exits.
        /// ClosePreview touches it only while previewFlag is set.
        /// </summary>
        private Process previewProcess;
        /// <summary>
        /// Live capture that feeds only the level meter. CreateAudioDevice replaces it, and it is
        /// null when no device is selected or the open failed.
        /// </summary>
        private WaveIn inputStream;
        private VolumeSampleProvider samplerProvider;
        private BufferedWaveProvider waveProvider;
        /// <summary>
        /// Bytes per sample of the capture format, used by WaveIn_DataAvailable both as its loop
        /// step and to pick the decoding for 1, 2 or 4 bytes.
        /// </summary>
        private int samplingBytes;
        /// <summary>
        /// Kept so that Window1_Closing can remove exactly the delegates that Ready attached.
        /// </summary>
        private ResolveEventHandler directShowResolver, nAudioResolver;

        /// <summary>
        /// Builds only the controls and the icon. Device and display setup waits for Ready.
        /// </summary>
        public Window1()
        {
            InitializeComponent();
            var iconPath = AppsInformation.GetIconFullPath();
            // RelativeOrAbsolute accepts the icon path from AppsInformation in either form.
            Icon = BitmapFrame.Create(new Uri(iconPath, UriKind.RelativeOrAbsolute));
        }

        public void Ready()
        {
            // Each handler answers only a failed resolve of its own library, with the embedded
            // copy, and returns null for any other name. Window1_Closing detaches both.
            AppDomain.CurrentDomain.AssemblyResolve += directShowResolver = (sender, args) =>
            {
                // args.Name is a full display name, so only its simple name plus ".dll" is
                // compared. The same file name is then used as the manifest resource name.
                if (new AssemblyName(args.Name).Name + ".dll" != AppsInformation.GetDirectShowDLLFileName())
                {
                    return null;
                }
                using (Stream resourceStream = Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream(AppsInformation.GetDirectShowDLLFileName()))
                {
                    // The buffer is sized to the whole resource and the assembly is loaded from
                    // memory, so no file of it is needed on disk.
                    byte[] assemblyData = new byte[resourceStream.Length];
                    resourceStream.Read(assemblyData, 0, assemblyData.Length);
                    return Assembly.Load(assemblyData);
                }
            };

            AppDomain.CurrentDomain.AssemblyResolve += nAudioResolver = (sender, args) =>
            {
                if (new AssemblyName(args.Name).Name + ".dll" != AppsInformation.GetNAudioDLLFileName())
                {
                    return null;
                }
                using (Stream resourceStream = Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream(AppsInformation.GetNAudioDLLFileName()))
                {
                    byte[] assemblyData = new byte[resourceStream.Length];
                    resourceStream.Read(assemblyData, 0, assemblyData.Length);
                    return Assembly.Load(assemblyData);
                }
            };

            // Display changes rerun renewSize, which may shut the application down.
            // Window1_Closing removes this static subscription.
            SystemEvents.DisplaySettingsChanged += new EventHandler(this.SystemEvents_DisplaySettingChanged);
            // instructorFlag is set before renewDevice because renewDevice reads it to decide
            // which buttons to enable. Camera mode is the starting mode, matching radioButton1
            // below.
            instructorFlag = true;
            this.renewDevice();
            // renewSize needs the main window's presentation source for its DPI transform. If it
            // is missing, the null access is only logged.
            renewSize();
            radioButton1.IsChecked = true;
            volumeSlider.Value = 100;
            volumeSlider.IsSnapToTickEnabled = true;
            volumeLabel.Content = "100";
            brightnessSlider.Value = 0;
            brightnessSlider.IsSnapToTickEnabled = true;
            brightnessLabel.Content = "0";
            limitSlider.IsSnapToTickEnabled = true;
            // The stored default limit is shown in the slider whether or not auto-stop then
            // enables it.
            limitSlider.Value = AppsInformation.GetDefaultLimitTime();

            if (AppsInformation.GetAutoStopFlag())
            {
                radioButton3.IsChecked = true;
                limitSlider.IsEnabled = true;
                limitLabel.Opacity = 1;
                label9.Opacity = 1;
            }
            else
            {
                radioButton4.IsChecked = true;
                limitSlider.IsEnabled = false;
                limitLabel.Opacity = 0.3;
                label9.Opacity = 0.3;
            }

            // renewDevice has already opened the first audio device. This call releases that
            // WaveIn and opens a new one on the same selection.
            this.CreateAudioDevice();

            if (AppsInformation.GetSpeakerMuteFlag())
            {
                // Render endpoints in every state are listed, including disabled or unplugged
                // ones.
                var deviceEnumerator = new MMDeviceEnumerator();
                MMDeviceCollection sourceDevices = deviceEnumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.All);
                for (int i = 0; i < sourceDevices.Count; i++)
                {
                    try
                    {
                        MMDevice device = sourceDevices.ElementAt(i);
                        // Reading AudioClient throws for endpoints that cannot be activated, so
                        // those are skipped by the catch before their mute is touched.
                        _ = device.AudioClient;
                        device.AudioEndpointVolume.Mute = true;
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the selected audio input for the level meter. The combo box index is used directly
        /// as the WaveIn device number, the sample width comes from its wave format, and
        /// DataAvailable is routed to WaveIn_DataAvailable. It is called from Ready, renewDevice
        /// and every audio selection change. With no selection nothing is opened. A failure is
        /// logged, zeroes the meter and leaves inputStream null.
        /// </summary>
        private void CreateAudioDevice()
        {
            if (inputStream != null)
            {
                // The previous device is stopped, detached and released before a new one is opened
                // so two inputs do not feed the meter at once. The field is cleared, so no later
                // stop or close reaches the released device when no new one is selected.
                inputStream.StopRecording();
                inputStream.DataAvailable -= new EventHandler<WaveInEventArgs>(this.WaveIn_DataAvailable);
                inputStream.Dispose();
                inputStream = null;
            }

            // The null test covers calls that arrive before the combo box field is assigned while
            // the window loads.
            if (audioComboBox != null && audioComboBox.SelectedIndex >= 0)
            {
                try
                {
                    inputStream = new WaveIn();
                    if (inputStream != null)
                    {
                        inputStream.StopRecording();
                        inputStream.DeviceNumber = audioComboBox.SelectedIndex;
                        // For example, a 16-bit format gives 2 bytes per sample.
                        this.samplingBytes = inputStream.WaveFormat.BitsPerSample / 8;
                        inputStream.DataAvailable += new EventHandler<WaveInEventArgs>(this.WaveIn_DataAvailable);
                        waveProvider = new BufferedWaveProvider(inputStream.WaveFormat);
                        samplerProvider = new VolumeSampleProvider(new SampleChannel(waveProvider));
                        inputStream.StartRecording();
                    }
                }
                catch (Exception e)
                {
                    AppsInformation.WriteLogFile(e.ToString());
                    levelBar.Value = 0;
                    inputStream = null;
                }
            }
        }

        /// <summary>
        /// Rebuilds both device lists from the DirectShow capture categories and selects the first
        /// entry of each. It then resets the controls for the current mode. Slides-only mode
        /// enables recording once an audio device exists, while camera mode keeps recording
        /// disabled until a preview has measured the camera. The running preview, the brightness
        /// and the detected resolution belong to the old device, so they are reset.
        /// </summary>
        private void renewDevice()
        {
            videoComboBox.Items.Clear();
            foreach (DsDevice d in DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice))
            {
                videoComboBox.Items.Add(d.Name);
            }

            if (videoComboBox.Items.Count >= 1)
            {
                videoComboBox.SelectedIndex = 0;
            }

            audioComboBox.Items.Clear();
            foreach (DsDevice d in DsDevice.GetDevicesOfCat(FilterCategory.AudioInputDevice))
            {
                audioComboBox.Items.Add(d.Name);
            }

            if (audioComboBox.Items.Count >= 1)
            {
                audioComboBox.SelectedIndex = 0;
            }

            if (!instructorFlag)
            {
                videoComboBox.IsEnabled = false;
                if (audioComboBox.Items.Count >= 1)
                {
                    recordButton.IsEnabled = true;
                }
            }
            else
            {
                recordButton.IsEnabled = false;
            }
            // ClosePreview re-enables the video list and brightness slider. For this reason,
            // slides-only mode disables them again at the end of this method.
            ClosePreview();

            if (radioButton1.IsChecked == true && videoComboBox.Items.Count >= 1)
            {
                previewButton.IsEnabled = true;
            }
            else
            {
                previewButton.IsEnabled = false;
            }

            brightnessSlider.Value = 0;
            brightnessLabel.Content = "0";
            resolutionFlag = false;
            this.CreateAudioDevice();

            if (!instructorFlag)
            {
                videoComboBox.IsEnabled = false;
                brightnessSlider.IsEnabled = false;
                brightnessSlider.Value = 0;
                brightnessLabel.Content = "0";
            }
        }

        /// <summary>
        /// Validates the display and derives the slide render size. Sizes are compared in device
        /// pixels: the WPF virtual screen size, given in device-independent units, is multiplied by
        /// the main window's DPI scale and must equal the bounds of the screen at (0,0). A
        /// difference means an extended desktop, which ends the application. A DPI or desktop size
        /// that differs from the values stored by an earlier call also ends it, with the recording
        /// error flag set. Exceptions are only logged.
        /// </summary>
        private void renewSize()
        {
            try
            {
                System.Windows.Media.Matrix transform = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
                double scaleX = transform.M11;
                double scaleY = transform.M22;

                videoSizeLabel.Content = AppsInformation.GetVideoWidth() + " x " + AppsInformation.GetVideoHeight();

                // 画面サイズ
                int desktopWidth = 0;
                int desktopHeight = 0;
                // Pixel bounds of the screen that contains the origin.
                System.Drawing.Rectangle r = System.Windows.Forms.Screen.GetBounds(new System.Drawing.Point(0, 0));
                desktopWidth = r.Width;
                desktopHeight = r.Height;

                // Dpi
                int dpi = AppsInformation.DetectDpi();

                // 条件下の画面サイズ
                int virtualScreenWidth = (int)(SystemParameters.VirtualScreenWidth * scaleX);
                // For example, a virtual width of 1280 units at a scale of 1.5 gives 1920 device
                // pixels, which matches a single 1920-wide screen.
                int virtualScreenHeight = (int)(SystemParameters.VirtualScreenHeight * scaleY);

                // 拡張ディスプレイのチェック
                if (desktopWidth != virtualScreenWidth || desktopHeight != virtualScreenHeight)
                {
                    // 拡張ディスプレイのときはエラーを出して、アプリケーションを終了する
                    AppsInformation.PrintWarningMessage("拡張デスクトップには対応していません。\n液晶プロジェクター等をご利用の場合は\n「ディスプレイの複製」を選択してください。");

                    Close();
                    Application.Current.Shutdown();
                    return;
                }
                else
                {
                    // A stored value of zero or less is not compared, so only values recorded by
                    // an earlier call can trigger the shutdown below.
                    int initDesktopWidth = AppsInformation.GetDesktopWidth();
                    int initDesktopHeight = AppsInformation.GetDesktopHeight();

                    int initDpi = AppsInformation.GetDpi();
                    if ((initDpi > 0 && initDpi != dpi)
                        || (initDesktopWidth > 0 && initDesktopWidth != desktopWidth) || (initDesktopHeight > 0 && initDesktopHeight != desktopHeight)
                        )
                    {
                        AppsInformation.PrintErrorMessage("ディスプレイの設定が変更されました。\n機器は接続したまま再度ログインしてください。");
                        AppsInformation.SetRecordingErrorFlag(true);
                        Close();
                        Application.Current.Shutdown();
                        return;
                    }
                }

                // 画面情報の記録
                AppsInformation.SetDpi(dpi);
                // Stored so that the next call, for example one made after a display change,
                // compares against this layout.
                AppsInformation.SetDesktopWidth(desktopWidth);
                AppsInformation.SetDesktopHeight(desktopHeight);

                desktopSizeLabel.Content = desktopWidth + " x " + desktopHeight;

                int videoWidth = AppsInformation.GetVideoWidth(); // 映像サイズ（幅）
                int videoHeight = AppsInformation.GetVideoHeight(); // 映像サイズ（高さ）
                int renderWidth = 0;
                int renderHeight = 0;

                if (radioButton1.IsChecked == true)
                {
                    instructorSizeLabel.Content = AppsInformation.GetInstructorWidth() + " x " + AppsInformation.GetInstructorHeight();
                    // In camera mode the instructor picture takes its width out of the video
                    // frame, and the slide gets the rest.
                    videoWidth -= AppsInformation.GetInstructorWidth();
                }
                else
                {
                    instructorSizeLabel.Content = "0 x 0";
                    previewButton.IsEnabled = false;
                }

                // サイズの算出
                double renderRatioWidth = (double)desktopWidth / videoWidth;
                double renderRatioHeight = (double)desktopHeight / videoHeight;

                // UHD対応
                if (renderRatioWidth >= renderRatioHeight)
                {
                    // The desktop is divided by the larger of the two ratios so that the slide
                    // fits in both directions and keeps the desktop's aspect ratio. For example, a
                    // 1920x1080 desktop with a 1920x1080 video and an instructor width of 640
                    // leaves videoWidth 1280. The ratios are 1.5 and 1.0, so the slide becomes
                    // 1280x720.
                    renderWidth = (int)(desktopWidth / renderRatioWidth);
                    renderHeight = (int)(desktopHeight / renderRatioWidth);
                }
                else
                {
                    renderWidth = (int)(desktopWidth / renderRatioHeight);
                    renderHeight = (int)(desktopHeight / renderRatioHeight);
                }

                // 奇数の場合は偶数にする（録画エラー対策）
                if (renderWidth % 2 == 1)
                {
                    // Rounding down keeps the size inside the fitted area, so 721 becomes 720.
                    renderWidth--;
                }

                if (renderHeight % 2 == 1)
                {
                    renderHeight--;
                }

                slideSizeLabel.Content = renderWidth + " x " + renderHeight;
                AppsInformation.SetSlideWidth(renderWidth);
                AppsInformation.SetSlideHeight(renderHeight);

                // The auto-stop radio buttons are reapplied from the stored flag, and their
                // checked handlers write that flag back.
                if (AppsInformation.GetAutoStopFlag())
                {
                    radioButton3.IsChecked = true;
                }
                else
                {
                    radioButton4.IsChecked = true;
                }
            }
            catch (Exception e)
            {
                AppsInformation.WriteLogFile(e.ToString());
            }
        }

        private void SystemEvents_DisplaySettingChanged(object sender, EventArgs e)
        {
            renewSize();
        }

        private void renewButton_Click(object sender, RoutedEventArgs e)
        {
            this.renewDevice();
        }

        /// <summary>
        /// Switches to camera mode. The label test skips the work while this event can arrive
        /// before the labels exist. Recording stays disabled until a preview succeeds, and
        /// renewSize runs again because the instructor width changes the slide size.
        /// </summary>
        private void radioButton1_Checked(object sender, RoutedEventArgs e)
        {
            if (videoSizeLabel == null || instructorSizeLabel == null || slideSizeLabel == null || desktopSizeLabel == null)
            {
                // 初期化前
            }
            else
            {
                instructorFlag = true;

                // Here, preview is offered only when both a camera and an audio device are listed.
                if (videoComboBox.Items.Count >= 1 && audioComboBox.Items.Count >= 1)
                {
                    previewButton.IsEnabled = true;
                }
                else
                {
                    previewButton.IsEnabled = false;
                }

                videoComboBox.IsEnabled = true;
                brightnessSlider.IsEnabled = true;
                brightnessSlider.Value = 0;
                brightnessLabel.Content = "0";
                recordButton.IsEnabled = false;
                renewSize();
            }
        }

        /// <summary>
        /// Switches to slides-only mode, where recording needs only an audio device. The preview is
        /// closed before the video controls are disabled, because ClosePreview would enable them
        /// again. renewSize then recomputes the slide with the full video width.
        /// </summary>
        private void radioButton2_Checked(object sender, RoutedEventArgs e)
        {
            if (videoSizeLabel == null || instructorSizeLabel == null || slideSizeLabel == null || desktopSizeLabel == null)
            {
                // 初期化前
            }
            else
            {
                instructorFlag = false;
                if (audioComboBox.Items.Count == 0)
                {
                    recordButton.IsEnabled = false;
                }
                else
                {
                    recordButton.IsEnabled = true;
                }
                previewButton.IsEnabled = false;
                ClosePreview();
                brightnessLabel.Content = "0";
                brightnessSlider.Value = 0;
                brightnessSlider.IsEnabled = false;
                videoComboBox.IsEnabled = false;
                renewSize();
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Validates the selections, copies every setting into AppsInformation for the recording
        /// stage, stops the level meter and closes the window. Window1_Closing then disposes the
        /// capture device. Empty combo box text means nothing is selected.
        /// </summary>
        private void recordButton_Click(object sender, RoutedEventArgs e)
        {
            if (audioComboBox.Text.Equals(""))
            {
                MessageBox.Show("録音デバイスが選択されていません。", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (instructorFlag && videoComboBox.Text.Equals(""))
            {
                MessageBox.Show("映像デバイスが選択されていません。", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            recordingFlag = true;
            AppsInformation.SetVideoDevice(videoComboBox.Text);
            AppsInformation.SetAudioDevice(audioComboBox.Text);
            AppsInformation.SetInstructorFlag(instructorFlag);
            AppsInformation.SetRecordingFlag(recordingFlag);
            // Slider values are stored as fractions. For example, volume 100 is stored as 1.0 and
            // brightness -30 as -0.3.
            AppsInformation.SetVolumeLevel(volumeSlider.Value / 100);
            AppsInformation.SetBrightnessLevel(brightnessSlider.Value / 100);

            // 黒枠の調整
            if (AppsInformation.GetInstructorHeight() >= AppsInformation.GetSlideHeight())
            {
                // The margin centres the taller of the instructor picture and the slide
                // vertically. For example, a video height of 1080 and a slide height of 720 give
                // 180.
                AppsInformation.SetTopMargin((AppsInformation.GetVideoHeight() - AppsInformation.GetInstructorHeight()) / 2);
            }
            else
            {
                AppsInformation.SetTopMargin((AppsInformation.GetVideoHeight() - AppsInformation.GetSlideHeight()) / 2);
            }

            // 自動終了情報
            if (radioButton3.IsChecked == true)
            {
                // The limit is truncated to an int. When auto-stop is off, 0 is stored instead.
                AppsInformation.SetLimitTime((int)limitSlider.Value);
            }
            else
            {
                AppsInformation.SetLimitTime(0);
            }

            try
            {
                if (inputStream != null)
                {
                    inputStream.StopRecording();
                }
            }
            catch (Exception ex)
            {
                AppsInformation.WriteLogFile(ex.ToString());
            }

            Hide();
            Close();
        }

        /// <summary>
        /// A different camera invalidates the running preview and any measured size. Recording is
        /// therefore disabled until a new preview succeeds.
        /// </summary>
        private void videoComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClosePreview();

            if (videoComboBox.SelectedIndex >= 0 && radioButton1.IsChecked == true)
            {
                previewButton.IsEnabled = true;
            }
            else
            {
                previewButton.IsEnabled = false;
            }

            brightnessLabel.Content = "0";
            brightnessSlider.Value = 0;
            resolutionFlag = false;
            recordButton.IsEnabled = false;
        }

        /// <summary>
        /// Shows the slider value rounded the same way previewButton_Click rounds it before use.
        /// </summary>
        private void brightnessSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            if (brightnessSlider == null || brightnessLabel == null)
            {
                // 初期化前
            }
            else
            {
                brightnessLabel.Content = Math.Round(brightnessSlider.Value);
            }
        }

        /// <summary>
        /// Reopens the meter on the newly chosen device and resets its gain to 100.
        /// </summary>
        private void audioComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.CreateAudioDevice();
            
            // 音量初期化
            volumeSlider.Value = 100;
            volumeLabel.Content = "100";
        }

        private void volumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (volumeSlider == null || volumeLabel == null)
            {
                // 初期化前
            }
            else
            {
                volumeLabel.Content = Math.Round(volumeSlider.Value);
            }
        }

        /// <summary>
        /// Enables the time-limit controls and stores the auto-stop choice at once. When this fires
        /// before limitSlider exists, only the flag is written.
        /// </summary>
        private void radioButton3_Checked(object sender, RoutedEventArgs e)
        {
            if (limitSlider != null)
            {
                limitSlider.IsEnabled = true;
                limitLabel.Opacity = 1;
                label9.Opacity = 1;
            }

            AppsInformation.SetAutoStopFlag(true);
        }

        private void radioButton4_Checked(object sender, RoutedEventArgs e)
        {
            if (limitSlider != null)
            {
                limitSlider.IsEnabled = false;
                limitLabel.Opacity = 0.3;
                label9.Opacity = 0.3;
            }

            AppsInformation.SetAutoStopFlag(false);
        }

        private void limitSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (limitSlider == null || limitLabel == null)
            {
                // 初期化前
            }
            else
            {
                limitLabel.Content = Math.Round(limitSlider.Value);
            }
        }

        /// <summary>
        /// Turns each captured buffer into a meter reading. Samples are read in samplingBytes steps
        /// and normalised by their type's maximum. Their root mean square, scaled by the volume
        /// slider as a gain, is converted to decibels. The bar spans 0 to 50 for -50 dB to 0 dB. At
        /// 0 dB or more it is pinned at 50 in red. From -30 dB it is green, and below that it is
        /// yellow.
        /// </summary>
        private void WaveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            double sample;
            double sum = 0;
            for (int index = 0; index < e.BytesRecorded; index += samplingBytes)
            {
                switch (samplingBytes)
                {
                    case 1:
                        sample = Math.Abs((double)(short)BitConverter.ToChar(e.Buffer, index) / UInt16.MaxValue);
                        break;
                    case 2:
                        sample = Math.Abs((double)BitConverter.ToInt16(e.Buffer, index) / Int16.MaxValue);
                        break;
                    case 4:
                        sample = Math.Abs((double)BitConverter.ToInt32(e.Buffer, index) / Int32.MaxValue);
                        break;
                    default:
                        sample = 0.0;
                        break;

                }
                sum += sample * sample;
            }

            // An empty buffer gives 0/0, and the resulting NaN fails every comparison below.
            // Silence gives the log of zero, which is negative infinity. Both cases end in the
            // last branch, with the bar at 0.
            var rms = Math.Sqrt(sum / (e.BytesRecorded / samplingBytes));
            // For example, an RMS of 0.1 at volume 100 gives -20 dB, which is bar 30 in green. An
            // RMS of 0.01 gives -40 dB, which is bar 10 in yellow. Volume 50 lowers each reading
            // by about 6 dB.
            double meterValue = 20.0 * Math.Log10(rms * (volumeSlider.Value / 100));

            if (meterValue >= 0)
            {
                // OVER時は赤色
                levelBar.Value = 50;
                levelBar.Foreground = new SolidColorBrush(Colors.Red);
            }
            else if (meterValue >= -50)
            {
                if ((meterValue + 50) >= 20)
                {
                    levelBar.Foreground = new SolidColorBrush(Colors.Green); //-30
                }
                else
                {
                    levelBar.Foreground = new SolidColorBrush(Colors.Yellow); //-30
                }

                levelBar.Value = meterValue + 50;
            }
            else
            {
                levelBar.Value = 0;
            }
        }

        private void Window1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The handlers added in Ready are detached through the delegates kept from there.
            AppDomain.CurrentDomain.AssemblyResolve -= directShowResolver;

            AppDomain.CurrentDomain.AssemblyResolve -= nAudioResolver;

            // 録音デバイスを停止して解放する
            if (inputStream != null)
            {
                inputStream.StopRecording();
                inputStream.Dispose();
            }

            // A running preview process is killed so that it does not outlive the window.
            ClosePreview();
            // Removing the static display-change subscription stops renewSize from running for a
            // closed window.
            SystemEvents.DisplaySettingsChanged -= new EventHandler(this.SystemEvents_DisplaySettingChanged);
        }

        /// <summary>
        /// Starts the camera preview as an external ffplay process and reads the size it reports to
        /// set the instructor picture height. Reading the error output to its end returns only when
        /// that stream closes. For this reason, this handler does not return until the preview
        /// process ends, and only then parses the size and unlocks recording. Failures are logged
        /// and reported, and the controls are restored.
        /// </summary>
        private void previewButton_Click(object sender, RoutedEventArgs e)
        {
            double brightness;
            double contrast = 1;
            resolutionFlag = false;

            // nullチェック
            if (videoComboBox.SelectedIndex <= -1)
            {
                return;
            }

            try
            {
                brightness = Math.Round(this.brightnessSlider.Value) / 100;

                // Positive brightness also raises contrast (e.g. slider 50 gives eq=1.5:0.5);
                // negative brightness leaves contrast at 1.
                if (brightness > 0)
                {
                    contrast += brightness;
                }

                // The assembly title is used to name the preview window.
                Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();

                object[] attributes = myAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                string productName = ((AssemblyTitleAttribute)attributes[0]).Title;

                // Double quotes in the device name are backslash-escaped because the name sits
                // inside a quoted argument.
                string videoDeviceName = Convert.ToString(videoComboBox.SelectedValue).Replace("\"", "\\\"");

                previewProcess = new Process();
                previewProcess.StartInfo.FileName = AppsInformation.GetFFPlayFullPath();
                // Reads DirectShow input with audio dropped, applies eq with the computed contrast
                // and brightness, and scales to the instructor width with a height of -1 to keep
                // the aspect ratio. It also sets the frame rate.
                previewProcess.StartInfo.Arguments = @"-f dshow -rtbufsize 128M -probesize 128M -i video=""" + videoDeviceName + @""" -an -vf ""eq=" + contrast + ":" + brightness + @",scale=" + AppsInformation.GetInstructorWidth() + @":-1,fps=" + AppsInformation.GetFPS() + @""" -window_title """ + productName + @" : Preview""";
                previewProcess.StartInfo.CreateNoWindow = true;
                previewProcess.StartInfo.UseShellExecute = false;
                previewProcess.StartInfo.RedirectStandardInput = false;
                previewProcess.StartInfo.RedirectStandardOutput = false;
                // Only standard error is redirected, because the input stream description,
                // including the picture size, is parsed from it below.
                previewProcess.StartInfo.RedirectStandardError = true;

                // Exited is raised only after EnableRaisingEvents is set, and its handler releases
                // the process.
                previewProcess.Exited += new EventHandler(this.Preview_Callback);
                previewProcess.EnableRaisingEvents = true;

                AppsInformation.WriteLogFile("\"" + previewProcess.StartInfo.FileName + "\" " + previewProcess.StartInfo.Arguments);
                // HasExited is checked right after the start, so a preview that ends at once is
                // reported as a failure to get video.
                if (previewProcess.Start() && !previewProcess.HasExited)
                {
                    previewFlag = true;
                    previewProcess.PriorityClass = ProcessPriorityClass.High;

                    // Controls that could change the device or mode are locked during the preview.
                    // recordButton stays off until a size is accepted.
                    previewButton.IsEnabled = false;
                    videoComboBox.IsEnabled = false;
                    brightnessSlider.IsEnabled = false;
                    recordButton.IsEnabled = false;
                    renewButton.IsEnabled = false;
                    cancelButton.IsEnabled = false;
                    radioButton1.IsEnabled = false;
                    radioButton2.IsEnabled = false;

                    string preSize = "";
                    int preWidthIndex;
                    int preWidthSize;
                    int preHeightSize;
                    double widthRatio;

                    // If the log has no "Video: ... fps" span with a size, the next pass reads an
                    // empty string and the IndexOf below throws, so the loop ends in the catch.
                    do
                    {
                        String sourceString = previewProcess.StandardError.ReadToEnd();
                        preWidthIndex = sourceString.IndexOf("Video: ");
                        int preHeightIndex = sourceString.IndexOf("fps", preWidthIndex);
                        if (preWidthIndex >= 0 && preHeightIndex > 0)
                        {
                            // Only the text between "Video: " and the next "fps" is searched, and
                            // the last match of two to four digits on each side of x is kept. For
                            // example, "Video: rawvideo, yuyv422, 1280x720, 30 fps" gives
                            // 1280x720.
                            String targetString = sourceString.Substring(preWidthIndex, preHeightIndex - preWidthIndex);
                            Regex sizeRegex = new Regex(@"\d{2,4}x\d{2,4}");
                            MatchCollection matches = sizeRegex.Matches(targetString);

                            for (int i = 0; i < matches.Count; i++)
                            {
                                preSize = matches[i].Value;
                                resolutionFlag = true;
                            }
                        }
                    } while (!resolutionFlag);

                    preWidthIndex = preSize.IndexOf("x");
                    preWidthSize = Convert.ToInt32(preSize.Substring(0, preWidthIndex));
                    preSize = preSize.Substring(preWidthIndex + 1);
                    preHeightSize = Convert.ToInt32(preSize);
                    // The camera height is scaled to the instructor width. For example, 1280x720
                    // with an instructor width of 640 gives a ratio of 2 and a height of 360.
                    widthRatio = (double)preWidthSize / AppsInformation.GetInstructorWidth();
                    preHeightSize = (int)(preHeightSize / widthRatio);

                    // 偶数処理
                    if (preHeightSize % 2 == 1)
                    {
                        // An odd height is raised by one, so 241 becomes 242. The cast above has
                        // already truncated any fraction.
                        preHeightSize++;
                    }

                    preWidthSize = AppsInformation.GetInstructorWidth();

                    previewButton.IsEnabled = true;
                    videoComboBox.IsEnabled = true;
                    brightnessSlider.IsEnabled = true;
                    renewButton.IsEnabled = true;
                    cancelButton.IsEnabled = true;
                    radioButton1.IsEnabled = true;
                    radioButton2.IsEnabled = true;
                    previewFlag = false;

                    // Only an even, positive size is stored as the detected instructor height and
                    // unlocks recording. Otherwise, the error message depends on the instructor
                    // flag stored in AppsInformation rather than on instructorFlag. Without it,
                    // recording simply stays disabled.
                    if (preWidthSize % 2 == 0 && preWidthSize >= 1 && preHeightSize % 2 == 0 && preHeightSize >= 1)
                    {
                        AppsInformation.SetDetectInstructorHeight(preHeightSize);
                        recordButton.IsEnabled = true;
                    }
                    else if (AppsInformation.GetInstructorFlag())
                    {
                        AppsInformation.PrintErrorMessage("ご利用のカメラでは講師映像のサイズを検出できませんでした。");
                        recordButton.IsEnabled = false;
                    }
                }
                else
                {
                    AppsInformation.PrintErrorMessage("映像デバイスから映像を取得できませんでした。");
                }
            }
            catch (Exception ex)
            {
                AppsInformation.WriteLogFile(ex.ToString());
                AppsInformation.PrintErrorMessage("プレビューの実行時にエラーが発生しました。");

                previewButton.IsEnabled = true;
                videoComboBox.IsEnabled = true;
                brightnessSlider.IsEnabled = true;
                renewButton.IsEnabled = true;
                cancelButton.IsEnabled = true;
                radioButton1.IsEnabled = true;
                radioButton2.IsEnabled = true;
                previewFlag = false;
            }
        }

        /// <summary>
        /// Kills the preview process only while previewFlag marks it as running. It always
        /// re-enables the brightness slider and video list, so callers that need those disabled do
        /// so after this call.
        /// </summary>
        private void ClosePreview() 
        {
            if (previewFlag)
            {
                previewProcess.Kill();
            }

            previewFlag = false;
            brightnessSlider.IsEnabled = true;
            videoComboBox.IsEnabled = true;
        }

        /// <summary>
        /// Runs when the preview process exits, on a thread other than the UI thread, and touches
        /// no controls. It waits for the exit to complete, then closes and disposes the process,
        /// logging any failure.
        /// </summary>
        private void Preview_Callback(Object sender, EventArgs e)
        {
            try
            {
                if (!previewProcess.HasExited)
                {
                    previewProcess.WaitForExit();
                }
                previewProcess.Close();
                previewProcess.Dispose();
            }
            catch (Exception ex)
            {
                AppsInformation.WriteLogFile(ex.ToString());
            }
        }
    }
}
