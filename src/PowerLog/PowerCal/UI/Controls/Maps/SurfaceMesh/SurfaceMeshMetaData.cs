/*
 * Point metadata for the 3D surface chart that records the integer grid column X and row Z of a
 * vertex, alongside the base colour, scale, selection and tag.
 */
using SciChart.Charting3D.Model;
using System.Drawing;

namespace PowerCal.UI.Controls.Maps.SurfaceMesh
{
    public class SurfaceMeshMetaData: PointMetadata3D
    {
        public int X { get; set; }
        public int Z { get; set; }

        public SurfaceMeshMetaData(int x, int z, Color? vertexColor = default, float pointScale = 1.0F, bool isSelected = false, object tag = null)
            : base(vertexColor.HasValue ? System.Windows.Media.Color.FromArgb(vertexColor.Value.A, vertexColor.Value.R, vertexColor.Value.G, vertexColor.Value.B) : (System.Windows.Media.Color?)null, pointScale, isSelected, tag)
        {
            X = x;
            Z = z;
        }
    }
}
