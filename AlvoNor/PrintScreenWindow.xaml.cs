/*
 * Shows a full-screen dialog where the user drags a rectangle over the primary screen, then saves
 * that screen region as a PNG under the user's AppData folder and exposes the file path. The
 * constructor sizes the window to the primary screen, creates the folder and, in pen-camera mode,
 * calls Ocr.CaptureScreen. The mouse handlers size TopBorder, LeftBorder and CenterBorder to
 * describe the selection, move the crosshair lines and place OptionPanel near the release point.
 * OK starts a one-shot timer whose tick copies and saves the region and closes with true; Cancel,
 * Escape and right-click close with false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Drawing;


namespace AlvoNor
{
    /// <summary>
    /// Interaction logic for PrintScreenWindow.xaml
    /// </summary>
    /// 
    public partial class PrintScreenWindow : Window
    {
        /// <summary>
        /// Stays null until the timer tick saves a capture; CaptureScreenImagePath and
        /// GetBitmapSource read it.
        /// </summary>
        public string _CaptureScreenImagePath = null;

        /// <summary>
        /// Win32 SetWindowPos values; passing HWND_TOPMOST (-1) as the insert-after handle lifts
        /// the window above all non-topmost windows.
        /// </summary>
        public const int HWND_TOPMOST= -1;
        public const int SWP_NOSIZE = 0x0001;
        public const int SWP_NOMOVE = 0x0002;
        public const int SWP_NOZORDER = 0x0004;
        public const int SWP_NOACTIVATE = 0x0010;
        public const int SWP_SHOWWINDOW = 0x0040;
        public const int SWP_HIDEWINDOW = 0x0080;
        public const int SWP_DRAWFRAME = 0x0020;
        public static IntPtr HWND_BROADCAST = new IntPtr(0xffff);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter,
            int X, int Y, int cx, int cy, int uFlags);

        public string CaptureScreenImagePath
        {
            get { return _CaptureScreenImagePath;  }
        }

        /// <summary>
        /// Turns a WPF Window into its HWND through WindowInteropHelper; the handle is IntPtr.Zero
        /// until the window's native source exists.
        /// </summary>
        public static bool SetWindowPos(Window window, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags)
        {
            WindowInteropHelper wndHelper = new WindowInteropHelper(window);
            return SetWindowPos(wndHelper.Handle, hWndInsertAfter, X, Y, cx, cy, uFlags);
        }

        public static void SetTopMost(IntPtr hWnd)
        {
            // SWP_NOSIZE and SWP_NOMOVE make the call ignore the zero position and size, so only
            // the z-order changes.
            SetWindowPos(hWnd, (IntPtr)HWND_TOPMOST, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE);
        }
        /// <summary>
        /// When true, the constructor calls Ocr.CaptureScreen and the capture tick calls
        /// Ocr.StartRecog.
        /// </summary>
        private bool bPenCamera = true;
        public PrintScreenWindow(bool IsPenCamera = false)
        {
            InitializeComponent();
            bPenCamera = IsPenCamera;
            // TargetFolder is a static field, so it is already initialised here even though it is
            // declared further down.
            if (!System.IO.Directory.Exists(TargetFolder))
                System.IO.Directory.CreateDirectory(TargetFolder);

            this.Top = 0;
            this.Left = 0;
            // These are device-independent units for the primary screen only; the capture tick
            // scales them to pixels with the Util ratios.
            this.Width = SystemParameters.PrimaryScreenWidth;
            this.Height = SystemParameters.PrimaryScreenHeight;
            if (bPenCamera)
                Ocr.CaptureScreen();
        }
        /// <summary>
        /// Deletes each file directly inside TargetFolder, not subfolders; the first exception ends
        /// the loop, leaving later files in place, and its message goes to the console.
        /// </summary>
        public static void RemoveTempFile()
        {
            try
            {
                if (System.IO.Directory.Exists(TargetFolder))
                {
                    string[] files = System.IO.Directory.GetFiles(TargetFolder);
                    foreach (string FilePath in files)
                        System.IO.File.Delete(FilePath);
                }
            }
            catch (Exception ex)
            {
              System.Console.WriteLine(ex.Message);
            }
        }
        private static string TargetFolder = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\SollaNo\AlvoNor";
        public System.Windows.Media.Imaging.BitmapSource GetBitmapSource()
        {
            // Needs a saved capture first; with a null path the Uri constructor throws
            // ArgumentNullException.
            return new System.Windows.Media.Imaging.BitmapImage(new Uri(CaptureScreenImagePath));
        }
        private string FindAvailableFilePath(string folder)
        {
            string szPath = null;
            do
            {
                // "hh" is the 12-hour clock, so 14:05:09 gives "_020509"; the loop keeps
                // rebuilding the name until no such file exists, which can last until the clock
                // reaches the next second.
                szPath = folder + @"\ScreenShot_" + DateTime.Now.ToString("yyyyMMdd_hhmmss") + ".png";
            } while (System.IO.File.Exists(szPath));
            return szPath;
        }
        /// <summary>
        /// The drag anchor in window units, truncated to whole numbers.
        /// </summary>
        private System.Drawing.Point mouseDownPos;
        /// <summary>
        /// True only between left-button down and up; MouseMove resizes the selection and
        /// MouseLeftButtonUp finishes it only while it is set.
        /// </summary>
        private bool bIsMouseDown = false;
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseDownPos.X = (int)e.GetPosition(this).X;
            mouseDownPos.Y = (int)e.GetPosition(this).Y;
            WindowInteropHelper wih = new WindowInteropHelper(this);
            // Capturing the mouse keeps move and button-up events coming to this window even if
            // the pointer leaves it.
            System.Windows.Input.Mouse.Capture(this);
            // Hiding the panel also lets MouseMove move the crosshair lines again.
            OptionPanel.Visibility = Visibility.Collapsed;
            
            SetTopMost(wih.Handle);

            // Starts the selection as an empty rectangle whose top and left edges sit at the press
            // point.
            CenterBorder.Width = 0;
            CenterBorder.Height = 0;
            TopBorder.Height = mouseDownPos.Y;
            LeftBorder.Width = mouseDownPos.X;
            e.Handled = true;
            bIsMouseDown = true;
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            System.Windows.Point Point = e.GetPosition(this);
            // Signed offsets from the anchor; their signs tell which side of the anchor the
            // pointer is on.
            int cX = (int)(Point.X - mouseDownPos.X);
            int cY = (int)(Point.Y - mouseDownPos.Y);
            // The crosshair follows the pointer only while OptionPanel is hidden, so it freezes
            // once a selection is finished.
            if (OptionPanel.Visibility != Visibility.Visible)
            {
                // Above or left of the anchor the line is drawn one unit before the pointer, e.g.
                // pointer Y 200 over anchor Y 300 gives a top margin of 199.
                if (cY > 0)
                {
                    HorizontalLine.Margin = new Thickness(0, Point.Y, 0, 0);
                }
                else
                {
                    HorizontalLine.Margin = new Thickness(0, Point.Y - 1, 0, 0);
                }
                if (cX > 0)
                {
                    VerticalLine.Margin = new Thickness(Point.X, 0, 0, 0);
                }
                else
                {
                    VerticalLine.Margin = new Thickness(Point.X - 1, 0, 0, 0);
                }

            }


            if (bIsMouseDown)
            {
              
                // The left edge is the smaller of anchor and pointer X: anchor 400 with pointer
                // 250 gives LeftBorder 250 and width 150; pointer 500 gives LeftBorder 400 and
                // width 100.
                if (cX < 0)
                {
                    LeftBorder.Width = Point.X;
                }
                else
                {
                    LeftBorder.Width = mouseDownPos.X;
                }

                if (cY < 0)
                {
                    TopBorder.Height = Point.Y;
                }
                else
                {
                    TopBorder.Height = mouseDownPos.Y;
                }
                CenterBorder.Width = Math.Abs(cX);
                CenterBorder.Height = Math.Abs(cY);
                e.Handled = true;
            }



        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (bIsMouseDown)
            {
                //判断选项板位置
                OptionPanel.UpdateLayout();
                // OptionPanel.UpdateLayout above runs before the panel's Width and Height are used
                // in the placement below.
                System.Windows.Point Point = e.GetPosition(this);
                // The drag direction picks a preferred panel spot, with fallbacks when it would
                // leave the screen; for an up-left drag the panel goes above the release point if
                // Point.Y exceeds 15 plus its height, else to its left, else 15 units below-right.
                if (Point.X < mouseDownPos.X && Point.Y < mouseDownPos.Y)//鼠标从右下角往左上角拖动
                {
                    if (Point.Y > defaultMargin + OptionPanel.Height)
                    {
                        OptionPanel.Margin = new Thickness(Point.X, Point.Y - defaultMargin - OptionPanel.Height, 0, 0);
                    }
                    else if (Point.X > defaultMargin + OptionPanel.Width)
                    {
                        OptionPanel.Margin = new Thickness(Point.X - defaultMargin - OptionPanel.Width, Point.Y, 0, 0);
                    }
                    else
                    {
                        OptionPanel.Margin = new Thickness(Point.X + defaultMargin, Point.Y + defaultMargin, 0, 0);
                    }
                }
                else if (Point.X < mouseDownPos.X)//鼠标从右上往左下拖动
                {
                    // Down-left: below the release point if it fits within the screen height, else
                    // above-left, else above-right.
                    if (Point.Y + defaultMargin + OptionPanel.Height < SystemParameters.PrimaryScreenHeight)
                    {
                        OptionPanel.Margin = new Thickness(Point.X, Point.Y + defaultMargin, 0, 0);
                    }
                    else if (Point.X > defaultMargin + OptionPanel.Width)
                    {
                        OptionPanel.Margin = new Thickness(Point.X - defaultMargin - OptionPanel.Width, Point.Y - defaultMargin - OptionPanel.Height, 0, 0);
                    }
                    else
                    {
                        OptionPanel.Margin = new Thickness(Point.X + defaultMargin, Point.Y - defaultMargin - OptionPanel.Height, 0, 0);
                    }
                }
                else if (Point.Y < mouseDownPos.Y)//鼠标从左下往右上角拖动
                {
                    // Up-right: above, with its right edge at the release X, else to the right,
                    // else below-left.
                    if (Point.Y > defaultMargin + OptionPanel.Height)
                    {
                        OptionPanel.Margin = new Thickness(Point.X - OptionPanel.Width, Point.Y - defaultMargin - OptionPanel.Height, 0, 0);
                    }
                    else if (Point.X + defaultMargin + OptionPanel.Width < SystemParameters.PrimaryScreenWidth)
                    {
                        OptionPanel.Margin = new Thickness(Point.X + defaultMargin, Point.Y, 0, 0);
                    }
                    else
                    {
                        OptionPanel.Margin = new Thickness(Point.X - defaultMargin - OptionPanel.Width, Point.Y + defaultMargin, 0, 0);
                    }
                }
                else//鼠标从左上往右下角拖动
                {
                    // Down-right; a release exactly at the anchor also lands here, since each
                    // earlier test is strict.
                    if (Point.Y + defaultMargin + OptionPanel.Height < SystemParameters.PrimaryScreenHeight)
                    {
                        OptionPanel.Margin = new Thickness(Point.X - OptionPanel.Width, Point.Y + defaultMargin, 0, 0);
                    }
                    else if (Point.X + defaultMargin + OptionPanel.Width < SystemParameters.PrimaryScreenWidth)
                    {
                        OptionPanel.Margin = new Thickness(Point.X + defaultMargin, Point.Y - OptionPanel.Height, 0, 0);
                    }
                    else
                    {
                        OptionPanel.Margin = new Thickness(Point.X - defaultMargin - OptionPanel.Width, Point.Y - defaultMargin - OptionPanel.Height, 0, 0);
                    }
                }
                bIsMouseDown = false;
                System.Windows.Input.Mouse.Capture(null);
                
                int cX = (int)(Point.X - mouseDownPos.X);
                int cY = (int)(Point.Y - mouseDownPos.Y);
                // Repeats the MouseMove crosshair rule because the panel becomes visible next,
                // after which MouseMove no longer moves the lines.
                if (cY > 0)
                {
                    HorizontalLine.Margin = new Thickness(0, Point.Y, 0, 0);
                }
                else
                {
                    HorizontalLine.Margin = new Thickness(0, Point.Y - 1, 0, 0);
                }
                if (cX > 0)
                {
                    VerticalLine.Margin = new Thickness(Point.X, 0, 0, 0);
                }
                else
                {
                    VerticalLine.Margin = new Thickness(Point.X - 1, 0, 0, 0);
                }
                OptionPanel.Visibility = Visibility.Visible;
                // 截图对应的识别座标
                RealRecogPtX = (short)((mouseDownPos.X + Point.X) / 2);
                RealRecogPtY = (short)((mouseDownPos.Y + Point.Y) / 2);
                e.Handled = true;
            }
        }
        //save the recog position;
        short RealRecogPtX = 0;
        short RealRecogPtY = 0;
        /// <summary>
        /// Gap in window units between the release point and OptionPanel.
        /// </summary>
        private const int defaultMargin = 15;
        System.Windows.Threading.DispatcherTimer delayCaptureTimer = null;
        /// <summary>
        /// Hiding the panel and making the window transparent keeps the dialog out of the copied
        /// pixels; the capture waits for a 50 ms tick so the window can be redrawn first.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.OptionPanel.Visibility = System.Windows.Visibility.Collapsed;
            this.Opacity = 0;
            delayCaptureTimer = new System.Windows.Threading.DispatcherTimer();
            delayCaptureTimer.Tick += delayCaptureTimer_Tick;
            delayCaptureTimer.Interval = TimeSpan.FromMilliseconds(50);
            delayCaptureTimer.IsEnabled = true;
        }

        void delayCaptureTimer_Tick(object sender, EventArgs e)
        {
            // Disabling first makes the tick run only once.
            delayCaptureTimer.IsEnabled = false;
            // Border sizes are WPF units and are scaled by the Util ratios before use as pixel
            // sizes. A click without a drag leaves CenterBorder at 0 by 0; a Bitmap with a zero
            // dimension would throw, so such a selection cancels the dialog as Cancel does.
            int captureWidth = (int)(CenterBorder.Width * Util.dpiXRatio);
            int captureHeight = (int)(CenterBorder.Height * Util.dpiYRatio);
            if (captureWidth <= 0 || captureHeight <= 0)
            {
                this.DialogResult = false;
                return;
            }
            Bitmap bmp = new Bitmap(captureWidth, captureHeight);
            System.Drawing.Graphics memoryGraphics = System.Drawing.Graphics.FromImage(bmp);
            // The source corner is the selection's top-left scaled to pixels, e.g. LeftBorder 100
            // at a ratio of 1.5 starts at pixel 150; it is copied to the bitmap's origin.
            memoryGraphics.CopyFromScreen(new System.Drawing.Point((int)(LeftBorder.Width * Util.dpiXRatio), (int)(TopBorder.Height * Util.dpiYRatio)), new System.Drawing.Point(0, 0),
                new System.Drawing.Size(captureWidth, captureHeight));
            memoryGraphics.Dispose();
            // The path is assigned only here, so CaptureScreenImagePath stays null unless a
            // capture reaches this point.
            this._CaptureScreenImagePath = FindAvailableFilePath(TargetFolder);
            bmp.Save(_CaptureScreenImagePath, System.Drawing.Imaging.ImageFormat.Png);
            bmp.Dispose();
            if (bPenCamera)
            {
                // Any exception from StartRecog is discarded and the dialog still closes with
                // true.
                try
                {
                    Ocr.StartRecog(RealRecogPtX, RealRecogPtY); // Start Recog
                }
                catch (Exception)
                {
                }
                this.OptionPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.Opacity = 0;
            }
            // Setting DialogResult closes a window opened with ShowDialog, which then returns this
            // value; outside ShowDialog the setter throws InvalidOperationException.
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling leaves _CaptureScreenImagePath untouched.
            this.DialogResult = false;
        }

        /// <summary>
        /// Escape closes the dialog with false, whether or not a selection was made.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.DialogResult = false;
            }
        }

        /// <summary>
        /// A right-button release anywhere on the window cancels the dialog the same way.
        /// </summary>
        private void Window_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
