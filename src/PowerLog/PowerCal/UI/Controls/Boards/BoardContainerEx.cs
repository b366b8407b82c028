using System;
using System.Collections.Generic;
using System.Security.AccessControl;

using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

using Calibrations.CalibrationItems;
using Ixravo.Utils;
using Ixravo.UI.Utils.DragDrop;
using PowerCal.UI.Controls;
using Ixravo.PowerCal.ViewModels;
using PowerCal.UI.Controls.Interfaces;
using Ixravo.PowerCal.ViewModels.Scalars;
using Calibrations.Interfaces;
using Ixravo.PowerCal.ViewModels.Maps;
using PowerCal.UI.Controls.Maps;
using PowerCal.UI.Controls.Functions.Views;
using Ixravo.PowerCal.ViewModels.Functions;

namespace PowerCal.UI.Controls.Boards
{
    public class TuneItemCache
    {
        public Functions.Views.FunctionViewEx GetFunction(ICalibrationItem tuneItem)
        {
            var aMatch = this.GetCachedFunction(tuneItem);

            if (aMatch == null)
            {
                aMatch = new Functions.Views.FunctionViewEx();
                aMatch.DataContext = tuneItem as Ixravo.PowerCal.ViewModels.Functions.FunctionTuneItemViewModelEx;

                this.FunctionCache.Add(new WeakReference<Functions.Views.FunctionViewEx>(aMatch));
            }

            return aMatch;
        }

        public Maps.Map GetMap(ICalibrationItem tuneItem)
        {
            var aMatch = this.GetCachedMap(tuneItem);

            if (aMatch == null)
            {
                aMatch = new Maps.Map();
               
                this.MapCache.Add(new WeakReference<Maps.Map>(aMatch));
            }

            return aMatch;
        }

        protected void MapCacheAdd(Maps.Map map)
        {
            this.MapCache.Add(new WeakReference<Maps.Map>(map));
        }

        protected void FunctionCacheAdd(Functions.Views.FunctionViewEx function)
        {
            this.FunctionCache.Add(new WeakReference<Functions.Views.FunctionViewEx>(function));
        }

        protected Maps.Map GetCachedMap(ICalibrationItem tuneItem)
        {
            Maps.Map aMatch = null;

            for (int i = this.MapCache.Count - 1; i >= 0; i--)
            {
                var i1 = null as Maps.Map;

                if (!this.MapCache[i].TryGetTarget(out i1))
                {
                    this.MapCache.RemoveAt(i);
                    continue;
                }

                if (i1.Parent != null)
                {
                    continue;
                }

                MapTuneItemViewModel vm = i1.DataContext as MapTuneItemViewModel;

                if (tuneItem.Id == vm?.TunableCalItem.Id)
                    aMatch = i1;
            }

            return aMatch;
        }

        protected Functions.Views.FunctionViewEx GetCachedFunction(ICalibrationItem tuneItem)
        {
            Functions.Views.FunctionViewEx aMatch = null;

            for (int i = this.FunctionCache.Count - 1; i >= 0; i--)
            {
                var i1 = null as Functions.Views.FunctionViewEx;

                if (!this.FunctionCache[i].TryGetTarget(out i1))
                {
                    this.FunctionCache.RemoveAt(i);
                    continue;
                }

                if (i1.Parent != null)
                {
                    continue;
                }

                FunctionTuneItemViewModelEx vm = i1.DataContext as FunctionTuneItemViewModelEx;

                if (tuneItem.Id == vm?.TunableCalItem.Id)
                    aMatch = i1;
            }

            return aMatch;
        }

        protected List<WeakReference<Maps.Map>> MapCache = new List<WeakReference<Maps.Map>>();
        protected List<WeakReference<Functions.Views.FunctionViewEx>> FunctionCache = new List<WeakReference<Functions.Views.FunctionViewEx>>();
    }

    [System.Obsolete("Tuning Board Container is not being used anymore replaced by canvas")]
    public abstract class BoardContainer : ListBox, IPowerCalDropRegion, IDisposable
    {
        readonly private PowerCal.UI.DragDrop.ParameterDropHelper _parameterTreeDropHelper;
        private bool _disposed;

        static BoardContainer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BoardContainer), new FrameworkPropertyMetadata(typeof(BoardContainer)));
        }

        public BoardContainer()
        {
            this._parameterTreeDropHelper = new PowerCal.UI.DragDrop.ParameterDropHelper(this);

            HorizontalContentAlignment = HorizontalAlignment.Stretch;
        }

        #region selection

        /// <summary>
        /// override the selected item as a type of frameworkElement
        /// so that we can allow focus to be
        /// passed around more easily
        /// </summary>
        public new object SelectedItem
        {
            get { return base.SelectedItem; }
            set
            {
                base.SelectedItem = value;
            }
        }

        #endregion        

        #region IPowerCalDropRegion Members

        /// <summary>
        /// returns whether a container will accept the given type of an object
        /// (without actually accepting the object). This will be implemented by
        /// each type of container.
        /// </summary>
        /// <param name="pItem"></param>
        /// <returns>true if the container accepts this type of object</returns>
        public abstract bool AcceptsItem(object pItem);

        /// <summary>
        /// adding an item to the container. This can be either a vm or graphical container
        /// If a BaseTuneItemViewModel is given an appropriate control is constructed and returned.
        /// If a graphical container is given, it is added to the container and nothing is returned
        /// -> returns the FrameworkElement that is a graphical representation of the input or null if the item is a graphical FrameworkElement
        /// </summary>
        public abstract Task<FrameworkElement> AddItem(object pItem);

        System.Windows.Threading.Dispatcher IPowerCalDropRegion.Dispatcher
        {
            get
            {
                return this.Dispatcher;
            }
        }

        #endregion //IPowerCalDropRegion Members

        #region IDisposable implementation
        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    // free managed resources
                    foreach (var item in this.Items)
                    {
                        if (item is IDisposable)
                            ((IDisposable)item).Dispose();
                    }
                    Items.Clear();
                }
            }

            this._disposed = true;
        }
        #endregion

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            if (e.AddedItems?.Count > 0)
            {
                var element = e.AddedItems[0] as UIElement;
                element?.Focus();
            }
        }

    }
}
