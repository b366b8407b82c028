/*
 * Routed event data carrying the old and new selection, of type T, and the old and new parent, of
 * type P. The RoutedEvent passed in goes to the base class, so these arguments can be raised along
 * the element tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Media3D;

namespace Ixravo.PowerCal.ViewModels.EventArgs
{
    public class ParameterSelectionChangedEventArgs<T,P> : RoutedEventArgs
    {
        /// <summary>
        /// The parameter order is old selection, new selection, old parent, new parent. Old and new
        /// values share a type, so swapped arguments still compile.
        /// </summary>
        public ParameterSelectionChangedEventArgs(T pOldSelection, T pNewSelection, P pOldSelectionParent, P pNewSelectionParent, RoutedEvent pEvent)
        :base(pEvent)
        {
            OldSelection = pOldSelection;
            OldSelectionParent = pOldSelectionParent;
            NewSelection = pNewSelection; 
            NewSelectionParent = pNewSelectionParent;

        }

        public T NewSelection { get; private set; }
        public P NewSelectionParent { get; private set; }
        public T OldSelection { get; private set; }
        public P OldSelectionParent { get; private set; }
    }
}
