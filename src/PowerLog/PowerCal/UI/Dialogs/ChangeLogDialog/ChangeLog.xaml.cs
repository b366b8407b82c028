/*
 * Window that, when constructed, reads the change log file beside the application and shows its
 * HTML in the embedded browser; if there is no file, nothing is loaded.
 */
using System.IO;
using System.Windows;


namespace PowerCal.UI.Dialogs.ChangeLogDialog
{
    /// <summary>
    /// Interaction logic for ChangeLog.xaml
    /// </summary>
    public partial class ChangeLog : Window
    {
        public string HtmlLog { get; set; }

        public static string Path = System.AppDomain.CurrentDomain.BaseDirectory + @"\ChangeLog.txt";
        public ChangeLog()
        {
            InitializeComponent();

            if (File.Exists(Path))
            {
                HtmlLog = File.ReadAllText(Path);
                // Only an exact lowercase <html> tag gets the UTF-8 meta tag added after it.
                HtmlLog = HtmlLog.Replace("<html>", "<html><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"/>");
                webBrowser.NavigateToString(HtmlLog);
            }
        }
    }
}
