using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Ixravo.UI.Utils.DragDrop
{
    /// <summary>What a drag provider does: hand on data, a visual, and whether a drop may set, copy or move it.</summary>
    [Flags]
    public enum DragDropProviderActions
    {
        None = 0,
        AppendData = 1,
        GetData = 2,
        GetVisual = 4,
        Set = 8,
        Copy = 16,
        Move = 32,
        AllowDrops = 64
    }

    /// <summary>The source side of a drag: the data it carries and the feedback while it moves.</summary>
    public interface IDataDropObjectProvider
    {
        DragDropProviderActions SupportedActions { get; }
        void AppendData(ref IDataObject data, MouseEventArgs e);
        void ContinueDrag(QueryContinueDragEventArgs args);
        void DragEnter(DragEventArgs args);
        void DragOver(DragEventArgs args);
        void DragLeave(DragEventArgs args);
        object GetData();
        UIElement GetVisual(MouseEventArgs e);
        void GiveFeedback(GiveFeedbackEventArgs args);
    }

    /// <summary>The dragged data with the provider it came from, stored in the data object under its type name.</summary>
    public class DragDataWrapper
    {
        public DragDataWrapper(object data, IDataDropObjectProvider shim)
        {
            Data = data;
            Shim = shim;
        }

        public object Data { get; }
        public IDataDropObjectProvider Shim { get; }
    }

    /// <summary>A control that takes dropped items.</summary>
    public interface IPowerCalDropRegion
    {
        Dispatcher Dispatcher { get; }
        bool AcceptsItem(object item);
        Task<FrameworkElement> AddItem(object item);
    }

    public interface IPowerCalDropRegionExtended : IPowerCalDropRegion
    {
        void AddItem(PowerCalDropArgs args);
        void AddItems(List<PowerCalDropArgs> args);
    }

    public class PowerCalDropArgs
    {
        public PowerCalDropArgs(DragEventArgs dragEventArgs, object dropObject)
        {
            DragEventArgs = dragEventArgs;
            DropObject = dropObject;
        }

        public DragEventArgs DragEventArgs { get; }
        public object DropObject { get; set; }
    }

    /// <summary>Starts a drag from an element once the left button has moved it past the system's drag distance.</summary>
    public class DragSource
    {
        private readonly UIElement _source;
        private readonly IDataDropObjectProvider _provider;
        private Point? _start;

        public DragSource(UIElement source, IDataDropObjectProvider provider)
        {
            _source = source;
            _provider = provider;
            source.PreviewMouseLeftButtonDown += (s, e) => _start = e.GetPosition(_source);
            source.PreviewMouseLeftButtonUp += (s, e) => _start = null;
            source.PreviewMouseMove += Source_PreviewMouseMove;
            source.GiveFeedback += (s, e) => _provider.GiveFeedback(e);
            source.QueryContinueDrag += (s, e) => _provider.ContinueDrag(e);
        }

        private void Source_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_start is not Point start || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            var moved = e.GetPosition(_source) - start;
            if (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            _start = null;
            if ((_provider.SupportedActions & DragDropProviderActions.GetVisual) != 0 && _provider.GetVisual(e) is null)
            {
                return;
            }
            IDataObject data = new DataObject(typeof(DragDataWrapper).ToString(), new DragDataWrapper(_provider.GetData(), _provider));
            _provider.AppendData(ref data, e);
            System.Windows.DragDrop.DoDragDrop(_source, data, DragDropEffects.Copy | DragDropEffects.Move);
        }
    }

    /// <summary>The target side of a drag: hooks an element's drag events to the overridable handlers.</summary>
    public class DropHelper
    {
        protected readonly UIElement _dropTarget;

        public DropHelper(UIElement dropTarget)
        {
            _dropTarget = dropTarget;
            dropTarget.AllowDrop = true;
            dropTarget.PreviewDragEnter += DropTarget_DragEnter;
            dropTarget.PreviewDragOver += DropTarget_DragOver;
            dropTarget.PreviewDragLeave += DropTarget_DragLeave;
            dropTarget.PreviewDrop += DropTarget_Drop;
        }

        public DragDropEffects AllowedEffects { get; set; } = DragDropEffects.Copy | DragDropEffects.Move;

        protected virtual void DropTarget_DragEnter(object sender, DragEventArgs e)
        {
        }

        protected virtual void DropTarget_DragOver(object sender, DragEventArgs e)
        {
            e.Effects &= AllowedEffects;
        }

        protected virtual void DropTarget_DragLeave(object sender, DragEventArgs e)
        {
        }

        protected virtual void DropTarget_Drop(object sender, DragEventArgs e)
        {
        }

        protected void Highlight(object sender, DragEventArgs e)
        {
            _dropTarget.Opacity = 0.7;
        }

        protected void UnHighlight(object sender, DragEventArgs e)
        {
            StopHighlightEffects();
        }

        public void StopHighlightEffects()
        {
            _dropTarget.Opacity = 1.0;
        }
    }
}
