/*
 * Animates rows of random binary digits that fall down a WPF element and fade as they go. A
 * DispatcherTimer tick moves every row down by one text height and dims it, drops rows whose
 * scaled position has passed the element's height, and, while auto-insert is on, pushes a new row
 * at the top that sometimes takes over the colors of the row below it. Start seeds the first row,
 * and it must do so before the scale is computed from that row. Stop only halts new rows, so the
 * existing rows drain away, and once the list is empty the tick stops the timer itself. OnRender
 * draws each row at its y.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace evviVex
{
    /// <summary>
    /// One falling row: a FormattedText of random 0 and 1 digits, one color per character whose
    /// alpha sets its brightness, and a vertical offset y in unscaled units.
    /// </summary>
    sealed class BinaryTextLine
    {
        public FormattedText text;
        public double y;

        static int resetDefault = 30;
        static int resetCnt = resetDefault;

        Color[] color;

        /// <summary>
        /// Alpha lost when a row inherits colors (15) and, halved by integer division to 7, on
        /// every fall.
        /// </summary>
        int fadeIncrement = 15;

        public BinaryTextLine (int count)
        {
            Init(count, null);
        }

        /// <summary>
        /// Next(100) gives 0 to 99, so the values 0 to 20 (21 of 100) copy the master's colors
        /// faded by 15, and the rest get fresh random colors. The new row always has the same
        /// length as the master.
        /// </summary>
        public BinaryTextLine(BinaryTextLine masterLine)
        {
            resetCnt--;

            Color[] masterColor = null;

            Random r = new Random();
            if (r.Next(100) > 20)
                masterColor = null;
            else
            {
                masterColor = masterLine.color;
            }

            Init(masterLine.Length, masterColor);
        }

        /// <summary>
        /// Each digit is 1 when Next(100) is above 50 (49 of 100 values), otherwise 0. Colors are
        /// pure blue with a random alpha of 0 to 254, or the matching entry of colors faded, so
        /// colors must hold at least count entries. The black size-32 brush is only a base that
        /// SetBrushColors overrides per character.
        /// </summary>
        public void Init(int count, Color[] colors)
        {
            string digits = "";
            color = new Color[count];

            Random r = new Random();
            for (int i = 0; i < count; i++)
            {
                int rnd = r.Next(100);
                if (rnd > 50)
                    digits += "1";
                else
                    digits += "0";

                if (colors == null)
                    color[i] = Color.FromArgb((byte)(r.Next(255)), 0, 0, 255);
                else
                {
                    // Math.Max clamps at zero before the byte cast, so an alpha of 10 becomes 0
                    // instead of wrapping: 10 - 15 = -5, clamped to 0.
                    byte newAlpha = (byte)(Math.Max(0, colors[i].A - fadeIncrement));
                    color[i] = Color.FromArgb(newAlpha, colors[i].R, colors[i].G, colors[i].B);
                }
            }

            text = new FormattedText(digits,
            System.Globalization.CultureInfo.GetCultureInfo("en-us"),
            FlowDirection.LeftToRight,
            new Typeface("System"),
            32,
            Brushes.Black);

            SetBrushColors();
        }

        /// <summary>
        /// Gives each character its own brush over the range (i, 1), so every digit can fade on its
        /// own. Fall changes the color array and calls this again so the drawn text shows the new
        /// alphas.
        /// </summary>
        private void SetBrushColors()
        {
            for (int i = 0; i < Length; i++)
            {
                text.SetForegroundBrush(new SolidColorBrush(color[i]), i, 1);
            }
        }

        /// <summary>
        /// Moving down by exactly one text height keeps stacked rows from overlapping. Each alpha
        /// then drops by 7, for example 200 to 193, and never goes below 0.
        /// </summary>
        public void Fall()
        {
            y += text.Height;

            for (int i = 0; i < Length; i++)
            {
                color[i].A = (byte)(Math.Max(0, color[i].A - (fadeIncrement / 2)));
            }

            SetBrushColors();
        }

        /// <summary>
        /// Equals the count given to Init, because Init builds one digit per position.
        /// </summary>
        public int Length
        {
            get { return text.Text.Length; }
        }
    }

    class BinarayTextWaterfallElement : FrameworkElement
    {
        /// <summary>
        /// Word size for newly created rows, exposed as WordSize. The scale is only recomputed on
        /// Start and on size changes, from lines[0].
        /// </summary>
        int Length = 16;

        bool autoInsertLines = true;
        public void Start()
        {
            Start(170);
        }
        /// <summary>
        /// The interval is in milliseconds, so the default of 170 gives 0.17 s per fall. The seed
        /// row is added before SetScale, which reads lines[0]. Each call adds another row at y = 0.
        /// </summary>
        public void Start(int interval_mS)
        {
            TimeSpan ts = new TimeSpan(0, 0, 0, 0, interval_mS);
            animationTimer.Interval = ts;

            lines.Add(new BinaryTextLine(Length));
            autoInsertLines = true;
            SetScale();
            animationTimer.Start();
        }

        /// <summary>
        /// Unlike Stop, this halts at once: the timer stops, all rows are dropped, and the element
        /// is redrawn empty.
        /// </summary>
        public void FullStop()
        {
            animationTimer.Stop();
            lines.Clear();
            this.InvalidateVisual();
        }

        /// <summary>
        /// Only stops new rows. The timer keeps running until the last row falls off, and then the
        /// tick calls FullStop.
        /// </summary>
        public void Stop()
        {
            autoInsertLines = false;
        }

        /// <summary>
        /// Stays true after Stop while the remaining rows drain, and turns false only after
        /// FullStop.
        /// </summary>
        public bool IsStarted
        {
            get { return animationTimer.IsEnabled; }
        }

        double scale = 1;
        List<BinaryTextLine> lines;
        DispatcherTimer animationTimer;


        public BinarayTextWaterfallElement()
        {
            lines = new List<BinaryTextLine>();
            this.SizeChanged += new SizeChangedEventHandler(TextElement_SizeChanged);

            animationTimer = new DispatcherTimer();
            animationTimer.Tick += new EventHandler(animationTimer_Tick);
        }

        /// <summary>
        /// Rows that fell off are collected first and removed after the loop, because removing from
        /// a List inside its own foreach throws. y is multiplied by scale because the
        /// RenderTransform enlarges the drawing while y stays in unscaled units.
        /// </summary>
        void animationTimer_Tick(object sender, EventArgs e)
        {
            List<BinaryTextLine> deleteLines = new List<BinaryTextLine>();

            foreach (BinaryTextLine line in lines)
            {
                line.Fall();
                if (line.y * scale > this.ActualHeight)
                    deleteLines.Add(line);
            }

            foreach (BinaryTextLine line in deleteLines)
                lines.Remove(line);

            // In an element lower than one row every line has fallen off by now; a new seed line
            // stands in for the missing master.
            if (autoInsertLines)
                lines.Insert(0, lines.Count > 0 ? new BinaryTextLine(lines[0]) : new BinaryTextLine(Length));

            // Only reachable after Stop, since auto-insert always leaves at least one row.
            if (lines.Count == 0)
                this.FullStop();

            this.InvalidateVisual();
        }

        private void SetScale()
        {
            // Scales so that one row spans the whole width: a 400-pixel-wide element and a
            // 200-unit row give a scale of 2 on both axes. It needs at least one row.
            scale = this.ActualWidth / lines[0].text.Width;
            this.RenderTransform = new ScaleTransform(scale, scale);
        }

        void TextElement_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The guard keeps SetScale from reading lines[0] of an empty list, for example after
            // FullStop.
            if (lines.Count > 0)
                SetScale();
        }
        /// <summary>
        /// Draws at unscaled coordinates; the ScaleTransform set in SetScale enlarges everything.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            foreach (var line in lines)
            {
                drawingContext.DrawText(line.text, new Point(0, line.y));
            }
        }
        public int WordSize
        {
            get { return Length; }
            set { Length = value; }
        }
    }
}
