/*
 * A progress dialog that refuses to close until SetOkClose(true) is called, because Window_Closing
 * cancels every close request while okClose is false.
 */
using System;
using System.Windows;
using System.ComponentModel;

namespace LANLERA
{
    /// <summary>
    /// Window5.xaml の相互作用ロジック
    /// </summary>
    public partial class Window5 : System.Windows.Window
    {
        //ダイアログが閉じないように
        public bool okClose = false;

        public void SetOkClose(bool flag) 
        {
            okClose = flag;
        }

        public Window5()
        {
            InitializeComponent();

            //ICON
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(AppsInformation.GetIconFullPath(), UriKind.RelativeOrAbsolute));

            this.progressBar.Orientation = System.Windows.Controls.Orientation.Horizontal;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = !okClose;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Turning Topmost on and off again brings the restored window to the front without
            // keeping it above other windows.
            if (this.WindowState == System.Windows.WindowState.Normal) 
            {
                this.Topmost = true;
                this.Topmost = false;
            }
        }
    }
}
