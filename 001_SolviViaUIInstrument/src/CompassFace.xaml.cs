using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SolviVia.UI.Instrument
{
    /// <summary>
    /// The compass card, drawn north up in a 300 by 300 space. CompassRound turns it by -heading
    /// about the centre (150,150).
    /// </summary>
    public partial class CompassFace : UserControl
    {
        public CompassFace()
        {
            InitializeComponent();

            // A tic every 5 degrees, a longer and thicker one every 30.
            for (int deg = 0; deg < 360; deg += 5)
            {
                bool major = deg % 30 == 0;
                Line tic = new Line();
                tic.X1 = tic.X2 = 150;
                tic.Y1 = 22;
                tic.Y2 = major ? 42 : 32;
                tic.Stroke = Brushes.White;
                tic.StrokeThickness = major ? 3 : 1;
                tic.RenderTransform = new RotateTransform(deg, 150, 150);
                Face.Children.Add(tic);
            }

            // The letters turn with the card. Each is placed under the top of the ring and
            // rotated about the card's centre, which is (20,105) in the letter's own space.
            string[] cardinal = { "N", "E", "S", "W" };
            for (int i = 0; i < cardinal.Length; i++)
            {
                TextBlock letter = new TextBlock();
                letter.Text = cardinal[i];
                letter.Width = 40;
                letter.TextAlignment = TextAlignment.Center;
                letter.FontSize = 28;
                letter.FontWeight = FontWeights.Bold;
                letter.Foreground = i == 0 ? Brushes.Red : Brushes.White;
                Canvas.SetLeft(letter, 130);
                Canvas.SetTop(letter, 45);
                letter.RenderTransform = new RotateTransform(i * 90, 20, 105);
                Face.Children.Add(letter);
            }
        }
    }
}
