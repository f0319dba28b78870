// Stand-in for the 3DTools library (TrackballDecorator, Interactive3DDecorator, ScreenSpaceLines3D):
// a small working replacement with only the members the suite uses.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace _3DTools
{
    /// <summary>
    /// Rotates the camera of the Viewport3D below it about the origin while the left button drags.
    /// </summary>
    public class TrackballDecorator : Decorator
    {
        private Point _last;

        protected override void OnRender(DrawingContext dc)
        {
            // A transparent fill, so a drag over empty space reaches the decorator too.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            _last = e.GetPosition(this);
            CaptureMouse();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            ReleaseMouseCapture();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!IsMouseCaptured || e.LeftButton != MouseButtonState.Pressed)
                return;
            Point p = e.GetPosition(this);
            Camera camera = FindCamera(Child);
            if (camera == null || ActualWidth == 0 || ActualHeight == 0)
                return;
            Vector3D v1 = ProjectToSphere(_last), v2 = ProjectToSphere(p);
            _last = p;
            Vector3D axis = Vector3D.CrossProduct(v1, v2);
            if (axis.Length == 0)
                return;
            double angle = Vector3D.AngleBetween(v1, v2);
            // The axis is in camera space; the camera turns the other way, so the scene follows the pointer.
            Matrix3D m = camera.Transform == null ? Matrix3D.Identity : camera.Transform.Value;
            axis = m.Transform(axis);
            m.Rotate(new Quaternion(axis, -angle));
            camera.Transform = new MatrixTransform3D(m);
        }

        private Vector3D ProjectToSphere(Point p)
        {
            double x = p.X / (ActualWidth / 2) - 1;
            double y = 1 - p.Y / (ActualHeight / 2);
            double z2 = 1 - x * x - y * y;
            return new Vector3D(x, y, z2 > 0 ? Math.Sqrt(z2) : 0);
        }

        private static Camera FindCamera(UIElement element)
        {
            while (element is Decorator)
                element = ((Decorator)element).Child;
            Viewport3D viewport = element as Viewport3D;
            return viewport == null ? null : viewport.Camera;
        }
    }

    /// <summary>
    /// Hosts the 3-D content; it adds no behaviour of its own here.
    /// </summary>
    public class Interactive3DDecorator : Decorator
    {
    }

    /// <summary>
    /// Lines between each pair of Points (0-1, 2-3, ...), drawn as thin square rods in Color.
    /// The rod is Thickness / 10 world units across.
    /// </summary>
    public class ScreenSpaceLines3D : ModelVisual3D
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color),
            typeof(ScreenSpaceLines3D), new PropertyMetadata(Colors.White, OnLineChanged));
        public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register("Thickness", typeof(double),
            typeof(ScreenSpaceLines3D), new PropertyMetadata(1.0, OnLineChanged));
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register("Points", typeof(Point3DCollection),
            typeof(ScreenSpaceLines3D), new PropertyMetadata(null, OnLineChanged));

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public double Thickness
        {
            get { return (double)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }

        public Point3DCollection Points
        {
            get { return (Point3DCollection)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        public ScreenSpaceLines3D()
        {
            Points = new Point3DCollection();
        }

        // Also runs when a point inside the collection changes, e.g. Points[1] = p.
        private static void OnLineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScreenSpaceLines3D)d).Rebuild();
        }

        private void Rebuild()
        {
            MeshGeometry3D mesh = new MeshGeometry3D();
            double half = Thickness / 20.0;
            Point3DCollection pts = Points;
            for (int i = 0; pts != null && i + 1 < pts.Count; i += 2)
            {
                Vector3D dir = pts[i + 1] - pts[i];
                if (dir.Length == 0)
                    continue;
                dir.Normalize();
                Vector3D u = Vector3D.CrossProduct(dir, Math.Abs(dir.Y) < 0.9 ? new Vector3D(0, 1, 0) : new Vector3D(1, 0, 0));
                u.Normalize();
                Vector3D v = Vector3D.CrossProduct(dir, u);
                u *= half; v *= half;
                Vector3D[] corners = { u + v, u - v, -u - v, -u + v };
                int b = mesh.Positions.Count;
                foreach (Vector3D c in corners) mesh.Positions.Add(pts[i] + c);
                foreach (Vector3D c in corners) mesh.Positions.Add(pts[i + 1] + c);
                for (int k = 0; k < 4; k++)
                {
                    int k2 = (k + 1) % 4;
                    int[] tri = { b + k, b + k2, b + 4 + k2, b + k, b + 4 + k2, b + 4 + k };
                    foreach (int t in tri) mesh.TriangleIndices.Add(t);
                }
            }
            MaterialGroup material = new MaterialGroup();
            material.Children.Add(new DiffuseMaterial(Brushes.Black));
            material.Children.Add(new EmissiveMaterial(new SolidColorBrush(Color)));
            GeometryModel3D model = new GeometryModel3D(mesh, material);
            model.BackMaterial = material;
            Content = model;
        }
    }
}
