using Calibrations.CalibrationItems;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Scalars;
using Ixravo.PowerCal.ViewModels.TuneItemDataModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PowerCal.UI.Controls.Scalars.DataTemplates
{
    /// <summary>
    /// This class is a <see cref="ScalarTuneItemViewModel"/> at its core, however its purpose is something very different.
    /// The objects of type <see cref="ScalarTuneItemViewModel"/> presented with the <see cref="ScalarDataTemplate"/> are actual
    /// tunable items with a scalar xml element in the xdf file (that is part of the page). This is the view model that is required
    /// to make up the headers to present group names of these actual items. It has to be extention of the the same base view model
    /// because this should be consistent with the rendering and data binding. 
    /// 
    /// In theory, <see cref="Group"/> is not something singular (e.g. one per tune item) but it behaves like such since XDFFormat
    /// <see cref="ScalarData"/> implements <see cref="IScalarItem"/> (so it has a list of <see cref="CalGroup"/>s in theory,
    /// however the XDF itself doesn't support that).
    /// </summary>
    internal class ScalarGroupHeaderViewModel : ScalarTuneItemViewModel
    {
        public ScalarGroupHeaderViewModel(string groupName)
        {
            // Those must be those particular values in order to prevent the normalized rendering. 
            var emptyScalar = new Scalar() { Name = "\0", Address = 0 };
            emptyScalar.Groups.Add(new PowerCal.Model.CalGroup { Name = groupName });

            Data = new ScalarData(emptyScalar, emptyScalar);
        }
    }

    public class ComboBoxTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DropDownTemplate { get; set; }
        public DataTemplate SelectedTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var option = item as DropDownData;
            if (option != null && string.IsNullOrWhiteSpace(option.Description))
                return SelectedTemplate;

            return DropDownTemplate;
        }


        public static T GetVisualParent<T>(object childObject) where T : Visual
        {
            DependencyObject child = childObject as DependencyObject;
            while ((child != null) && !(child is T))
            {
                child = VisualTreeHelper.GetParent(child);
            }
            return child as T;
        }

    }
}
