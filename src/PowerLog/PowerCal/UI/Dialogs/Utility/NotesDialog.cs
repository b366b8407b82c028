/*
 * Window for viewing and editing a notes string. It is its own DataContext, so the XAML binds to
 * Notes directly, and Notes raises PropertyChanged through OnPropertyChanged. Both constructors
 * center it on the main window and focus the editor once loaded, and its button closes the window.
 */
using System.Windows;
using System.Windows.Controls;

using WindowsCommon.Extensions;

namespace PowerCal.UI.Dialogs.Utility
{
    /// <summary>
    /// Interaction logic for NotesDialog.xaml
    /// </summary>
    public partial class NotesDialog : Window
    {
        private string _Notes;
        public string Notes
        {
            get { return _Notes; }
            set
            {
                _Notes = value;
                OnPropertyChanged(nameof(Notes));
            }
        }


        public NotesDialog(string notes, string title = "")
        {
            InitializeComponent();
            Loaded += NotesDialog_Loaded;
            // DataContext is set before Notes so that the bindings are in place when the first
            // change notification is raised.
            DataContext = this;
            Notes = notes;

            // An empty or whitespace title keeps the window title from the XAML; otherwise it
            // becomes "Notes - " plus the title.
            if (!string.IsNullOrWhiteSpace(title))
            {
                Title = "Notes - " + title;
            }

            this.CenterOnOwner(Application.Current.MainWindow);
        }

        public NotesDialog()
        {
            InitializeComponent();
            Loaded += NotesDialog_Loaded;
            DataContext = this;
            Notes = string.Empty;

            this.CenterOnOwner(Application.Current.MainWindow);
        }

        private void NotesDialog_Loaded(object sender, RoutedEventArgs e)
        {
            NotesEditor.Focus();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
    }
}
