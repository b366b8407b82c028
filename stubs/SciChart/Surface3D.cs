// Stand-in for SciChart's 3-D surface (SciChart WPF is not served here): the elements the map's surface-mesh view
// names, holding its axes, series, data, selection and camera. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using SciChart.Charting3D.Model;
using SciChart.Charting3D.RenderableSeries;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart3D", "SciChart.Charting3D")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart3D", "SciChart.Charting3D.Axes")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart3D", "SciChart.Charting3D.RenderableSeries")]

namespace SciChart.Charting
{
    public enum RangeMode { None, ZoomToFit, ZoomToFitY }
}

namespace SciChart.Charting3D
{
    public class Vector3
    {
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }

    public interface ICameraController
    {
        Vector3 Position { get; set; }
        Vector3 Target { get; set; }
    }

    public class Camera3D : ICameraController
    {
        public Vector3 Position { get; set; }
        public Vector3 Target { get; set; }
        public string CameraId { get; set; }
        public bool ZoomToFitOnAttach { get; set; }
        public double OrbitalYaw { get; set; }
        public double OrbitalPitch { get; set; }
    }

    [ContentProperty(nameof(RenderableSeries))]
    public class SciChart3DSurface : Control
    {
        public Axes.NumericAxis3D XAxis { get; set; }
        public Axes.NumericAxis3D YAxis { get; set; }
        public Axes.NumericAxis3D ZAxis { get; set; }
        public ObservableCollection<BaseRenderableSeries3D> RenderableSeries { get; } = new ObservableCollection<BaseRenderableSeries3D>();
        public ICameraController Camera { get; set; }
    }
}

namespace SciChart.Charting3D.Axes
{
    public class NumericAxis3D : FrameworkElement
    {
    }
}

namespace SciChart.Charting3D.RenderableSeries
{
    public abstract class BaseRenderableSeries3D : FrameworkElement
    {
        public IDataSeries3D DataSeries { get; set; }
    }

    public class SurfaceMeshRenderableSeries3D : BaseRenderableSeries3D
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(double), typeof(SurfaceMeshRenderableSeries3D), new PropertyMetadata(0.0));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(double), typeof(SurfaceMeshRenderableSeries3D), new PropertyMetadata(1.0));

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public GradientColorPalette MeshColorPalette { get; set; }
    }

    public class ScatterRenderableSeries3D : BaseRenderableSeries3D
    {
    }

    public class GradientColorPalette
    {
        public Color ContourColor { get; set; }
        public double ContourStrokeThickness { get; set; }
        public GradientStopCollection GradientStops { get; } = new GradientStopCollection();
    }
}

namespace SciChart.Charting3D.Model
{
    public interface IDataSeries3D
    {
    }

    /// <summary>A grid of Y values over X and Z; the chart that shows it is asked to redraw.</summary>
    public abstract class BaseGridDataSeries3D<TX, TY, TZ> : IDataSeries3D
    {
        public abstract int XSize { get; }
        public abstract int ZSize { get; }
        public abstract TX GetX(int x);
        public abstract TZ GetZ(int z);
        public abstract TY this[int z, int x] { get; set; }

        public void InvalidateParentSurface(SciChart.Charting.RangeMode rangeMode)
        {
        }
    }

    /// <summary>A point's extra data: whether it is selected, raised on change.</summary>
    public class PointMetadata3D : INotifyPropertyChanged
    {
        private bool _isSelected;

        public PointMetadata3D(Color? vertexColor, float pointScale, bool isSelected, object tag)
        {
            VertexColor = vertexColor;
            PointScale = pointScale;
            _isSelected = isSelected;
            Tag = tag;
        }

        public Color? VertexColor { get; set; }
        public float PointScale { get; set; }
        public object Tag { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>Points in X, Y and Z, each with its metadata.</summary>
    public class XyzDataSeries3D<TX, TY, TZ> : IDataSeries3D
    {
        public List<TX> XValues { get; } = new List<TX>();
        public List<TY> YValues { get; } = new List<TY>();
        public List<TZ> ZValues { get; } = new List<TZ>();
        public List<PointMetadata3D> WValues { get; } = new List<PointMetadata3D>();

        public void Append(TX x, TY y, TZ z, PointMetadata3D metadata)
        {
            XValues.Add(x);
            YValues.Add(y);
            ZValues.Add(z);
            WValues.Add(metadata);
        }

        public void Update(int index, TX x, TY y, TZ z, PointMetadata3D metadata)
        {
            XValues[index] = x;
            YValues[index] = y;
            ZValues[index] = z;
            WValues[index] = metadata;
        }

        public void PerformSelection(bool isSelected, IEnumerable<int> indexes)
        {
            foreach (var index in indexes)
            {
                if (WValues[index] != null)
                {
                    WValues[index].IsSelected = isSelected;
                }
            }
        }
    }
}
