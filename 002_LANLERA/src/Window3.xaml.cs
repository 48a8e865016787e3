/*
 * Shows the automatic stop setting from AppsInformation.GetLimitTime and closes on its button:
 * "none" when the limit is zero or less, otherwise the clock time that many minutes from now.
 */
using System;
using System.Windows;
using DirectShowLib;
using System.Windows.Threading;
using System.Drawing;
using NAudio.Wave;
using System.IO;
using System.Windows.Controls;

namespace LANLERA
{
    /// <summary>
    /// Window3.xaml の相互作用ロジック
    /// </summary>
    public partial class Window3 : System.Windows.Window
    {

        public Window3()
        {
            InitializeComponent();

            //ICON
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(AppsInformation.GetIconFullPath(), UriKind.RelativeOrAbsolute));
            int limittime = AppsInformation.GetLimitTime();
            if (limittime <= 0) //時間指定されていないなら
            {
                limitLabel.Content = "自動停止 : なし";
            }
            else 
            {
                limitLabel.Content = "自動停止 : ";
                // The stop time is the current time plus limittime minutes, with hour and minute
                // each padded to two digits; for example, 8:50 with a limit of 15 gives 09時05分頃.
                DateTime time = DateTime.Now.AddMinutes(limittime);
                string hour = time.Hour.ToString();
                if (hour.Length == 1) 
                {
                    hour = "0" + hour;
                }
                string minute = time.Minute.ToString();
                if (minute.Length == 1) 
                {
                    minute = "0" + minute;
                }
                this.limitLabel.Content += hour + "時" + minute + "分頃";
            }
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Whenever a resize leaves the window in Normal state, such as after it is restored,
            // it is moved back to (100, 100).
            if (this.WindowState == System.Windows.WindowState.Normal) 
            {
                this.Left = 100;
                this.Top = 100;
            }
        }
    }
}
