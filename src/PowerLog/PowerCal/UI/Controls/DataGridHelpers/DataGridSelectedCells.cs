/*
 * Exposes a DataGrid's current cell selection as an attached SelectionInformation property so that
 * it can be bound. The first change of that property hooks the grid's SelectedCellsChanged event.
 * From then on, the hook writes fresh selection information back into the same property on every
 * selection change. The hook is stored in a private attached property, so each grid is hooked only
 * once.
 */
using PowerCal.UI.Controls.Extensions;
using Ixravo.PowerCal.ViewModels.Maps;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PowerCal.UI.Controls.DataGridHelpers
{
	public static class DataGridSelectedCells
	{
		/// <summary>
		/// The change callback runs only when the value actually changes, so no hook is installed
		/// while the property stays at its default null.
		/// </summary>
		public static readonly DependencyProperty SelectionInformationProperty = DependencyProperty.RegisterAttached(
				 "SelectionInformation",
				 typeof(SelectionInformation),
				 typeof(DataGridSelectedCells),
				 new PropertyMetadata(null, OnSelectedCellsChanged));

		private static readonly DependencyProperty SelectionChangedHandlerProperty = DependencyProperty.RegisterAttached(
				 "SelectedCellsChangedEventHandler",
				 typeof(SelectedCellsChangedEventHandler),
				 typeof(DataGridSelectedCells),
				 new UIPropertyMetadata(null));

		public static SelectionInformation GetSelectionInformation(DependencyObject obj)
		{
			return (SelectionInformation)obj.GetValue(SelectionInformationProperty);
		}

		public static void SetSelectionInformation(DependencyObject obj, SelectionInformation value)
		{
			obj.SetValue(SelectionInformationProperty, value);
		}

		private static SelectedCellsChangedEventHandler GetSelectionChangedHandler(DependencyObject obj)
		{
			return (SelectedCellsChangedEventHandler)obj.GetValue(SelectionChangedHandlerProperty);
		}

		private static void SetSelectionChangedHandler(DependencyObject obj, SelectedCellsChangedEventHandler value)
		{
			obj.SetValue(SelectionChangedHandlerProperty, value);
		}

		private static void OnSelectedCellsChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
		{
			// Writing selection information from the hook re-enters this callback. The stored
			// handler makes that call, and any later change, return here without subscribing
			// again.
			if (GetSelectionChangedHandler(d) != null)
				return;

			if (d is MultiSelector)
			{
				var dataGrid = d as DataGrid;
				SelectedCellsChangedEventHandler selectionChanged = null;
				selectionChanged = (sender, e) =>
				{
					var grid = sender as DataGrid;
					var selectionInfo = grid.GetSelectionInfo();
					SetSelectionInformation(grid, selectionInfo);
				};
				dataGrid.SelectedCellsChanged += selectionChanged;
				// Storing the delegate on the grid marks that grid as already hooked.
				SetSelectionChangedHandler(d, selectionChanged);
			}
		}
	}
}
