/*
 * Implements a window whose caption buttons and title bar come from its control template. Once it
 * is loaded, it finds the template parts PART_Close, PART_Minimise, PART_Restore and PART_Title
 * and wires their mouse events to Close, minimize, maximize/restore and DragMove. The Loaded
 * handler and the ResizeMode setter apply the same rules for collapsing the minimise and restore
 * parts. A Win32 message hook answers the maximize-size query so that a maximized window fits the
 * work area of its monitor. It also raises PropertyChanged and exposes a TitleCustom element for
 * the template.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Interop;
using System.Linq.Expressions;
using ValvaRex.Validation;

namespace ObvoTia.Controls
{
    /// <summary>
    /// The attribute advertises a TitleCustom part to template authors; the code itself looks up
    /// only the PART_ names in this_Loaded.
    /// </summary>
    [TemplatePart(Name = "TitleCustom", Type = typeof(UIElement))]
    public class CysavelWindow : Window, INotifyPropertyChanged
    {
        //============================================
        //#Constructors
        //============================================
        public CysavelWindow()
        {
            // Centers on the screen unless a caller changes WindowStartupLocation before the
            // window is shown.
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            // Template parts are looked up in Loaded because the control template has been applied
            // by then, so FindName can resolve them.
            this.Loaded += new RoutedEventHandler(this_Loaded);
        }
    
        //============================================
        //#Events
        //============================================
        private void CysavelWindow_SourceInitialized(object sender, EventArgs e)
        {
            // The HWND exists from SourceInitialized onward, which is why the hook is installed in
            // this handler and not in the constructor.
            IntPtr handle = (new System.Windows.Interop.WindowInteropHelper(this)).Handle;
            // Adding the hook routes the window's native messages through WindowProc.
            System.Windows.Interop.HwndSource.FromHwnd(handle).AddHook(new System.Windows.Interop.HwndSourceHook(WindowProc));
        }

        //============================================
        //#WIN32 API
        //============================================
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            /// <summary>
            /// Sequential int fields match the native POINT layout used inside MINMAXINFO.
            /// </summary>
            public int x;
            public int y;

            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            /// <summary>
            /// GetMonitorInfo reads cbSize to learn which structure it was given, so the field is
            /// filled with the marshalled size up front; MONITORINFO is a class, so the API writes
            /// into this same object.
            /// </summary>
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags = 0;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            /// <summary>
            /// All-zero rectangle; ToString compares against it.
            /// </summary>
            public static readonly RECT Empty = new RECT();

            public int Width
            {
                // Example: left 0 and right 1920 give 1920.
                get => Math.Abs(right - left);
                            }

            public int Height
            {
                // Example: top 0 and bottom 1040 give 1040; unlike Width, a bottom above top
                // yields a negative value.
                get => bottom - top;
                            }

            public int left;
            public int top;
            public int right;
            public int bottom;


            public RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            public RECT(RECT rcSrc)
            {
                this.left = rcSrc.left;
                this.top = rcSrc.top;
                this.right = rcSrc.right;
                this.bottom = rcSrc.bottom;
            }

            public bool IsEmpty
            {
                get
                {
                    // True for zero or negative width or height, e.g. left 10 and right 10.
                    return left >= right || top >= bottom;
                }
            }
            public override string ToString()
            {
                if (this == Empty)
                {
                    return "RECT {Empty}";
                }
                return "RECT { left : " + left + " / top : " + top + " / right : " + right + " / bottom : " + bottom + " }";
            }

            public override bool Equals(object obj)
            {
                if (!(obj is RECT))
                {
                    return false;
                }
                return (this == (RECT)obj);
            }

            public override int GetHashCode()
            {
                // Sums the four fields, so rectangles with equal coordinates always get the same
                // hash.
                return left.GetHashCode() + top.GetHashCode() + right.GetHashCode() + bottom.GetHashCode();
            }


            public static bool operator ==(RECT rect1, RECT rect2)
            {
                // Compares field by field; Equals and ToString rely on this operator.
                return (rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom);
            }

            public static bool operator !=(RECT rect1, RECT rect2)
            {
                return !(rect1 == rect2);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            /// <summary>
            /// The five POINT fields must stay in this order to match the native layout that
            /// PtrToStructure and StructureToPtr copy.
            /// </summary>
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        };

        /// <summary>
        /// Fills the MONITORINFO passed in with the monitor's full rectangle and work-area
        /// rectangle.
        /// </summary>
        [DllImport("user32")]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

        /// <summary>
        /// Returns a monitor handle for the window; the flags decide which monitor is chosen when
        /// the window is not on any of them.
        /// </summary>
        [DllImport("User32")]
        internal static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        private IntPtr WindowProc(
              IntPtr hwnd,
              int msg,
              IntPtr wParam,
              IntPtr lParam,
              ref bool handled)
        {
            switch (msg)
            {
                // 0x0024 is WM_GETMINMAXINFO, which asks the window for its maximized size and
                // position and its tracking limits.
                case 0x0024:
                    WmGetMinMaxInfo(hwnd, lParam);
                    break;
            }

            // handled stays false, so the message still goes on to default processing with the
            // edited MINMAXINFO.
            return (IntPtr)0;
        }

        private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            // Copies the native structure out of lParam into a managed value; edits reach Windows
            // only through the write-back at the end.
            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

            // Adjust the maximized size and position to fit the work area of the correct monitor
            int MONITOR_DEFAULTTONEAREST = 0x00000002;
            // With the nearest-monitor flag, the call picks the monitor closest to the window
            // instead of failing when the window is off screen.
            IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);

            if (monitor != IntPtr.Zero)
            {
                MONITORINFO monitorInfo = new MONITORINFO();
                GetMonitorInfo(monitor, monitorInfo);
                RECT rcWorkArea = monitorInfo.rcWork;
                RECT rcMonitorArea = monitorInfo.rcMonitor;
                // ptMaxPosition is relative to the monitor, so it takes the work area's offset
                // from the monitor's origin; e.g. a 40-pixel taskbar on the left gives work left
                // 40 and monitor left 0, so x is 40.
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                // The size limits go into the WPF MaxHeight and MaxWidth properties, taken as
                // work-area pixel counts, instead of into ptMaxSize.
                this.MaxHeight = rcWorkArea.Height;
                this.MaxWidth = rcWorkArea.Width;
            }

            // Writes the edited structure back into lParam so Windows sees the new maximized
            // position.
            Marshal.StructureToPtr(mmi, lParam, true);
        }


        //============================================
        //#EVENTS
        //============================================
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            // Each part is optional, but PART_Close, PART_Minimise and PART_Restore must be Canvas
            // elements if present, or these casts throw InvalidCastException.
            Canvas closeCanvas = (Canvas)this.Template.FindName("PART_Close", this);
            if (closeCanvas != null)
            {
                closeCanvas.MouseLeftButtonUp += new MouseButtonEventHandler(closeCanvas_MouseLeftButtonUp);
            }
            Canvas minimiseCanvas = (Canvas)this.Template.FindName("PART_Minimise", this);
            if (minimiseCanvas != null)
            {
                // Minimise is hidden only for NoResize, and its handler is attached either way.
                if (this.ResizeMode == System.Windows.ResizeMode.NoResize)
                {
                    minimiseCanvas.Visibility = Visibility.Collapsed;
                }
                minimiseCanvas.MouseLeftButtonUp += new MouseButtonEventHandler(minimiseCanvas_MouseLeftButtonUp);
            }
            Canvas restoreCanvas = (Canvas)this.Template.FindName("PART_Restore", this);
            if (restoreCanvas != null)
            {
                // Restore is hidden for NoResize and CanMinimize, the two modes that do not allow
                // maximizing.
                if (this.ResizeMode == System.Windows.ResizeMode.NoResize || this.ResizeMode == System.Windows.ResizeMode.CanMinimize)
                {
                    restoreCanvas.Visibility = Visibility.Collapsed;
                }
                restoreCanvas.MouseLeftButtonUp += new MouseButtonEventHandler(restoreCanvas_MouseLeftButtonUp);
            }
            FrameworkElement title = (FrameworkElement)this.Template.FindName("PART_Title", this);
            if (title != null)
            {
                // The button-down event is used because DragMove needs the left button held and
                // throws otherwise.
                title.MouseLeftButtonDown += new MouseButtonEventHandler(title_MouseLeftButtonDown);
            }
        }
        /// <summary>
        /// This hides Window.ResizeMode rather than overriding it, so only assignments through a
        /// CysavelWindow-typed reference run this setter. It reapplies the hiding rules from
        /// this_Loaded to the current template.
        /// </summary>
        public new ResizeMode ResizeMode
        {
            get
            {
                return base.ResizeMode;
            }
            set
            {
                // The base value is set first because the checks below read it back through this
                // property.
                base.ResizeMode = value;
                Canvas restoreCanvas = (Canvas)this.Template.FindName("PART_Restore", this);
                if (restoreCanvas != null)
                {
                    // Same rule as in this_Loaded; these checks only ever collapse, so a part
                    // hidden earlier stays collapsed after a change to a wider mode.
                    if (this.ResizeMode == System.Windows.ResizeMode.NoResize || this.ResizeMode == System.Windows.ResizeMode.CanMinimize)
                    {
                        restoreCanvas.Visibility = Visibility.Collapsed;
                    }
                }
                Canvas minimiseCanvas = (Canvas)this.Template.FindName("PART_Minimise", this);
                if (minimiseCanvas != null)
                {
                    if (this.ResizeMode == System.Windows.ResizeMode.NoResize)
                    {
                        minimiseCanvas.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        private void restoreCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Toggles: Normal becomes Maximized, while Maximized or Minimized becomes Normal.
            WindowState = WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;
        }

        private void minimiseCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void closeCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        public static readonly DependencyProperty TitleCustomProperty =
          DependencyProperty.Register("TitleCustom", typeof(UIElement), typeof(CysavelWindow), new PropertyMetadata(null));
        

        /// <summary>
        /// XAML and bindings use TitleCustomProperty directly, so they skip any logic added to
        /// these accessors.
        /// </summary>
        public UIElement TitleCustom
        {
            get
            {
              return (UIElement) this.GetValue(TitleCustomProperty);
            }
            set
            {
              this.SetValue(TitleCustomProperty, value); 
            }
        }

        //============================================
        //#PROPERTY CHANGE NOTIFICATIONS
        //============================================

        public virtual event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the event field is null and nothing is raised.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises the PropertyChanged event for the property specified in the expression.
        /// </summary>
        /// <typeparam name="P">Property type.</typeparam>
        /// <param name="propertyExpression">Expression identifying the property.</param>
        protected void RaisePropertyChanged<P>(Expression<Func<P>> propertyExpression)
        {
            // Raises the event through the string overload, using the name that
            // BaseValidate.GetPropertyName returns for the expression.
            this.RaisePropertyChanged(BaseValidate.GetPropertyName(propertyExpression));
        }

       



    }
}
