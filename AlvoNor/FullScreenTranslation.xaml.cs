/*
 * Shows a borderless-style window over the whole primary screen where the user drags a rectangle
 * with the left mouse button. On press, Ocr.CaptureScreen saves a screenshot to the file Ocr later
 * reads. While the mouse moves, the border elements are resized to draw the selection. On release,
 * the centre of the rectangle is scaled to device pixels and passed to Ocr.StartRecog on a
 * BackgroundWorker, and the result list goes to the caller's delegate on the UI thread. A right
 * click or Escape sends a registered message to the owner window and then closes, and the keyboard
 * hook set in Window_Loaded is removed in Window_Closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace AlvoNor
{
    /// <summary>
    /// FullScreenTranslation.xaml 的互動邏輯
    /// </summary>
    public partial class FullScreenTranslation : Window
    {
        //resulting point to be in sampling pixel unit.
        private Int16 RealRecogPtX;
        /// <summary>
        /// The recognition point in device pixels. It is written on the UI thread just before the
        /// worker starts and read by RecogWorker_DoWork on the worker thread.
        /// </summary>
        private Int16 RealRecogPtY;
        /// <summary>
        /// Gates MouseMove and MouseLeftButtonUp, so a release without a press in this window
        /// starts no recognition.
        /// </summary>
        private bool bIsMouseDown;
        /// <summary>
        /// The owner window: it is activated on each press and receives UDM_CLOSEWINDOW_MSG when
        /// this window closes.
        /// </summary>
        private Window MainAP;
        LowLevelKeyboardListener _listener;
        /// <summary>
        /// The id RegisterWindowMessage returns for Msg_CloseWindow; any window registering the
        /// same string gets the same id.
        /// </summary>
        public UInt32 UDM_CLOSEWINDOW_MSG;
        private const string Msg_CloseWindow = "PenCamera_CloseFullWindow";

        /// <summary>
        /// Press position in WPF units relative to this window; it is only scaled by the DPI ratios
        /// at release.
        /// </summary>
        private System.Drawing.Point mouseDownPos;
        /// <summary>
        /// Called on the UI thread with the recognition result, which is null when nothing was
        /// recognized.
        /// </summary>
        private Ocr.Del DelHandler;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool SetWindowPos(System.IntPtr hWnd, System.IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

        public static System.IntPtr hhook = System.IntPtr.Zero;
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, System.Text.StringBuilder lParam);
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern UInt32 RegisterWindowMessage(string lpString);
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
        public static extern UInt32 RegisterWindowMessageA(string lpString);

        /// <summary>
        /// Resolves the window's HWND through WindowInteropHelper; the handle is zero if the window
        /// has no HWND yet.
        /// </summary>
        public static bool SetWindowPos(Window window, System.IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags)
        {
            WindowInteropHelper wndHelper = new WindowInteropHelper(window);
            return SetWindowPos(wndHelper.Handle, hWndInsertAfter, X, Y, cx, cy, uFlags);
        }

        /// <summary>
        /// Any exception is swallowed, so the steps after a failing one are skipped silently.
        /// </summary>
        public FullScreenTranslation(Window own, Ocr.Del InputFunc)
        {
            try
            {
                InitializeComponent();
                this.Top = 0;
                this.Left = 0;
                this.Width = SystemParameters.PrimaryScreenWidth;
                this.Height = SystemParameters.PrimaryScreenHeight;

                // Show comes before GetDpiSetting because PresentationSource.FromVisual needs a
                // window that is already presented.
                this.Show();

                this.MainAP = own;
                this.Cursor = System.Windows.Input.Cursors.Help;

                UDM_CLOSEWINDOW_MSG = RegisterWindowMessage(Msg_CloseWindow);

                this.DelHandler = InputFunc;

                // The ratios are kept in Util's static fields and computed only on the first call
                // that sees them at zero.
                Util.GetDpiSetting(this);                
            }
            catch (Exception)
            {  }
        }
        
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //don't include mouse drag situation. 
            try
            {
                // The screenshot is taken at press time, and the file it writes is the one
                // StartRecog reads after release.
                Ocr.CaptureScreen();
                mouseDownPos.X = (Int32)e.GetPosition(this).X;
                mouseDownPos.Y = (Int32)e.GetPosition(this).Y;

                // Collapse the selection to a zero-size box at the press point.
                CenterBorder.Width = 0;
                CenterBorder.Height = 0;
                TopBorder.Height = mouseDownPos.Y;
                LeftBorder.Width = mouseDownPos.X;

                this.bIsMouseDown = true;

                //let window T showup
                if (MainAP != null)
                {
                    MainAP.Activate();
                }
            }
            catch (Exception)
            {  }
        }

        /// <summary>
        /// Puts the rectangle's top-left at the smaller coordinate on each axis. Example: press
        /// (200,100), cursor (150,180): xDiff -50 gives LeftBorder 150 and width 50; yDiff 80 gives
        /// TopBorder 100 and height 80.
        /// </summary>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            System.Windows.Point mouseUpPos = e.GetPosition(this);
            int xDiff = (int)(mouseUpPos.X - mouseDownPos.X);
            int yDiff = (int)(mouseUpPos.Y - mouseDownPos.Y);

            if (bIsMouseDown)
            {
                if (xDiff < 0)
                {
                    LeftBorder.Width = mouseUpPos.X;
                }
                else
                {
                    LeftBorder.Width = mouseDownPos.X;
                }

                if (yDiff < 0)
                {
                    TopBorder.Height = mouseUpPos.Y;
                }
                else
                {
                    TopBorder.Height = mouseDownPos.Y;
                }

                CenterBorder.Width = Math.Abs(xDiff);
                CenterBorder.Height = Math.Abs(yDiff);
                e.Handled = true;
            }
        }

        
        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (bIsMouseDown)
            {
                System.Windows.Point mouseUpPos;

                mouseUpPos = e.GetPosition(this);
                // Uses the centre of the drag, scaled to device pixels and truncated. Example:
                // press (100,50), release (300,150) at ratio 1.5 gives (300,150).
                RealRecogPtX = (Int16)((mouseDownPos.X + mouseUpPos.X) / 2d * Util.dpiXRatio);
                RealRecogPtY = (Int16)((mouseDownPos.Y + mouseUpPos.Y) / 2d * Util.dpiYRatio);

                // A new worker per release keeps the UI responsive while the native engine runs.
                BackgroundWorker recogWorker = new BackgroundWorker();
                recogWorker.DoWork += new DoWorkEventHandler(RecogWorker_DoWork);
                recogWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RecogWorker_RunWorkerCompleted);
                //Start scan image from PrintScreen
                recogWorker.RunWorkerAsync();
                bIsMouseDown = false;
            }
        }

        /// <summary>
        /// Runs on a worker thread. Exceptions from recognition or from saving the debug image are
        /// swallowed; if only the save fails, the recognized list is still passed on.
        /// </summary>
        private void RecogWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            List<OcrResultStruct> myRecogResult = null;
            try
            {
                myRecogResult = Ocr.StartRecog(RealRecogPtX, RealRecogPtY);
                if (myRecogResult != null)
                {
                    // A non-null list from StartRecog always holds at least one entry, so First()
                    // names the file after the first word.
                    SaveDebugImage(RealRecogPtX, RealRecogPtY, myRecogResult.First().resultString);
                }
                else
                {
                    SaveDebugImage(RealRecogPtX, RealRecogPtY, "Failed");
                }
            }
            catch (Exception)
            {
            }
            e.Result = myRecogResult;
        }

        /// <summary>
        /// Raised back on the UI thread because the worker was started from it.
        /// </summary>
        private void RecogWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            List<OcrResultStruct> resultList = (List<OcrResultStruct>)e.Result;

            DelHandler(resultList);
        }

        /// <summary>
        /// Takes a fresh screenshot at save time rather than reusing the recognized file. Example
        /// name: word "cat" at (300,150) gives "cat_X_300_Y_150_&lt;yyyyMMdd_hhmmss&gt;.bmp". The
        /// hour is on a 12-hour clock, so two saves of the same word and point within one second
        /// share a name.
        /// </summary>
        private void SaveDebugImage(Int16 rX, Int16 rY, string word)
        {
            string DebugImageFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\SollaNo\AlvoNor\DebugImage";
            string Path;

            if (!(System.IO.Directory.Exists(DebugImageFolder)))
            {
                System.IO.Directory.CreateDirectory(DebugImageFolder);
            }

            // Characters that a file name may not hold, path separators among them, become '_',
            // so the file stays in DebugImageFolder.
            word = string.Join("_", word.Split(System.IO.Path.GetInvalidFileNameChars()));
            Path = DebugImageFolder + @"\" + word +
                    "_X_" + rX.ToString() + "_Y_" + rY.ToString() + "_" + System.DateTime.Now.ToString("yyyyMMdd_hhmmss") + ".bmp";

            // The bitmap is sized in device pixels from the DPI ratios, matching
            // Ocr.CaptureScreen.
            using (Bitmap printscreen = new Bitmap((Int32)(SystemParameters.PrimaryScreenWidth * Util.dpiXRatio), (Int32)(SystemParameters.PrimaryScreenHeight * Util.dpiYRatio)))
            {
                using (Graphics graphics = Graphics.FromImage(printscreen))
                {
                    graphics.CopyFromScreen(0, 0, 0, 0, printscreen.Size, CopyPixelOperation.SourceCopy);
                }

                printscreen.Save(Path, System.Drawing.Imaging.ImageFormat.Bmp);
            }

            return;
        }


        private void Window_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            //close window
            try
            {
                CloseFullWindow();
            }
            catch (Exception)
            {  }
        }

        /// <summary>
        /// The hook is installed only after the window has loaded; the listener raises OnKeyPressed
        /// for each key.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _listener = new LowLevelKeyboardListener();
                _listener.OnKeyPressed += _listener_OnKeyPressed;
                _listener.HookKeyboard();
            }
            catch (Exception)
            {  }
        }

        private void _listener_OnKeyPressed(object sender, KeyPressedArgs e)
        {
            // Compares the Key enum's name, so only Key.Escape matches.
            if (e.KeyPressed.ToString().Equals("Escape"))
            {
                try
                {
                    CloseFullWindow();
                }
                catch (Exception)
                {  }
            }
        }

        /// <summary>
        /// If Window_Loaded never ran, _listener is null; the exception is caught, and the cursor
        /// reset after it is skipped.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                this._listener.UnHookKeyboard();
                this.Cursor = null;  //Restore to default cursor.
            }
            catch (Exception)
            {  }
        }

        /// <summary>
        /// SendMessage is synchronous, so the owner has handled the message before Close runs.
        /// </summary>
        private void NotifyAP()
        {
            //To Main thread(AP) that we are terminating
            System.Windows.Interop.WindowInteropHelper wndHelper = new System.Windows.Interop.WindowInteropHelper(MainAP);
            SendMessage(wndHelper.Handle, this.UDM_CLOSEWINDOW_MSG, System.IntPtr.Zero, null);
        }

        /// <summary>
        /// Public so Ocr.CallCloseFullScreen can close the window; the owner is notified before
        /// closing.
        /// </summary>
        public void CloseFullWindow()
        {
            NotifyAP();
            this.Close();
        }
    }
}
