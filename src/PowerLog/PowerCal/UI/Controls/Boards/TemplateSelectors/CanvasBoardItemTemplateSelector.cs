/*
 * Picks a data template for a canvas board item. An item whose Content is a tune-item view model
 * gets ParameterTemplate, and everything else gets PidTemplate.
 */
using PowerCal.UI.Controls.Maps;
using PowerCal.UI.Controls.Scalars.Views;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Maps;
using System.Windows;
using System.Windows.Controls;

namespace PowerCal.UI.Controls.Boards.TemplateSelectors
{
    class CanvasBoardItemTemplateSelector : DataTemplateSelector
    {
        #region public fields

        public DataTemplate PidTemplate { get; set; }
        public DataTemplate ParameterTemplate { get; set; }

        #endregion

        #region overrides

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            CanvasBoardItem boarditem = item as CanvasBoardItem;

            // Any object that is not a CanvasBoardItem, including null, falls through to
            // PidTemplate. If the chosen template property was never set, the selector returns
            // null.
            if (boarditem != null
                && boarditem.Content is IBaseTuneItemViewModel)
            {
                return ParameterTemplate;
            }

            return PidTemplate;
        }

        #endregion
    }
}
