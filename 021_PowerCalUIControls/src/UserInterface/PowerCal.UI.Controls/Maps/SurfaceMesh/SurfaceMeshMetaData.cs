using SciChart.Charting3D.Model;
using System.Drawing;

namespace PowerCal.UI.Controls.Maps.SurfaceMesh
{
    public class SurfaceMeshMetaData: PointMetadata3D
    {
        public int X { get; set; }
        public int Z { get; set; }

        public SurfaceMeshMetaData(int x, int z, Color? vertexColor = default, float pointScale = 1.0F, bool isSelected = false, object tag = null)
            : base(default(System.Windows.Media.Color?), 1.0F, false, null)
        {
            X = x;
            Z = z;
        }
    }
}
