/*
 * Handles drops onto a region whose `_dropTarget` implements IPowerCalDropRegion. A drag is
 * accepted only when its data holds a DragDataWrapper whose Data is a sequence of
 * IBaseItemViewModel, with at least one item the target accepts. On drop, each non-null item is
 * wrapped in PowerCalDropArgs, and some tune items are converted. The list is then handed to the
 * target if it implements the extended interface.
 */
using Ixravo.UI.Utils.DragDrop;
using System.Collections.Generic;
using System.Linq;
using System.Windows;



namespace PowerCal.UI.DragDrop
{
    public class ParameterDropHelper : DropHelper
    {
        public ParameterDropHelper(UIElement wrapper) : base(wrapper)
        {

        }

        protected override void DropTarget_DragEnter(object sender, DragEventArgs e)
        {

            // When the drag is rejected the event is left unhandled and nothing is highlighted.
            if (AcceptsDragItem(e))
            {
                Highlight(sender, e);

                e.Handled = true;
            }
        }
        protected override void DropTarget_Drop(object sender, DragEventArgs e)
        {
            if (!AcceptsDragItem(e))
            {
                return;
            }
            IDataObject data = e.Data;

            bool hasIxravoData = false;

            DragDataWrapper powerCalDataWrapper = null;
            // The wrapper's items are used only if its Shim declares the Set action. Otherwise
            // nothing is added, but the highlight is still removed below.
            if (data.GetDataPresent(typeof(DragDataWrapper).ToString()))
            {
                // Retrieve the dragdrop data munger.
                powerCalDataWrapper = data.GetData(typeof(DragDataWrapper).ToString()) as DragDataWrapper;
                // Only grab the data if this is a copy dragdrop.
                if (powerCalDataWrapper.Shim.SupportedActions.HasFlag(DragDropProviderActions.Set))
                {
                    hasIxravoData = true;
                }
            }
            if(hasIxravoData)
            {
                // A target that implements only IPowerCalDropRegion passes AcceptsDragItem but
                // receives nothing here.
                var myDestination = _dropTarget as IPowerCalDropRegionExtended;
                if (myDestination != null)
                {
                    List<PowerCalDropArgs> powercalargs_array = new List<PowerCalDropArgs>();

                    // Every non-null item is passed on, not just the ones the target accepts.
                    foreach (var infomodel in (IEnumerable<Ixravo.PowerCal.ViewModels.Interfaces.IBaseItemViewModel>)powerCalDataWrapper.Data)
                    {
                        if (infomodel != null)
                        {
                            var mydropargs = new PowerCalDropArgs(e, infomodel);

                            // kludge for now
                            // convert tunable objects to scalars

                            if (!(mydropargs.DropObject is Ixravo.PowerCal.ViewModels.Scalars.BaseScalarTuneItemViewModel))
                            {
                                // Tune items that are not already BaseScalarTuneItemViewModel are
                                // replaced by the factory's New result. Any other view model is
                                // passed through unchanged.
                                if (mydropargs.DropObject is Ixravo.PowerCal.ViewModels.Interfaces.IBaseTuneItemViewModel tunableobj)
                                {
                                    mydropargs.DropObject = Ixravo.PowerCal.ViewModels.TuneItemViewModelFactory.Instance.New(tunableobj);
                                }
                            }

                            powercalargs_array.Add(mydropargs);
                        }

                    }

                    // This is still called with an empty list if every entry in the wrapper was
                    // null.
                    myDestination.AddItems(powercalargs_array);

                }
            }


            // Remove highlighting.
            UnHighlight(sender, e);
        }

        private bool AcceptsDragItem(DragEventArgs e)
        {
            var data = e.Data;

            IPowerCalDropRegion target = _dropTarget as IPowerCalDropRegion;

            if (target == null || data == null)
            {
                return false;
            }

            // A missing format or a different data type both fall through to null here, so the
            // drag is rejected.
            var munger = data.GetData(typeof(DragDataWrapper).ToString()) as DragDataWrapper;

            if (munger == null)
            {
                return false;
            }

            var objList = munger.Data as IEnumerable<Ixravo.PowerCal.ViewModels.Interfaces.IBaseItemViewModel>;

            if (objList == null)
            {
                return false;
            }

            // One acceptable item is enough; for example, three dragged items with one accepted
            // gives true.
            if (objList.Any(i => target.AcceptsItem(i)))
            {
                return true;
            }
            return false;
        }
    

        protected override void DropTarget_DragOver(object sender, DragEventArgs e)
        {
            base.DropTarget_DragOver(sender, e);
            // This is set after the base call so the drag-over is not routed further.
            e.Handled = true;
        }
        protected override void DropTarget_DragLeave(object sender, DragEventArgs e)
        {
            base.DropTarget_DragLeave(sender, e);
            if(e.Data.GetDataPresent(typeof(DragDataWrapper).ToString()))
            {

                var munger = e.Data.GetData(typeof(DragDataWrapper).ToString()) as DragDataWrapper;
                // Only a Shim that is an IDataDropObjectProvider is told about the leave. The
                // event is still marked handled whenever the wrapper format is present.
                if (munger?.Shim is not IDataDropObjectProvider provider)
                { }
                else
                {
                    provider.DragLeave(e);
                }

                e.Handled = true;
            }
        }
    }
}
