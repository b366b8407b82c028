/*
 * Dialog that shows the clipboard's parameter value, or "Multiple" when it holds more than one,
 * and asks for an integer percentage. The percentage is returned in CustomPct with DialogResult
 * true.
 */
using Ixravo.UI.Utils.WpfClipboard;
using System.Windows;

namespace Ixravo.PowerCal.ViewModels
{
 /// <summary>
 /// Interaction logic for CustomPastePct.xaml
 /// </summary>
 public partial class CustomPastePct : Window
 {
  public int CustomPct { get; set; }
  public CustomPastePct()
  {
   InitializeComponent();
   ParameterClipboardData data = ClipboardHelper.GetParameterData();
   if(data.IsSingleValue)
   {
    if(!double.IsNaN(data.Values[0, 0]))
    {
     lblClipboardValue.Content = data.Values[0, 0].ToString();
    }
   }
   else
   {
    lblClipboardValue.Content = "Multiple";
   }
  }

  private void Button_Click(object sender, RoutedEventArgs e)
  {
   // Text that is not an integer, such as "12.5", closes the dialog with false and leaves
   // CustomPct unchanged.
   if(int.TryParse(txtPct.Text, out int pct))
   {
    CustomPct = pct;
    DialogResult = true;
   }
   else
   {
    DialogResult = false;
   }
  }
 }
}
