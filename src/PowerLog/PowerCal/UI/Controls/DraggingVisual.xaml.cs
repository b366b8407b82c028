/*
 * A user control that shows a text label and an icon for a drag operation. Its two properties read
 * and write the named Text and DragIcon elements directly, so they work only after
 * InitializeComponent has run in the constructor.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace PowerCal.UI.Controls
{
    /// <summary>
    /// Interaction logic for DraggingVisual.xaml
    /// </summary>
    public partial class DraggingVisual : UserControl
    {
        public DraggingVisual()
        {
            InitializeComponent();
        }

        public string VisualText
        {
            get
            {
                return this.Text.Text;
            }
            set
            {
                this.Text.Text = value;
            }
        }

        public ImageSource ImageSource
        {
            get
            {
                return this.DragIcon.Source;
            }
            set
            {
                this.DragIcon.Source = value;
            }
        }
    }
}
