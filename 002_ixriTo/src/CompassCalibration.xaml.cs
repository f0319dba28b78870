/*
 * Gathers raw magnetometer samples from the vehicle, keeping the smallest and largest reading on
 * each axis and plotting each distinct reading in a 3D point cloud, then turns those extremes into
 * compass offset and range values on request. Update is called repeatedly with the vehicle object
 * and drives all display and state changes. The button handlers only set flags or reset state, so
 * calibration and saving happen on the next Update call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using SolviVia;
using SolviVia.UI;
using SolviVia.Util;


namespace ixriTo
{
    public partial class CompassCalibration : Window
    {

        Dictionary<Point3D,Point3D> points;
        /// <summary>
        /// Rows are X, Y, Z; column 0 holds the smallest reading seen and column 1 the largest.
        /// Null means no sample since construction or Clear.
        /// </summary>
        double[,] minmax;
        /// <summary>
        /// Set by the button handlers and reset by Update after it acts on them.
        /// </summary>
        bool doCalibrate,SaveParameters;
        
        public CompassCalibration()
        {
            InitializeComponent();
            points = new Dictionary<Point3D, Point3D>();
        }

        public void Update(ROV ROV)
        {
            double x = ROV.navigation.Magnetometer_RAW[0];
            double y = ROV.navigation.Magnetometer_RAW[1];
            double z = ROV.navigation.Magnetometer_RAW[2];

            // The first sample seeds both minimum and maximum, so each range starts at zero.
            if (minmax == null)
            {
                minmax = new double[3,2];
                for (int i = 0; i < 3; i++) { minmax[i, 0] = minmax[i, 1] = ROV.navigation.Magnetometer_RAW[i]; }
            }
            else
            {
                for (int i = 0; i < 3; i++) 
                {
                    minmax[i, 0] = Math.Min(minmax[i, 0],ROV.navigation.Magnetometer_RAW[i]);
                    minmax[i, 1] = Math.Max(minmax[i, 1], ROV.navigation.Magnetometer_RAW[i]);
                }

            }

            Point3D p = new Point3D(x, y, z);
            // Only readings identical on all three axes are skipped, so the count is of distinct
            // samples.
            if (!points.Keys.Contains(p))
            {
                points.Add(p, p);
                // Scales each axis by 100/1024, so a raw 512 plots at 50.
                PointCloud.AddPointWithPointer(x / 1024 * 100, y / 1024 * 100, z / 1024 * 100);
            }

            HeadingText.Text = ROV.navigation.Yaw.ToString("000") + PhysicalUnits.DegreeSymbol;


            RawMagX.Text = "X: " + x.ToString();
            RawMagY.Text = "Y: " + y.ToString();
            RawMagZ.Text = "Z: " + z.ToString();



            PointCnt.Text = "Count: " + points.Count;

            // Shows the minimum, then the span; minimum -300 and maximum 500 show as "X: -300,
            // 800".
            RangeOffsetX.Text = "X: " + minmax[0,0] +", "+ (minmax[0,1] - minmax[0,0]);
            RangeOffsetY.Text = "Y: " + minmax[1,0] +", "+  (minmax[1, 1] - minmax[1, 0]);
            RangeOffsetZ.Text = "Z: " + minmax[2,0] +", "+ (minmax[2, 1] - minmax[2, 0]);

            // The overlay hides once more than 100 distinct points exist; Clear shows it again.
            if (FauxDisable.IsVisible && points.Count > 100)
            {
                FauxDisable.Visibility = Visibility.Hidden;
            }

            if (doCalibrate)
            {
                doCalibrate = false;

                // Offset is the per-axis minimum and coefficient the span, both from the bounds as
                // they stand now.
                ROV.navigation.CompassCalibration.offset[0] = minmax[0, 0];
                ROV.navigation.CompassCalibration.offset[1] = minmax[1, 0];
                ROV.navigation.CompassCalibration.offset[2] = minmax[2, 0];
                ROV.navigation.CompassCalibration.coeffictents[0] = minmax[0, 1] - minmax[0,0];
                ROV.navigation.CompassCalibration.coeffictents[1] = minmax[1, 1] - minmax[1, 0];
                ROV.navigation.CompassCalibration.coeffictents[2] = minmax[2, 1] - minmax[2, 0];

                ROV.navigation.CompassCalibration.TransferPending = true;

                ROV.AnyConfigChanged = true;

            }

            if (ROV.AnyConfigChanged)
            {
                NeedToSaveIndicator.Background = Brushes.Yellow;
            }
            else
            {
                NeedToSaveIndicator.Background = Brushes.Transparent; 
            }

            if (SaveParameters)
            {
                // Passes the save request to the vehicle object once, then drops the local flag.
                ROV.SaveParameters = true;
                SaveParameters = false;
            }

        }


        private void CenterOrigin_Click(object sender, RoutedEventArgs e)
        {
            // Places the camera at z 150 looking down negative Z, with Y up.
            PointCloud.Look(new Point3D(0, 0, 150), new Vector3D(0, 0, -1), new Vector3D(0, 1, 0));
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {

            points.Clear();
            PointCloud.Clear();
            // Null makes the next Update reseed the bounds from its sample.
            minmax = null;

            FauxDisable.Visibility = Visibility.Visible;

        }

        private void Calibrate_Click(object sender, RoutedEventArgs e)
        {
            doCalibrate = true;
        }

        private void Store_Click(object sender, RoutedEventArgs e)
        {
            SaveParameters = true;
        }

    }
}
