using System.Windows;
using System.Windows.Controls;

namespace Ixravo.UI.Utils.Extensions
{
    /// <summary>
    /// The extent of a grid's column or row (SplitPanelControl): the width of a ColumnDefinition, the height of a
    /// RowDefinition.
    /// </summary>
    public static class DefinitionBaseExtensions
    {
        public static GridLength GetExtent(this DefinitionBase definition) =>
            definition is ColumnDefinition column ? column.Width : ((RowDefinition)definition).Height;

        public static void SetExtent(this DefinitionBase definition, GridLength extent)
        {
            if (definition is ColumnDefinition column) column.Width = extent;
            else ((RowDefinition)definition).Height = extent;
        }

        public static double GetMaxExtent(this DefinitionBase definition) =>
            definition is ColumnDefinition column ? column.MaxWidth : ((RowDefinition)definition).MaxHeight;

        public static void SetMaxExtent(this DefinitionBase definition, double extent)
        {
            if (definition is ColumnDefinition column) column.MaxWidth = extent;
            else ((RowDefinition)definition).MaxHeight = extent;
        }

        public static double GetActualExtent(this DefinitionBase definition) =>
            definition is ColumnDefinition column ? column.ActualWidth : ((RowDefinition)definition).ActualHeight;
    }
}
