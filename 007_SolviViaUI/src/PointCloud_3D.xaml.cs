/*
 * Shows points in a 3D viewport as small cubes that all share one mesh, pointCloudMesh, so they
 * render as one geometry. AddPoint and AddPointWithPointer append a cube for each point. Clear
 * empties the mesh, and Look and camera control the view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace SolviVia.UI
{
    public partial class PointCloud_3D : UserControl
    {
        /// <summary>
        /// The half-width of each cube: the default 0.5 gives cubes one unit across.
        /// </summary>
        public double PointSize { get; set; }
        public PointCloud_3D()
        {
            InitializeComponent();
            PointSize =  0.5;
        }
        public void AddPoint(double x, double y, double z)
        {
            Point3D p = new Point3D(x, y, z);
            AddCubeToMesh(pointCloudMesh, p, PointSize);
        }
        public void AddPointWithPointer(double x, double y, double z)
        {
            Point3D p = new Point3D(x, y, z);
            // Moves the pointer line's second point to the newest point.
            Pointer.Points[1] = p;
            AddCubeToMesh(pointCloudMesh, p, PointSize);
        }
        public void Look(Point3D position,Vector3D Look, Vector3D up)
        {
            camMain.Position = position;
            camMain.LookDirection = Look;
            camMain.UpDirection = up;
            // Resetting the transform means no earlier camera transform is added to the new
            // position and direction.
            camMain.Transform = Transform3D.Identity;
        }
        public System.Windows.Media.Media3D.PerspectiveCamera camera
        { 
            get { return camMain; }
            // Sets both the field and the viewport so they refer to the same camera.
            set { camMain = value; viewport.Camera = value; }
        }
        public void Clear()
        {
            // Positions and indices are cleared together, so no index is left pointing at a
            // missing vertex.
            pointCloudMesh.Positions.Clear();
            pointCloudMesh.TriangleIndices.Clear();
        }
        private void AddCubeToMesh(MeshGeometry3D mesh, Point3D center, double size)
        {
            if (mesh != null)
            {
                // Indices below are offset by the vertex count before this cube, so each cube
                // refers only to its own eight vertices.
                int pos = mesh.Positions.Count;

                // Vertices 0 to 3 form the top face (y plus size) and 4 to 7 the bottom, going
                // round from (-x, -z) through (+x, -z) and (+x, +z) to (-x, +z).
                mesh.Positions.Add(new Point3D(center.X - size, center.Y + size, center.Z - size));
                mesh.Positions.Add(new Point3D(center.X + size, center.Y + size, center.Z - size));
                mesh.Positions.Add(new Point3D(center.X + size, center.Y + size, center.Z + size));
                mesh.Positions.Add(new Point3D(center.X - size, center.Y + size, center.Z + size));
                mesh.Positions.Add(new Point3D(center.X - size, center.Y - size, center.Z - size));
                mesh.Positions.Add(new Point3D(center.X + size, center.Y - size, center.Z - size));
                mesh.Positions.Add(new Point3D(center.X + size, center.Y - size, center.Z + size));
                mesh.Positions.Add(new Point3D(center.X - size, center.Y - size, center.Z + size));

                // There are 36 indices, which make 12 triangles: two for each of the six faces, in
                // the order +z, +x, -z, -x, bottom, then top.
                mesh.TriangleIndices.Add(pos + 3);
                mesh.TriangleIndices.Add(pos + 2);
                mesh.TriangleIndices.Add(pos + 6);
                mesh.TriangleIndices.Add(pos + 3);
                mesh.TriangleIndices.Add(pos + 6);
                mesh.TriangleIndices.Add(pos + 7);
                mesh.TriangleIndices.Add(pos + 2);
                mesh.TriangleIndices.Add(pos + 1);
                mesh.TriangleIndices.Add(pos + 5);
                mesh.TriangleIndices.Add(pos + 2);
                mesh.TriangleIndices.Add(pos + 5);
                mesh.TriangleIndices.Add(pos + 6);
                mesh.TriangleIndices.Add(pos + 1);
                mesh.TriangleIndices.Add(pos);
                mesh.TriangleIndices.Add(pos + 4);
                mesh.TriangleIndices.Add(pos + 1);
                mesh.TriangleIndices.Add(pos + 4);
                mesh.TriangleIndices.Add(pos + 5);
                mesh.TriangleIndices.Add(pos + 0);
                mesh.TriangleIndices.Add(pos + 3);
                mesh.TriangleIndices.Add(pos + 7);
                mesh.TriangleIndices.Add(pos + 0);
                mesh.TriangleIndices.Add(pos + 7);
                mesh.TriangleIndices.Add(pos + 4);
                mesh.TriangleIndices.Add(pos + 7);
                mesh.TriangleIndices.Add(pos + 6);
                mesh.TriangleIndices.Add(pos + 5);
                mesh.TriangleIndices.Add(pos + 7);
                mesh.TriangleIndices.Add(pos + 5);
                mesh.TriangleIndices.Add(pos + 4);
                mesh.TriangleIndices.Add(pos + 2);
                mesh.TriangleIndices.Add(pos + 3);
                mesh.TriangleIndices.Add(pos + 0);
                mesh.TriangleIndices.Add(pos + 2);
                mesh.TriangleIndices.Add(pos + 0);
                mesh.TriangleIndices.Add(pos + 1);
            }
        }
    }
}
