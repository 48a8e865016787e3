namespace LANLERA
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System.Text;
	using System.Windows;
	using System.Windows.Documents;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;
	using System.Windows.Navigation;

	/// <summary>
	/// Window8.xaml の相互作用ロジック
	/// </summary>
	public partial class Window8 : Window
	{
		/// <summary>
		/// Set by PrintTitle; the stored title string is reused in the libraries paragraph.
		/// </summary>
		private Assembly assembly;
		private AssemblyName assemblyName;
		private string title;

		public Window8()
		{
			InitializeComponent();
			// The icon path comes from AppsInformation; RelativeOrAbsolute accepts either form of
			// path.
			this.Icon = BitmapFrame.Create(new System.Uri(AppsInformation.GetIconFullPath(), System.UriKind.RelativeOrAbsolute));
			PrintTitle();
			PrintMyLicense();
			PrintLibrariesLicense();
			// Topmost keeps this window in front of other windows.
			this.Topmost = true;
		}

		private void PrintTitle()
		{
			this.assembly = Assembly.GetExecutingAssembly();
			this.assemblyName = this.assembly.GetName();
			// Reading index 0 needs the assembly to carry an AssemblyTitleAttribute; without one
			// the array is empty and the indexing throws before anything is shown.
			Attribute[] attributes = Attribute.GetCustomAttributes(assembly, typeof(AssemblyTitleAttribute), false);
			this.title = ((AssemblyTitleAttribute)attributes[0]).Title;

			this.Title = "About " + this.title;
			this.titleBlock.Inlines.Clear();
			this.titleBlock.Inlines.Add(title + " Version " + this.assemblyName.Version);
			this.titleBlock.Inlines.Add(Environment.NewLine + Environment.NewLine);
			Attribute[] attributes2 = Attribute.GetCustomAttributes(assembly, typeof(AssemblyCopyrightAttribute), false);
			this.titleBlock.Inlines.Add(((AssemblyCopyrightAttribute)attributes2[0]).Copyright);
			this.titleBlock.Inlines.Add(Environment.NewLine);
			Hyperlink hyperlink = new Hyperlink(new Run("http://www.university.example"));
			// Setting decorations to null removes the default underline, so the blue brush alone
			// marks the text as a link.
			hyperlink.TextDecorations = null;
			hyperlink.Foreground = new SolidColorBrush(Colors.Blue);
			hyperlink.NavigateUri = new System.Uri("http://www.university.example");
			// A Hyperlink in a plain window does not open its address when clicked without a
			// handler, so each link is wired to RequestNavigate.
			hyperlink.RequestNavigate += RequestNavigate;
			this.titleBlock.Inlines.Add(hyperlink);
			this.titleBlock.Inlines.Add(Environment.NewLine);
		}

		private void PrintLibrariesLicense()
		{
			this.libraryBlock1.Inlines.Clear();
			this.libraryBlock1.Inlines.Add(this.title + "は以下のソフトウェアを動的リンクライブラリとして使用しています。");
			this.libraryBlock1.Inlines.Add(Environment.NewLine + Environment.NewLine);

			this.libraryBlock2.Inlines.Clear();
			this.libraryBlock2.Inlines.Add("DirectShow.NET Library (");
			Hyperlink hyperlink = new Hyperlink(new Run("http://directshownet.sourceforge.net/"));
			hyperlink.TextDecorations = null;
			hyperlink.Foreground = new SolidColorBrush(Colors.Blue);
			hyperlink.NavigateUri = new System.Uri("http://directshownet.sourceforge.net/");
			hyperlink.RequestNavigate += RequestNavigate;
			this.libraryBlock2.Inlines.Add(hyperlink);
			this.libraryBlock2.Inlines.Add(")" + Environment.NewLine);
			this.libraryBlock2.Inlines.Add("このソフトウェアは以下のメンバーによって開発されました。" + Environment.NewLine);
			this.libraryBlock2.Inlines.Add("  Developer One(developer1@users.example)," + Environment.NewLine);
			this.libraryBlock2.Inlines.Add("  Developer Two(developer2@users.example)," + Environment.NewLine);
			this.libraryBlock2.Inlines.Add("  Developer Three(developer3@users.example)," + Environment.NewLine);
			this.libraryBlock2.Inlines.Add("  Developer Four(developer4@users.example)" + Environment.NewLine);
			this.libraryBlock2.Inlines.Add("GNU Lesser General Public License (");
			// The variable is reused for each new link; links already added keep their own
			// handler.
			hyperlink = new Hyperlink(new Run("LGPL"));
			hyperlink.TextDecorations = null;
			hyperlink.Foreground = new SolidColorBrush(Colors.Blue);
			hyperlink.NavigateUri = new System.Uri("https://www.gnu.org/licenses/lgpl.txt");
			hyperlink.RequestNavigate += RequestNavigate;
			this.libraryBlock2.Inlines.Add(hyperlink);
			this.libraryBlock2.Inlines.Add(")2.1以降のライセンスに基づいて配布されています。");
			this.libraryBlock2.Inlines.Add(Environment.NewLine + Environment.NewLine);

			this.libraryBlock2.Inlines.Add("NAudio (");
			hyperlink = new Hyperlink(new Run("https://naudio.codeplex.com/"));
			hyperlink.TextDecorations = null;
			hyperlink.Foreground = new SolidColorBrush(Colors.Blue);
			hyperlink.NavigateUri = new System.Uri("https://naudio.codeplex.com/");
			hyperlink.RequestNavigate += RequestNavigate;
			this.libraryBlock2.Inlines.Add(hyperlink);
			this.libraryBlock2.Inlines.Add(")" + Environment.NewLine);
			this.libraryBlock2.Inlines.Add("Copyright (c) 2006 - 2016 Microsoft Corporation");
			this.libraryBlock2.Inlines.Add(Environment.NewLine);
			this.libraryBlock2.Inlines.Add("Microsoft Public License (");
			hyperlink = new Hyperlink(new Run("Ms-PL"));
			hyperlink.TextDecorations = null;
			hyperlink.Foreground = new SolidColorBrush(Colors.Blue);
			hyperlink.NavigateUri = new System.Uri("https://naudio.codeplex.com/license");
			hyperlink.RequestNavigate += RequestNavigate;
			this.libraryBlock2.Inlines.Add(hyperlink);
			this.libraryBlock2.Inlines.Add(")に基づいて配布されています。");
		}

		private void RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			try
			{
				// Passing the absolute URI to Process.Start hands it to the shell's default
				// handler for that address. Handled marks the event as done, and the empty catch
				// means a failed launch raises nothing.
				Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
				e.Handled = true;
			}
			catch { }
		}

		private void PrintMyLicense()
		{
			// Reset first, so either the file content or the failure message replaces earlier text
			// instead of adding to it.
			this.licenseBox.Text = "";
			try
			{
				// The encoding name comes from AppsInformation; a missing file or an unknown
				// encoding name throws and ends in the catch below.
				StreamReader sr = new StreamReader(new FileStream(AppsInformation.GetLicensePath(), FileMode.Open, FileAccess.Read), Encoding.GetEncoding(AppsInformation.GetEncoding()));
				if (sr == null)
				{
					this.licenseBox.Text = "ライセンスファイルを開くことができません。";
					return;
				}
				// Lines are appended one at a time, each followed by a newline, so the last line
				// also ends with one.
				for (string line; (line = sr.ReadLine()) != null;) this.licenseBox.Text += line + Environment.NewLine;
				sr.Close();
			}
			catch (Exception exception)
			{
				// The full exception goes to the log, while the user sees only the short message.
				AppsInformation.WriteLogFile(exception.ToString() + " : ライセンスファイルを開くことができません。");
				this.licenseBox.Text = "ライセンスファイルを開くことができません。";
			}
		}

		private void closeButton_Click(object sender, RoutedEventArgs e) { this.Close(); }
	}
}
