/*
 * Shows a window as a 128-pixel square centred on the mouse pointer, then animates it to its
 * target place and size. The constructor starts the Top and Left animations together. Both report
 * to dt_Completed, which waits for the second of them before starting the height animation. When
 * the height is done, dh_Completed starts the width animation.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using SolviVia.UI;

namespace ixriTo
{
    class WindowOpenAnimator
    {
        Window w;
        double Top;
        double Left;
        double Width;
        double Height;
        /// <summary>
        /// Set when the first move animation finishes, so the resize waits until both have ended.
        /// </summary>
        bool DoneTopLeft;
        public WindowOpenAnimator(Window window, double left, double top, double width, double height, bool asDialog = false)
        {
            w = window;
            Top = top;
            Left = left;
            Width = width;
            Height = height;
            
            double i_size = 128;
            w.Height = i_size;
            w.Width = i_size;
            // Subtracting half the size centres the square on the pointer: with the pointer at
            // (500,300), Left becomes 436 and Top 236.
            w.Top = WinUtil.MouseCoord().Y - i_size/2;
            w.Left = WinUtil.MouseCoord().X - i_size/2;
            w.Topmost = true;
            w.Show();
            double time = 400;
            DoubleAnimation topani = new DoubleAnimation();
            topani.To = top;
            topani.Duration = new Duration(TimeSpan.FromMilliseconds(time));
            DoubleAnimation leftani = new DoubleAnimation();
            leftani.To = left;
            leftani.Duration = new Duration(TimeSpan.FromMilliseconds(time));
            DoneTopLeft = false;
            topani.Completed += dt_Completed;
            leftani.Completed += dt_Completed;

            w.BeginAnimation(Window.TopProperty, topani);
            w.BeginAnimation(Window.LeftProperty, leftani);
        }

        void dt_Completed(object sender, EventArgs e)
        {
            // True only when the second move animation completes.
            if (DoneTopLeft)
            {
                double time = 100;
                DoubleAnimation dh = new DoubleAnimation();
                dh.To = Height;
                dh.Duration = new Duration(TimeSpan.FromMilliseconds(time));
                dh.Completed += dh_Completed;
                w.BeginAnimation(Window.HeightProperty, dh);
            }
            else
            {
                DoneTopLeft = true;
            }
        }

        /// <summary>
        /// Width grows only after height has finished, so the window opens in two steps.
        /// </summary>
        void dh_Completed(object sender, EventArgs e)
        {
            double time = 100;
            DoubleAnimation dh = new DoubleAnimation();
            dh.To = Width;
            dh.Duration = new Duration(TimeSpan.FromMilliseconds(time));
            w.BeginAnimation(Window.WidthProperty, dh);
        }
    }
}
