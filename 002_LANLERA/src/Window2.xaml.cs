/*
 * Shows a countdown from 5 in a window at the screen's top-left corner, then closes itself. The
 * constructor calls CountDown, which starts a one-second DispatcherTimer and then loops on
 * DoEvents until the tick handler sets exitFlag. Creating the window therefore blocks the caller
 * for about six seconds, and the instance is already closed when the constructor returns.
 */
using System;
using System.Windows;
using DirectShowLib;
using System.Windows.Threading;
using System.Drawing;
using NAudio.Wave;
using System.IO;
using System.Windows.Controls;
using System.Windows.Forms;

namespace LANLERA
{
    /// <summary>
    /// Window2.xaml の相互作用ロジック
    /// </summary>
    public partial class Window2 : System.Windows.Window
    {
        private static DispatcherTimer myTimer;  //インスタンス化
        private int counter = 0;
        private bool exitFlag = false;

        /// <summary>
        /// Each tick shows the current counter and then decrements it, so the label reads 5, 5, 4,
        /// 3, 2, 1. The tick after showing 1 finds 0, stops the timer and sets exitFlag, which ends
        /// the wait loop in CountDown.
        /// </summary>
        private void myTimer_Tick(object sender, EventArgs e)
        {
            if (counter <= 0) 
            {
                exitFlag = true;
                myTimer.Stop();
            }
            else 
            {
                Hide();
                countLabel.Content = counter;
                Show();
                counter--;
            }
        }

        public Window2()
        {
            InitializeComponent();

            //ICON
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(AppsInformation.GetIconFullPath(), UriKind.RelativeOrAbsolute));

            this.Top = 0;
            this.Left = 0;
            this.ResizeMode = System.Windows.ResizeMode.NoResize;
            this.ShowInTaskbar = false;
            CountDown();
        }

        //カウントダウンのためのタイマー
        public void CountDown()
        {
            counter = 5;        //時間を初期化
            countLabel.Content = counter;
            exitFlag = false;
            //DispatcherTimer setting
            myTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Send);
            myTimer.Tick += new EventHandler(myTimer_Tick);
            myTimer.Interval = TimeSpan.FromSeconds(1);
            myTimer.Start();
            // The loop pumps messages so that timer ticks still run on this thread while the
            // constructor waits; only the tick handler sets exitFlag.
            while (exitFlag == false) 
            {
                System.Windows.Forms.Application.DoEvents();
            }

            this.Close();
        }
    }
}
