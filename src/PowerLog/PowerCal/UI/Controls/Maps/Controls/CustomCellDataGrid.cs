using System.Windows;
using System.Windows.Controls;

namespace PowerCal.UI.Controls.Maps.Controls
{
    public class CustomCellDataGrid : DataGrid
    {
        public static readonly DependencyProperty ViewTemplateProperty;
        public static readonly DependencyProperty EditTemplateProperty;

        /// <summary>
        /// Registration runs in the static constructor, so both properties exist before any
        /// instance reads or writes them.
        /// </summary>
        static CustomCellDataGrid()
        {
            ViewTemplateProperty = DependencyProperty.Register("ViewTemplate", typeof(DataTemplate), typeof(CustomCellDataGrid));
            EditTemplateProperty = DependencyProperty.Register("EditTemplate", typeof(DataTemplate), typeof(CustomCellDataGrid));
        }


        public DataTemplate ViewTemplate
        {
            get => (DataTemplate)GetValue(ViewTemplateProperty);
            set => SetValue(ViewTemplateProperty, value);
        }


        public DataTemplate EditTemplate
        {
            get => (DataTemplate)GetValue(EditTemplateProperty);
            set => SetValue(EditTemplateProperty, value);
        }


        protected override void OnAutoGeneratingColumn(DataGridAutoGeneratingColumnEventArgs e)
        {
            base.OnAutoGeneratingColumn(e);

            var dt = ViewTemplate;
            var dt2 = EditTemplate;


            // Every generated property name must parse as an integer, such as "3", or int.Parse
            // throws FormatException. The parse runs even when the templates are unset, and the
            // number becomes the column header.
            var i = int.Parse(e.PropertyName);

            if (dt != null && dt2 != null)
            {
                var dataGridTemplateColumn = new DataGridTemplateColumn
                {
                    CellTemplate = dt,
                    CellEditingTemplate = dt2,
                    Header = i,
                    HeaderTemplate = e.Column.HeaderTemplate,
                    HeaderStringFormat = e.Column.HeaderStringFormat,
                    SortMemberPath = e.PropertyName
                    
                };
                // Header template, string format and sort path are copied from the generated
                // column, so sorting still uses the original property name.
                e.Column = dataGridTemplateColumn;
            }

        }



    }
}
