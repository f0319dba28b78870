/*
 * Hosts one framework element in a floating window. The user can move the window by dragging it,
 * scale it with Z, Shift+Z or an Alt-drag about its centre, and resize it by dragging an overlay
 * border. Bind wraps the element in a grid with a fading border built by MakeBorder, and binds the
 * element's size to the window's. The constructor wires mouse handling through
 * InstallMouseHandlers, and the AllowMouseHandlers flag it sets decides whether MakeBorder and
 * Bind attach their own handlers, so Bind must come after construction. centerPosition is shared
 * state: each gesture refreshes it, and the scaling and resizing code grow the window about it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.Runtime.InteropServices;



namespace SolviVia.UI
{
	public partial class TransparentFloatingWindow : Window
	{
        /// <summary>
        /// Set by InstallMouseHandlers. MakeBorder and Bind read it when they run, so it only
        /// affects them if the handlers were installed before Bind.
        /// </summary>
        private bool AllowMouseHandlers;
        /// <summary>
        /// The element passed to Bind. It is hidden while a border drag previews a new size and is
        /// shown again on mouse up.
        /// </summary>
        private FrameworkElement boundElement;
        private UserControl border;
        private Point startPoint;
        /// <summary>
        /// Original holds the window bounds at border mouse down. Final holds the size the border
        /// drag last accepted, which mouse up applies. Both are in WPF units.
        /// </summary>
        private Rect Original, Final;
        /// <summary>
        /// Set only by the Bind overloads that take an instrument; the close button acts only when
        /// this is non-null.
        /// </summary>
        private InstrumentBase boundInstrument;

        /// <summary>
        /// Used to read the extended style. Writes go through the SetWindowLong wrapper below,
        /// which picks the 32-bit or 64-bit entry point.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        static extern IntPtr IntSetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
        [DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
        static extern Int32 IntSetWindowLong(IntPtr hWnd, int nIndex, Int32 dwNewLong);

        /// <summary>
        /// Lets the wrapper clear the thread's last error before a set call, so a zero result can
        /// be told apart from a failure.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern void SetLastError(int dwErrorCode);


        public enum GetWindowLongFields
        {
            
            GWL_EXSTYLE = -20,
        }

        [Flags]
        public enum ExtendedWindowStyles
        {
            /// <summary>
            /// A tool window is kept off the taskbar and the Alt+Tab list.
            /// </summary>
            WS_EX_TOOLWINDOW = 0x00000080,
        }

 

		/// <summary>
		/// Default construction installs the move and scale handlers.
		/// </summary>
		public TransparentFloatingWindow()
		{
            this.InitializeComponent();
            this.InstallMouseHandlers();     
        }

        /// <summary>
        /// Passing false leaves AllowMouseHandlers false, so Bind and MakeBorder also skip the
        /// border resize, element hover and fade handlers.
        /// </summary>
        public TransparentFloatingWindow(bool InstallEventHandlers)
        {
            this.InitializeComponent();
            if (InstallEventHandlers)
            {
                InstallMouseHandlers();
            }
            
        }

        private void InstallMouseHandlers()
        {
            // The lambdas below capture these locals, which persist between events as per-window
            // drag state.
            Point startPosition = new Point();
            Point startPositionWorld = new Point();
            AllowMouseHandlers = true;
            
 
            this.KeyDown += (object sender, KeyEventArgs e) =>
                {
                    // Pressing Alt records the current centre so that a following Alt-drag scales
                    // about it.
                    if (e.Key == Key.LeftAlt || e.Key == Key.RightAlt)
                    {
                        centerPosition = new Point(Left + ActualWidth / 2, Top + ActualHeight / 2);
                        return;
                    }
                    else if (e.Key == Key.Z && !Keyboard.IsKeyDown(Key.LeftShift))
                    {
                        // Z alone grows the window to 120% about centerPosition; with left Shift
                        // held it shrinks to 80%. Right Shift is not checked.
                        ScaleWindow(1.2);
                    }
                    else if (e.Key == Key.Z && Keyboard.IsKeyDown(Key.LeftShift))
                    {
                        ScaleWindow(0.8);
                    }
                        
                };


            // True only between a successful CaptureMouse on left button down and the release on
            // button up; MouseMove ignores input at any other time.
            bool MouseIsCaptured = false;
            this.MouseLeftButtonDown += (object sender, System.Windows.Input.MouseButtonEventArgs e) =>
                {
                    startPosition = e.GetPosition(this);
                    // The centre is in screen terms (Left/Top). The Alt-scale path compares it
                    // with WinUtil.MouseCoord, while the plain drag uses window-relative points.
                    centerPosition = new Point(Left + ActualWidth / 2, Top + ActualHeight / 2);
                    startPositionWorld = WinUtil.MouseCoord();
                    MouseIsCaptured = this.CaptureMouse();
                };

            this.MouseLeftButtonUp += (object sender, System.Windows.Input.MouseButtonEventArgs e) =>
                {
                    this.ReleaseMouseCapture();
                    MouseIsCaptured = false;
                };

            this.MouseMove += (object sender, System.Windows.Input.MouseEventArgs e) =>
                {
                    if (!MouseIsCaptured)
                    {
                        return;

                    }
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {

                        if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                        {
                            // The scale factor is the ratio of the cursor's new to previous
                            // distance from the centre; moving from 100 to 120 units away gives
                            // 1.2. startPositionWorld then advances, so each move applies only its
                            // own increment.
                            Point newW = WinUtil.MouseCoord();
                            Vector lastV = startPositionWorld - centerPosition;
                            Vector newV = newW - centerPosition;
                            // Guards the division when the previous point lies exactly on the
                            // centre.
                            if (lastV.Length == 0.0) return;
                            double sf = newV.Length / lastV.Length;
                            ScaleWindow(sf);               
                            startPositionWorld = newW;
                            return;
                        }
                        // Positions are relative to a window that moves with each step, so d is
                        // the movement since the last event. For example, a press at (10,10) with
                        // the pointer now at (15,12) gives d = (5,2).
                        Point newPosition = e.GetPosition(this);
                        Vector d = newPosition - startPosition;


                        Left += d.X;
                        Top += d.Y;

                        // Refreshes the centre so a later scale or Alt-drag pivots on the moved
                        // window.
                        centerPosition = new Point(Left + ActualWidth / 2, Top + ActualHeight / 2);  
                    }
                  
                };
        }

        /// <summary>
        /// Enables the right-button double-click opacity toggle.
        /// </summary>
        public bool AllowTransparent = true;

        /// <summary>
        /// Size limits in WPF units, shared by scaling, ResizeWindow and border resizing.
        /// </summary>
        public double MinSize = 30;
        public double MaxSize = 1024;

        private Point centerPosition = new Point(); 

        /// <summary>
        /// Makes the window symmetric around centerPosition, with a half-extent equal to the
        /// point's offset. Centre (500,300) and point (600,350) give a 200 by 100 window at
        /// (400,250). A size outside MinSize..MaxSize, including one from a negative offset, is
        /// ignored.
        /// </summary>
        private void ResizeWindow(Point endPosition)
        {
            // Find distance to center.
            // Final window is twice the distance in both dimensions.
            //

            double dx = endPosition.X - centerPosition.X;
            double dy = endPosition.Y - centerPosition.Y;

            double x2 = 2.0 * dx; double y2 = 2.0 * dy;
            if (x2 < MinSize || y2 < MinSize) return;
            if (x2 > MaxSize || y2 > MaxSize) return;
            
            Left = centerPosition.X - x2 / 2;
            Top = centerPosition.Y - y2 / 2;
            Width = x2;
            Height = y2;


            return;

        }



        private void ScaleWindow(double scale)
        {
            // Width is NaN when the window sizes to content, so the rendered size is used instead.
            double width = Double.IsNaN(this.Width) ? this.ActualWidth : this.Width;
            double height = Double.IsNaN(this.Height) ? this.ActualHeight : this.Height;

            double newX = width * scale;
            double newY = height * scale;

            // A shrink below MinSize is refused only while both current dimensions are above
            // MinSize; a window already at or below the limit in either dimension still scales.
            if (newX < MinSize || newY < MinSize)
            {
                if (width > MinSize && height > MinSize)
                    return;
            }

            // Likewise, growth past MaxSize is refused only while both current dimensions are
            // under MaxSize.
            if (newX > MaxSize || newY > MaxSize)
            {
                if (width < MaxSize && height < MaxSize)
                    return;
            }

            // Anchors on centerPosition. A 200 by 100 window centred at (500,300) and scaled by
            // 1.2 becomes 240 by 120 at (380,240).
            Left = centerPosition.X - newX / 2;
            Top = centerPosition.Y - newY / 2;
            Width = newX;
            Height = newY;

            Console.WriteLine("SCALE " + centerPosition.X + " " + centerPosition.Y + " " + newX + " " + newY);
        }
 
        /// <summary>
        /// Builds the overlay border: a grid of three rounded rectangles with decreasing stroke,
        /// plus an optional close button at the top right. It starts fully transparent and becomes
        /// visible only through hover handlers, which are attached only when AllowMouseHandlers is
        /// set. The result is stored in the border field used by the fade and resize methods.
        /// </summary>
        UserControl MakeBorder(bool AllowCloseButton = true)
        {
            border = new UserControl();
            Grid g = new Grid();
            border.Content = g;

            Button closeButton = null;

            if (AllowCloseButton)
            {
                closeButton = new Button();
                closeButton.Margin = new Thickness(0, 2, 2, 0);
                closeButton.Background = new SolidColorBrush(StandardColors.StdLightBlue);
                closeButton.Width = 32;
                closeButton.Height = 24;
                // The button's content is the window's CloseIcon resource.
                closeButton.Content = (Image)this.Resources["CloseIcon"];

                closeButton.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                closeButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                closeButton.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                closeButton.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                closeButton.Click += closeButton_Click;
            }
             


            System.Windows.Shapes.Rectangle rr1 = new System.Windows.Shapes.Rectangle();
            rr1.Stroke = System.Windows.Media.Brushes.White;
            rr1.RadiusX = rr1.RadiusY = 5;
            rr1.StrokeThickness = 5;
            // Later, thinner strokes draw over earlier ones, giving a layered edge.
            g.Children.Add(rr1);

            System.Windows.Shapes.Rectangle rr2 = new System.Windows.Shapes.Rectangle();
            rr2.Stroke = new SolidColorBrush(StandardColors.StdLightBlue);
            rr2.RadiusX = rr2.RadiusY = 5;
            rr2.StrokeThickness = 4;
            g.Children.Add(rr2);

            System.Windows.Shapes.Rectangle rr3 = new System.Windows.Shapes.Rectangle();
            rr3.Stroke = System.Windows.Media.Brushes.Blue;
            rr3.RadiusX = rr3.RadiusY = 5;
            rr3.StrokeThickness = 2;
            g.Children.Add(rr3);

            if (AllowCloseButton)
            {
                // Added after the rectangles so it draws above them and receives clicks.
                g.Children.Add(closeButton);
            }
            
            if (AllowMouseHandlers)
            {
                border.MouseMove += border_MouseMove;
                border.MouseEnter += border_MouseEnter;
                border.MouseLeave += border_MouseLeave;
                border.MouseDown += border_MouseDown;
                border.MouseUp += border_MouseUp;
            }
            border.Opacity = 0;

            return border;
        }

        /// <summary>
        /// Hides the bound instrument through InstrumentIsVisible and fades the border. It does
        /// nothing after the element-only Bind, and exceptions are caught and dropped.
        /// </summary>
        void closeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (boundInstrument != null)
                {
                    FadeBorder();
                    boundInstrument.InstrumentIsVisible = false;
                }
            }
            catch { }
        }

        void border_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            border.ReleaseMouseCapture();
            // Bounds are exclusive here, unlike the drag checks. Mouse down sets Final's size to 0,
            // so a click without a drag does not apply it.
            if (Final.Width > MinSize && Final.Width < MaxSize &&
                Final.Height > MinSize && Final.Height < MaxSize)
            {
                // Applies the final bounds through WPF properties, so the element's size bindings
                // follow the native preview set during the drag.
                Left = Final.Left; Top = Final.Top;
                Width = Final.Width; Height = Final.Height;
            }
            // The element hidden during the drag preview is shown again whether or not a new size
            // was applied.
            this.InvalidateArrange();
            this.Cursor = System.Windows.Input.Cursors.Arrow;
            boundElement.Visibility = System.Windows.Visibility.Visible;

        }

        enum  BorderSide { Left, Top, Right, Bottom};
        /// <summary>
        /// Picks the window edge nearest the point by sorting the four distances and taking the
        /// smallest. An equal distance throws on Add and is dropped, so ties go to the side added
        /// first: Left, Right, Top, Bottom. In a 200 by 100 window, point (20,50) gives distances
        /// 20, 180, 50 and 50, and returns Left.
        /// </summary>
        private BorderSide GetBorderSide(Point mp)
        {
            double left = mp.X;
            double top = mp.Y;
            double right = this.ActualWidth - mp.X;
            double bottom = this.ActualHeight - mp.Y;
            var d = new SortedDictionary<double, BorderSide>();

            try { d.Add(left, BorderSide.Left); } catch(ArgumentException) {  }
            try {d.Add(right, BorderSide.Right);} catch (ArgumentException) { }
            try {d.Add(top, BorderSide.Top); } catch (ArgumentException) { }
            try {d.Add(bottom, BorderSide.Bottom);} catch (ArgumentException) { }
            return d.First().Value;
        }

        void border_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marks the press handled so that handlers further along the route which respect
            // Handled do not process it.
            e.Handled = true;
            startPoint =  WinUtil.MouseCoord();

            Original.Width = ActualWidth;
            Original.Height = ActualHeight;
            Final.X = Original.X = Left;
            Final.Y = Original.Y = Top;
            Final.Width = Final.Height = 0;
            // The resize grows and shrinks symmetrically around this centre.
            centerPosition = new Point(Left + ActualWidth / 2, Top + ActualHeight / 2);
            border.CaptureMouse();
            // The resize cursor comes from a TextBlock resource named CursorResize.
            Cursor = ((TextBlock)Resources["CursorResize"]).Cursor;

        }
        /// <summary>
        /// A single animation is reused; FadeBorder resets From to the current opacity each time.
        /// </summary>
        DoubleAnimation borderFade = new DoubleAnimation();

        void FadeBorder()
        {
            // A border that is already transparent is not animated.
            if (border.Opacity > 0)
            {
                borderFade.From = border.Opacity;
                borderFade.To = 0;
                borderFade.Duration = new Duration(TimeSpan.FromMilliseconds(1000));
                border.BeginAnimation(UIElement.OpacityProperty, borderFade);
            }
        }


        void SolidBorder()
        {
            // Removing the running animation lets the local value of 1 take effect, since an
            // active animation overrides local values.
            border.BeginAnimation(UIElement.OpacityProperty, null);
            border.Opacity = 1;
        }


        void element_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Sets the border fully opaque and then starts it fading over one second.
            SolidBorder();
            FadeBorder();
         
        }

        void element_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            FadeBorder();
        }

        void border_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            FadeBorder();
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        void border_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            SolidBorder();
            this.Cursor = ((TextBlock)Resources["CursorResize"]).Cursor;
        }

        /// <summary>
        /// While the left button is down, resizes about centerPosition and keeps Original's aspect
        /// ratio. The cursor offset is taken along the axis of the nearest edge, the other axis is
        /// derived from it, and the window becomes twice the offset in each dimension. With aspect
        /// 2, nearest edge Right and offset (100,30), my becomes 50, giving a 200 by 100 window.
        /// The preview is stored in Final for mouse up to apply.
        /// </summary>
        void border_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            SolidBorder();
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                
                int ix = (int)(Original.Left);
                int iy = (int)(Original.Top);
                int ix2 = (int)(Original.Width);
                int iy2 = (int)(Original.Height);
                double aspect = Original.Width / Original.Height;
                Point newMp = WinUtil.MouseCoord();
                Vector newV = newMp - centerPosition;
                double mx = newV.X;
                double my = newV.Y;
                // A cursor exactly on the centre gives no direction to scale from.
                if (mx == 0.0 && my == 0.0) return;
                // The edge is chosen from the window-relative position, while the offset uses
                // screen coordinates.
                BorderSide bs = GetBorderSide(e.GetPosition(this));

                if (bs == BorderSide.Left || bs == BorderSide.Right)
                {
                    my = (mx/aspect) * Math.Sign(my/mx);
                }
                else
                {
                    mx = my * aspect * Math.Sign(my / mx);
                }

                // Together with the sign terms above, these flips leave both offsets positive for
                // a cursor off both axes, so centre minus offset gives the top-left corner.
                if (newMp.X < centerPosition.X) mx *= -1.0;
                if (newMp.Y < centerPosition.Y) my *= -1.0;

                ix = (int)(centerPosition.X - mx);
                iy = (int)(centerPosition.Y - my);
                ix2 = (int)(2.0 * Math.Abs(mx));
                iy2 = (int)(2.0 * Math.Abs(my));

                // A size out of range leaves the previous preview and Final unchanged.
                if (ix2 < MinSize || iy2 < MinSize) return;
                if (ix2 > MaxSize || iy2 > MaxSize) return;
                Final.Width = ix2;
                Final.Height = iy2;
                Final.X = ix;
                Final.Y = iy;

                // convert what we have computed so far from wpf coordinates to device units.
                //

                ix = (int)( ix / ScreenEnumerator.DPIfactorX);
                iy = (int)( iy / ScreenEnumerator.DPIfactorY);
                ix2 = (int)( ix2 / ScreenEnumerator.DPIfactorX);
                iy2 = (int)( iy2/ ScreenEnumerator.DPIfactorY);


                // Moves the native window directly, in device units. Left, Top, Width and Height
                // stay unchanged until mouse up applies Final.
                WinUtil.SetWindowPos((PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource).Handle,
                                WinUtil.HWND_TOPMOST, ix, iy, ix2, iy2,  64);

                // The element stays hidden until border_MouseUp shows it.
                boundElement.Visibility = Visibility.Hidden;

                return;
            }

           

        }

        /// <summary>
        /// Hosts the instrument itself as the element, with a close button.
        /// </summary>
        public void Bind(InstrumentBase instrument)
        {
            this.boundInstrument = instrument;
            Bind(instrument, true);
        }

        /// <summary>
        /// Hosts the Viewbox but keeps the instrument for the close button; the double-click
        /// opacity toggle then dims the Viewbox's child.
        /// </summary>
        public void Bind(InstrumentBase instrument, System.Windows.Controls.Viewbox vb)
        {
            this.boundInstrument = instrument;
            Bind(vb, true);
        }

        /// <summary>
        /// Replaces Content with a grid in which the border overlays the element. It binds the
        /// element's Width and Height to the window's, so resizing the window resizes the element.
        /// </summary>
        public void Bind(FrameworkElement element, bool allowCloseButton = true)
        {
            this.SnapsToDevicePixels = true;
            
            Grid p = new Grid();   
            boundElement = element;
            // The element is added before the border, so the border draws on top and receives edge
            // input.
            p.Children.Add(element);   
            p.Children.Add(MakeBorder(allowCloseButton));
            if (AllowMouseHandlers)
            {
                element.MouseEnter += element_MouseEnter;
            }

            this.Content = p;
            Binding bindW = new Binding();
            bindW.Source = this;
            bindW.Path = new PropertyPath("Width");
            element.SetBinding(WidthProperty, bindW);
            Binding bindH = new Binding();
            bindH.Source = this;
            bindH.Path = new PropertyPath("Height");
            element.SetBinding(HeightProperty, bindH);

        }


        /// <summary>
        /// A double-click with the right button held sets the opacity to 1.0 if it is anything
        /// else, or to 0.4 if it is 1.0. For a Viewbox, the child is changed rather than the box.
        /// </summary>
        private void Window_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (boundElement == null) return;

            if (e.RightButton == MouseButtonState.Pressed && AllowTransparent)
            {
                UIElement target = boundElement;
                if (boundElement.GetType() == typeof(Viewbox))
                    target = ((Viewbox)target).Child;
                if (target.Opacity != 1.0)
                {
                    target.Opacity = 1.0;
                }
                else
                {
                    target.Opacity = 0.4;
                }
            }
        }


 

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowInteropHelper wndHelper = new WindowInteropHelper(this);

            // Reads the extended style, adds the tool-window bit and writes it back, so the other
            // style bits are kept.
            int exStyle = (int)GetWindowLong(wndHelper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE);

            exStyle |= (int)ExtendedWindowStyles.WS_EX_TOOLWINDOW;
            SetWindowLong(wndHelper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE, (IntPtr)exStyle);
        }


        /// <summary>
        /// Uses SetWindowLong in a 32-bit process and SetWindowLongPtr in a 64-bit one. A zero
        /// result is also a valid previous value, so the last error is cleared first and a
        /// Win32Exception is thrown only when zero comes with a non-zero error.
        /// </summary>
        public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {

            int error = 0;
            IntPtr result = IntPtr.Zero;
            // Win32 SetWindowLong doesn't clear error on success
            SetLastError(0);

            if (IntPtr.Size == 4)
            {
                // use SetWindowLong
                Int32 tempResult = IntSetWindowLong(hWnd, nIndex, IntPtrToInt32(dwNewLong));
                error = Marshal.GetLastWin32Error();
                result = new IntPtr(tempResult);
            }
            else
            {
                // use SetWindowLongPtr
                result = IntSetWindowLongPtr(hWnd, nIndex, dwNewLong);
                error = Marshal.GetLastWin32Error();
            }

            if ((result == IntPtr.Zero) && (error != 0))
            {
                throw new System.ComponentModel.Win32Exception(error);
            }

            return result;
        }

        private static int IntPtrToInt32(IntPtr intPtr)
        {
            // Widens to Int64 and then narrows; it is used only in the 32-bit branch.
            return (int)intPtr.ToInt64();
        }
 }
}
