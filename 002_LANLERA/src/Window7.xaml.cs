/*
 * Asks whether to continue and records the answer in AppsInformation's continue flag. The
 * constructor sets the flag to false, button1 sets it to true and button2 to false, and both close
 * the window, so closing it any other way leaves false.
 */
using System;
using System.Windows;
using DirectShowLib;
using System.Windows.Threading;
using System.Drawing;
using NAudio.Wave;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace LANLERA
{
    /// <summary>
    /// Window7.xaml の相互作用ロジック
    /// </summary>
    public partial class Window7 : System.Windows.Window
    {
        public Window7()
        {
            InitializeComponent();

            //ICON
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(AppsInformation.GetIconFullPath(), UriKind.RelativeOrAbsolute));

            AppsInformation.SetContinueFlag(false);
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            AppsInformation.SetContinueFlag(true);
            this.Close();
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            AppsInformation.SetContinueFlag(false);
            this.Close();
        }
    }
}
