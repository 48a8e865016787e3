/*
 * A message window that opens above other windows, plays the Asterisk system sound as soon as it
 * is constructed, and closes when its button is pressed.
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
    /// Window6.xaml の相互作用ロジック
    /// </summary>
    public partial class Window6 : System.Windows.Window
    {
        public Window6()
        {
            InitializeComponent();

            //ICON
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(AppsInformation.GetIconFullPath(), UriKind.RelativeOrAbsolute));

            //前に出す
            this.Topmost = true;

            System.Media.SystemSounds.Asterisk.Play();   //エラー音
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
