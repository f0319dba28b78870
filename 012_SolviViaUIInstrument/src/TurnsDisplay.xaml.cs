using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SolviVia.UI.Instrument
{
    /// <summary>
    /// Draws the umbilical wrap for vrUmbilicalTurns: a mark at the yaw where counting began
    /// (0 up, clockwise) and a spiral from there through the degrees turned since, 8 px further
    /// in per full turn so every turn stays visible. The spiral turns red on Alarm.
    /// </summary>
    public partial class TurnsDisplay : UserControl
    {
        bool alarm;

        public TurnsDisplay()
        {
            InitializeComponent();
        }

        public void UpdateAngle(double totalDegrees, double initialYaw)
        {
            StartMark.RenderTransform = new RotateTransform(initialYaw, 100, 100);

            // One point every 5 degrees at most.
            int steps = (int)Math.Ceiling(Math.Abs(totalDegrees) / 5);
            PointCollection points = new PointCollection();
            for (int i = 0; i <= steps; i++)
            {
                double swept = (steps == 0) ? 0 : totalDegrees * i / steps;
                double r = Math.Max(10, 85 - 8 * Math.Abs(swept) / 360);
                double a = (initialYaw + swept) * Math.PI / 180;
                points.Add(new Point(100 + r * Math.Sin(a), 100 - r * Math.Cos(a)));
            }
            Wrap.Points = points;
        }

        public bool Alarm
        {
            get { return alarm; }
            set
            {
                alarm = value;
                Wrap.Stroke = alarm ? Brushes.Red : Brushes.GreenYellow;
            }
        }
    }
}
