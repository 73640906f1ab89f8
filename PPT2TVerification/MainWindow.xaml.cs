/*
 * Runs a test window for a pen camera. It starts the camera hardware, receives each captured still
 * image through a window message, runs OCR on it, checks the text against an expected answer, and
 * shows where the recognized text sits in the frame. Each shown result adds one comma-separated
 * text line to the CalbiData list, giving the text's center and its offset from the fixed point
 * (640, 555) in pixels and as a percentage of a 1280 x 720 frame. SaveToCSV and AnalyBtn_Click
 * read that list back by field position, so the line format written in DisplayImgToView must match
 * their parsing. A threshold value and unit, loaded at start and saved on close, place the guide
 * lines over the image and set the pass test of the analysis.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using AlvoNor;
using PPFramework;

namespace PPT2TVerification
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Holds two lines: the threshold value on the first and the ThresholdUnit index on the
        /// second. Window_Loaded reads them and Window_Closing writes them, in that same order.
        /// </summary>
        private string SimpleConfig = PPPathManager.UserDataFolder + "\\simpleconfig.txt";

        /// <summary>
        /// Input-mode flags that GetPPRecognizeMode ORs together with the style and language flags;
        /// only MODE_PEN_CAMERA is passed in this window.
        /// </summary>
        private enum RecogMode : int
        {
            MODE_PEN_CAMERA = 0x00100000,
            MODE_SCREEN_SHOT = 0x00200000,
        }

        /// <summary>
        /// Set once in MainWindow_SourceInitialized; hwndSource carries the WndProc hook that
        /// receives the hardware messages for this window's handle.
        /// </summary>
        private HwndSource hwndSource;
        private WindowInteropHelper helper;

        /// <summary>
        /// Created on _LiveViewPlacementTarget. Its window handle goes to HWPen.Init together with
        /// this window's handle, and Window_Closing closes it.
        /// </summary>
        PPAttachWindow LiveViewWindow = null;  //浮動掛載式WINDOW

        /// <summary>
        /// Created in MainWindow_SourceInitialized and set back to null in Window_Closing after
        /// Uninitialize.
        /// </summary>
        PPHardware HWPen = null;

        System.Windows.Point DownCoord = new System.Windows.Point(0, 0);

        /// <summary>
        /// True after a successful init or an accepted plug-in message, false after a failed init
        /// or an unplug; only the About box reads it.
        /// </summary>
        bool IsHDConnected = false;

        /// <summary>
        /// Counts run for the whole session; ClearBtn_Click does not reset them, so the rate shown
        /// keeps including captures made before a clear.
        /// </summary>
        int TotalRecognizeCount = 0;

        int RecognizeSuccessCount = 0;

        /// <summary>
        /// Starts at the debug image folder and becomes the folder of the last exported CSV, so the
        /// next export dialog opens there; it is not kept between runs.
        /// </summary>
        string LastSavePath = PPPathManager.DebugImageDataFolder;

        /// <summary>
        /// Holds the last number parsed from ThresholdValue, read as pixels when the ThresholdUnit
        /// index is 0 and as a percentage otherwise. The 2.5 is replaced as soon as the box text
        /// parses, and this value, not the box text, is what Window_Closing saves.
        /// </summary>
        private double SuccessThresholdValue = 2.5;//預設為2.5%

        public MainWindow()
        {
            InitializeComponent();
            // MainWindow_SourceInitialized needs the native window handle, which exists only from
            // this event on, so the hardware setup is attached here and not done in the
            // constructor.
            this.SourceInitialized += new EventHandler(MainWindow_SourceInitialized);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            Util.GetDpiSetting(this);

            // A file with only one line leaves the unit index as it was. A parse failure on either
            // line resets both to 5 and unit index 1 (percent). Setting ThresholdValue.Text raises
            // ThresholdValue_TextChanged, which copies the value into SuccessThresholdValue and
            // places the guide lines.
            try
            {
                if (File.Exists(SimpleConfig))
                {
                    string[] SettingArray = File.ReadAllLines(SimpleConfig);
                    if (SettingArray.Length >= 1)
                    {
                        ThresholdValue.Text = double.Parse(SettingArray[0]).ToString();
                    }
                    if (SettingArray.Length >= 2)
                    {
                        ThresholdUnit.SelectedIndex = int.Parse(SettingArray[1]);
                    }
                }
                else
                {
                    ThresholdValue.Text = 5.ToString();
                    ThresholdUnit.SelectedIndex = 1;
                }
                
            }
            catch (System.Exception ex)
            {
                ThresholdValue.Text = 5.ToString();
                ThresholdUnit.SelectedIndex = 1;
            }
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            // The window stays minimized until one of the queued callbacks below restores it, once
            // the hardware result is known.
            this.WindowState = WindowState.Minimized;

            this.helper = new WindowInteropHelper(this);

            this.hwndSource = HwndSource.FromHwnd(this.helper.Handle);

            this.hwndSource.AddHook(this.WndProc);

            LiveViewWindow = new PPAttachWindow(_LiveViewPlacementTarget);
            var liveViewHelper = new WindowInteropHelper(LiveViewWindow);

            HWPen = new PPHardware();

            // Init receives this window's handle, whose WndProc gets the message 1124 events, and
            // the live-view window's handle; the branch below depends on the Status it returns.
            bool Status = HWPen.Init(helper.Handle, liveViewHelper.Handle);
            if (HWPen != null && Status == true)
            {
                // BeginInvoke queues the panel changes and the restore from minimized to run after
                // SourceInitialized has returned. Only this path starts the live stream.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Util.KSleep(500);

                    NoHD.Visibility = System.Windows.Visibility.Hidden;
                    NoClick.Visibility = System.Windows.Visibility.Visible;

                    RecognizeSuccess.Visibility = System.Windows.Visibility.Hidden;
                    RecognizeFail.Visibility = System.Windows.Visibility.Hidden;

                    WindowState = WindowState.Normal;

                    IsHDConnected = true;

                    HWPen.StartLiveStream();
                }));
            }
            else
            {
                // With no hardware, the NoHD panel is shown and no stream starts. A later plug-in
                // message can still start it through WndProc.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Util.KSleep(500);

                    NoHD.Visibility = System.Windows.Visibility.Visible;
                    NoClick.Visibility = System.Windows.Visibility.Hidden;

                    RecognizeSuccess.Visibility = System.Windows.Visibility.Hidden;
                    RecognizeFail.Visibility = System.Windows.Visibility.Hidden;

                    WindowState = WindowState.Normal;

                    IsHDConnected = false;
                }));
            }
        }
        //接收WinProc的訊息進行處理
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            // Only message number 1124 is handled, with wParam telling which hardware event it is.
            // Every message, handled or not, returns IntPtr.Zero and leaves handled unchanged.
            if (msg == 1124)
            {
                if (wParam.ToInt32() == (int)PPFramework.HW_MSG_VALUE.STILL_IMAGE)
                {
                    // The path is copied out of lParam as a UTF-16 string before
                    // FreeStillImageResource is called on that same pointer; after that call only
                    // the managed copy is used.
                    string ImgPath = Marshal.PtrToStringUni(lParam);
                    HWPen.FreeStillImageResource(lParam);
                    //辨識畫面上光標位置
                    HandleHDImage(ImgPath);
                }
                else if (wParam.ToInt32() == (int)PPFramework.HW_MSG_VALUE.HARDWARE_PLUGOUT)
                {
                    // On unplug only the flag and the stream change; the NoHD and NoClick panels
                    // keep showing their last state.
                    IsHDConnected = false;
                    if (HWPen != null)
                    {
                        HWPen.StopLiveStream();
                    }
                }
                else if (wParam.ToInt32() == (int)PPFramework.HW_MSG_VALUE.HARDWARE_PLUGIN)
                {
                    string DevName = "";
                    bool IsPenConnected = HWPen.IsPenCameraDeviceConnected(ref DevName);
                    // A plug-in with no pen camera found, or with a camera whose device name
                    // differs from this one, is ignored: the status and live view stay as they were.
                    if (!IsPenConnected || !DevName.Equals("SOLLANO_PENCAM01"))
                    {
                        return IntPtr.Zero;
                    }
                    // Repeats the panel reset of a successful start (NoClick shown, result panels
                    // hidden) and restarts the stream; any exception from these calls is
                    // swallowed.
                    try
                    {

                        if (HWPen != null)
                        {
                            NoHD.Visibility = System.Windows.Visibility.Hidden;
                            NoClick.Visibility = System.Windows.Visibility.Visible;

                            RecognizeSuccess.Visibility = System.Windows.Visibility.Hidden;
                            RecognizeFail.Visibility = System.Windows.Visibility.Hidden;

                            IsHDConnected = true;


                            HWPen.StartLiveStream();
                        }
                    }
                    catch (System.Exception ex)
                    {
                    }
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Runs on the UI thread from WndProc for each still image. OCR and scoring run only when
        /// the BMP copy succeeds, but the image is shown either way. After a failed copy the result
        /// stays "-----" with an empty rect, which DisplayImgToView reports as no result.
        /// </summary>
        private void HandleHDImage(string ImgPath)
        {        
            string BMPImgPath = SaveImageToBMP(ImgPath);

            String RecogResult = "-----";
            Rect RecogRect = new Rect(0, 0, 0, 0);

            if (BMPImgPath != null)
            {
                AlvoNor.Ocr ocr = new AlvoNor.Ocr();
                List<AlvoNor.OcrResultStruct> RecognizeArray;

                uint PPRecogMode = GetPPRecognizeMode((uint)RecogMode.MODE_PEN_CAMERA);
                // Fixed values passed to CallPictureRecog; they are also written into the debug
                // image name.
                Int16 ImgX = 666;
                Int16 ImgY = 580;
                RecognizeArray = ocr.CallPictureRecog(BMPImgPath, PPRecogMode, ImgX, ImgY);

                // Only the first OCR result is used. A null or empty list gives the "-----" text
                // with a zero rect.
                if (RecognizeArray != null && RecognizeArray.Count > 0)
                {
                    RecogResult = RecognizeArray[0].resultString;
                    RecogRect = RecognizeArray[0].resultRect;
                }
                else
                {
                    RecogResult = "-----";
                    RecogRect = new Rect(0, 0, 0, 0);
                }

                // Scoring compares upper-cased strings, so "ab" matches an answer of "AB"; the
                // text shown and logged keeps the OCR's own case.
                TotalRecognizeCount++;
                string RecogResultInternal = RecogResult.ToUpper();

                if (RecognizeAnswer.Text.ToUpper().Equals(RecogResultInternal))
                {
                    RecognizeSuccessCount++;

                    NoHD.Visibility = System.Windows.Visibility.Hidden;
                    NoClick.Visibility = System.Windows.Visibility.Hidden;

                    RecognizeSuccess.Visibility = System.Windows.Visibility.Visible;
                    RecognizeFail.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    NoHD.Visibility = System.Windows.Visibility.Hidden;
                    NoClick.Visibility = System.Windows.Visibility.Hidden;

                    RecognizeSuccess.Visibility = System.Windows.Visibility.Hidden;
                    RecognizeFail.Visibility = System.Windows.Visibility.Visible;
                }
                // One timestamp tags both the trace line and the debug image name, so the two can
                // be matched.
                string str_time = DateTime.Now.ToString("yyyyMMdd_hhmmss_fff");
                MyTracer.WriteLine(str_time + ":" + RecogResult);

                RecognizeCount.Text = TotalRecognizeCount.ToString();
                RecognizeSuccessRate1.Text = RecognizeSuccessCount + "/" + TotalRecognizeCount;
                // TotalRecognizeCount was just incremented, so it is at least 1 here. Example: 3
                // matches in 4 captures gives "3/4" and, with format P2, 75.00 % in the current
                // culture's percent style.
                RecognizeSuccessRate2.Text = ((double)RecognizeSuccessCount / TotalRecognizeCount).ToString("P2");
                RecognizeResult.Text = RecogResult;

                // The file name includes the OCR text, with each character that a file name may
                // not hold replaced by '_'.
                string ResultImgName = "X_" + ImgX + "_Y_" + ImgY + "_" + string.Join("_", RecogResult.Split(System.IO.Path.GetInvalidFileNameChars())) + "_" + str_time + ".bmp";
                // Saves from the original capture path, not the BMP copy; the returned path is not
                // used.
                SaveImageForDebug(ImgPath,ResultImgName);
            }

            DisplayImgToView(ImgPath, RecogResult, RecogRect);
        }
        /// <summary>
        /// Loads the capture into CapImg, draws the OCR rectangle over it and appends one line to
        /// CalbiData. The rectangle and its center are taken as coordinates in a 1280 x 720 frame.
        /// The line layout "[n], X : x, Y : y, OFS(X) : dx, OFS(Y) : dy, OFS(X/%) : px, OFS(Y/%) :
        /// py" is parsed back by field position in SaveToCSV and AnalyBtn_Click, so a change here
        /// needs the same change there.
        /// </summary>
        private void DisplayImgToView(string ImgPath, string RecogString,Rect RecogRect)
        {
            BitmapImage image = new BitmapImage();

            FileStream m_fs = File.OpenRead(ImgPath);
            image.BeginInit();
            // OnLoad decodes the whole image during EndInit, which is what allows the stream to be
            // closed right after without losing the picture or keeping the file open.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = m_fs;
            image.EndInit();
            m_fs.Close();
            m_fs.Dispose();

            //掃出來是1280 x 720 ， 所以這輩子都不用下面的Crop，除非DPI改變，故保留但的實際切割不承作用
            int X = 0;
            int Y = 0;
            // Example: a 1280 x 720 file at 96 DPI gives Width 1280, which stays 1280. At 192 DPI
            // image.Width is 640, and 640 * 192 / 96 brings it back to 1280 pixels.
            int Width = (int)image.Width;
            int Height = (int)image.Height;

            // Width and Height are in 1/96-inch units at the image's own DPI, so they are scaled
            // by that DPI to give the bitmap's pixel size; the crop then covers the whole image.
            Width = (int)(Width   *image.DpiX / 96);
            Height = (int)(Height *image.DpiY / 96);

            CroppedBitmap cropImg = new CroppedBitmap(image, new Int32Rect(X, Y, Width, Height));
            // AnalyBtn_Click clones this Source into AnalyImg, so the analysis image is always the
            // last capture shown here.
            CapImg.Source = cropImg.Clone();

            //判斷結果
            if (RecogRect == new Rect(0, 0, 0, 0) && RecogString.Equals("-----"))
            {
                DisplayRecogRect.Visibility = System.Windows.Visibility.Hidden;
                MessageBox.Show("辨識不到結果");
                return;
            }
            else
            {
                DisplayRecogRect.Visibility = System.Windows.Visibility.Visible;
            }

            //顯示結果
            double X_Place_Zoom = RecogRect.Left / 1280 * CapImgGrid.ActualWidth;
            double Y_Place_Zoom = RecogRect.Top / 720 * CapImgGrid.ActualHeight;
            double Width_Zoom = (RecogRect.Right - RecogRect.Left) / 1280 * CapImgGrid.ActualWidth;
            double Height_Zoom = (RecogRect.Bottom - RecogRect.Top) / 720 * CapImgGrid.ActualHeight;

            DisplayRecogRect.Margin = new Thickness(X_Place_Zoom, Y_Place_Zoom, 0, 0);
            DisplayRecogRect.Width = Width_Zoom;
            DisplayRecogRect.Height = Height_Zoom;

            //加入一筆坐標到ViewList中
            if (CapImg.Source != null)
            {
                // The (int) cast applies to the sum before the division, so halving is integer
                // division: Left 600 and Right 641 give 1241 / 2 = 620.
                System.Drawing.Point RecogCenter = new System.Drawing.Point(((int)(RecogRect.Left + RecogRect.Right) / 2), ((int)(RecogRect.Top + RecogRect.Bottom) / 2));

                // Offsets are signed pixel distances from the point (640, 555). The percent forms
                // below are made positive, while the raw offsets keep their sign. Example: center
                // (620, 363) gives OFS(X) -20 and OFS(Y) -192, then 20 / 1280 * 100 = 1.56 and 192
                // / 720 * 100 = 26.67.
                int X_OFS = RecogCenter.X - 640;
                int Y_OFS = RecogCenter.Y - 555;
                
                double X_OFS_RATE = (double)X_OFS / 1280 * 100;
                if (X_OFS_RATE < 0)
                {
                    X_OFS_RATE = -X_OFS_RATE;
                }
                double Y_OFS_RATE = (double)Y_OFS / 720 * 100;
                if (Y_OFS_RATE < 0)
                {
                    Y_OFS_RATE = -Y_OFS_RATE;
                }

                // The bracketed index is one more than the current count, so numbering restarts at
                // [1] after ClearBtn_Click empties the list; both parsers skip this field.
                string ResultStr = "[" + (CalbiData.Items.Count+1) + "]";
                ResultStr += ", X : " + RecogCenter.X;
                ResultStr += ", Y : " + RecogCenter.Y;
                ResultStr += ", OFS(X) : " + X_OFS;
                ResultStr += ", OFS(Y) : " + Y_OFS;
                ResultStr += ", OFS(X/%) : " + X_OFS_RATE.ToString("0.00");
                ResultStr += ", OFS(Y/%) : " + Y_OFS_RATE.ToString("0.00");
                CalbiData.Items.Add(ResultStr);

                //自動移動到最新一筆資料
                CalbiData.SelectedIndex = CalbiData.Items.Count - 1;
                CalbiData.ScrollIntoView(CalbiData.SelectedItem);
            }
        }

        /// <summary>
        /// Builds the flag word for CallPictureRecog by OR-ing a style flag of zero, the English
        /// flag from RecognizeLang and the given input mode, so the input-mode bits pass through
        /// next to the language bits.
        /// </summary>
        uint GetPPRecognizeMode(uint InputMode)
        {
            int Style_Flag = 0x00000000;

            int Lang_Flag = (int)RecognizeLang.ENGLISH_MODE;

            return (uint)(Style_Flag | Lang_Flag | InputMode);
        }

        /// <summary>
        /// Always writes to the same temporary file, overwriting the previous capture. It returns
        /// null for a null input or when reading or saving the image fails.
        /// </summary>
        public string SaveImageToBMP(string oriImgPath)
        {
            string bmpImgPath = null;
            if (oriImgPath == null)
            {
                return bmpImgPath;
            }
            // Disposing the Bitmap at the end of the using block releases the source file, which
            // GDI+ keeps open for a Bitmap built from a path; SaveImageForDebug and
            // DisplayImgToView open the same path afterwards.
            try
            {
                //讀取原始圖片
                using (Bitmap oriBitmap = new Bitmap(oriImgPath))
                {
                    //編碼後的新檔案路徑，需要指定為BMP檔
                    bmpImgPath = PPPathManager.UserDataFolder + "\\PPTmpImg.bmp";
                    //儲存為bmp圖檔
                    oriBitmap.Save(bmpImgPath, System.Drawing.Imaging.ImageFormat.Bmp);
                }
            }
            catch (Exception ex)
            {
                bmpImgPath = null;
            }
            return bmpImgPath;
        }

        /// <summary>
        /// Writes a BMP copy of the capture into the debug folder under the given name and swallows
        /// any error. It returns null for a null input or when the source can't be read; otherwise
        /// it returns the target path.
        /// </summary>
        public string SaveImageForDebug(string oriImgPath,string DebugImageName)
        {
            string bmpImgPath = null;
            if (oriImgPath == null)
            {
                return bmpImgPath;
            }
            try
            {
                //讀取原始圖片
                using (Bitmap oriBitmap = new Bitmap(oriImgPath))
                {
                    //編碼後的新檔案路徑，需要指定為BMP檔
                    bmpImgPath = PPPathManager.DebugImageDataFolder + "\\" + DebugImageName;
                    //儲存為bmp圖檔
                    oriBitmap.Save(bmpImgPath, System.Drawing.Imaging.ImageFormat.Bmp);
                }
            }
            catch (Exception ex)
            {
            }
            return bmpImgPath;
        }

        /// <summary>
        /// Saves the threshold in the two-line layout Window_Loaded reads, then closes the
        /// live-view window and uninitializes the hardware. A failed write is ignored, so shutdown
        /// still reaches the hardware release.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                //紀錄設定
                using (StreamWriter sw = new StreamWriter(SimpleConfig))
                {
                    sw.WriteLine(SuccessThresholdValue);
                    sw.WriteLine(ThresholdUnit.SelectedIndex);
                }
            }
            catch (System.Exception ex)
            {
            }

            if (LiveViewWindow != null)
            {
                LiveViewWindow.Close();
                LiveViewWindow = null;
            }

            if (HWPen != null)
            {
                HWPen.Uninitialize();
                HWPen = null;
            }
        }

        /// <summary>
        /// The message joins fixed title lines with the current IsHDConnected state.
        /// </summary>
        private void AboutBtn_Click(object sender, RoutedEventArgs e)
        {
            string str = "";
            str += "範例點譯筆內部產測工具\n";
            str += "v1.0 2017.11.08\n";
            if (IsHDConnected)
            {
                str += "\n";
                str += "       硬體已連接       \n";
                str += "\n";
            }
            else
            {
                str += "\n";
                str += "       硬體未連接       \n";
                str += "\n";
            }
            str += "範例企業\n";
            str += "© 2017 未經授權請勿任意複製\n";
            MessageBox.Show(this,str, "關於");
        }

        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
       
        }

        private void ImgBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void ImgBorder_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Writes CalbiData as CSV: a six-column header, then one row for each list line that
        /// splits into at least 7 comma fields. For fields 1 to 6, the text after each label is
        /// written as is, so the X and Y offsets keep their sign and the percent columns are
        /// already positive. A missing label leaves that cell empty but keeps the column, and the
        /// index field is dropped. Example: "[1], X : 620, Y : 363, ..." becomes
        /// "620,363,-20,-192,1.56,26.67".
        /// </summary>
        public void SaveToCSV(string SaveFilePath)
        {
            ItemCollection FoundAlignPositionArray = CalbiData.Items;
            // A StreamWriter built from a path replaces any existing file of that name.
            using (StreamWriter sw = new StreamWriter(SaveFilePath))
            {
                sw.Write("X,Y,OFS(X),OFS(Y),OFS(X/%),OFS(Y/%)");
                sw.WriteLine();
                foreach (string DisplayStr in FoundAlignPositionArray)
                {
                    //[1], X : 620, Y : 363, OFS(X) : -20, OFS(Y) : -192, OFS(X/%) : 1.56, OFS(Y/%) : 26.67
                    string[] StrSingleValue = DisplayStr.Split(',');
                    if (StrSingleValue.Length >= 7)
                    {
                        //第一行X值
                        string Parse1 = StrSingleValue[1];
                        string findStr = "";
                        int findIndex = 0;
                        findStr = "X : ";
                        findIndex = Parse1.IndexOf(findStr);
                        if (findIndex != -1)
                        {
                            findIndex += findStr.Length;
                            string ParseValue1 = Parse1.Substring(findIndex);
                            sw.Write(ParseValue1);
                        }
                        sw.Write(",");

                        //第二行Y值
                        string Parse2 = StrSingleValue[2];
                        findStr = "Y : ";
                        findIndex = Parse2.IndexOf(findStr);
                        if (findIndex != -1)
                        {
                            findIndex += findStr.Length;
                            string ParseValue2 = Parse2.Substring(findIndex);
                            sw.Write(ParseValue2);
                        }
                        sw.Write(",");

                        //第三行X偏移
                        string Parse3 = StrSingleValue[3];
                        findStr = "OFS(X) : ";
                        findIndex = Parse3.IndexOf(findStr);
                        if (findIndex != -1)
                        {
                            findIndex += findStr.Length;
                            string ParseValue3 = Parse3.Substring(findIndex);
                            sw.Write(ParseValue3);
                        }
                        sw.Write(",");

                        //第四行Y偏移
                        string Parse4 = StrSingleValue[4];
                        findStr = "OFS(Y) : ";
                        findIndex = Parse4.IndexOf(findStr);
                        if (findIndex != -1)
                        {
                            findIndex += findStr.Length;
                            string ParseValue4 = Parse4.Substring(findIndex);
                            sw.Write(ParseValue4);
                        }
                        sw.Write(",");

                        //第五行X百分比
                        string Parse5 = StrSingleValue[5];
                        findStr = "OFS(X/%) : ";
                        findIndex = Parse5.IndexOf(findStr);
                        if (findIndex != -1)
                        {
                            findIndex += findStr.Length;
                            string ParseValue5 = Parse5.Substring(findIndex);
                            sw.Write(ParseValue5);
                        }
                        sw.Write(",");

                        //第六行Y百分比
                        string Parse6 = StrSingleValue[6];
                        findStr = "OFS(Y/%) : ";
                        findIndex = Parse6.IndexOf(findStr);
                        if (findIndex != -1)
                        {
                            findIndex += findStr.Length;
                            string ParseValue6 = Parse6.Substring(findIndex);
                            sw.Write(ParseValue6);
                        }
                        sw.WriteLine();
                    }
                    
                }
            }
        }

        /// <summary>
        /// Does nothing for an empty list. The suggested name is the current time, and the chosen
        /// folder is kept in LastSavePath for the next export in this session.
        /// </summary>
        private void ExportBtn_Click(Object sender, RoutedEventArgs e)
        {

            if (CalbiData.Items.Count <= 0)
            {
                return;
            }

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.InitialDirectory = LastSavePath;
            dlg.FileName = DateTime.Now.ToString("yyyyMMddhhmmss") + ".csv"; //預設檔名稱
            dlg.Filter = "CSV File| *.csv";

            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                //紀錄檔名與資料夾
                string filename = dlg.FileName;
                //紀錄上次儲存的資料夾檔名
                LastSavePath = System.IO.Path.GetDirectoryName(filename);
                // SaveToCSV is not inside a try here, so an error writing the file propagates out
                // of this click handler.
                SaveToCSV(filename);
            }
        }

        /// <summary>
        /// Clears the analysis text, the pass text and the list, and hides the analysis image; the
        /// recognition counters and the shown capture are left as they are.
        /// </summary>
        private void ClearBtn_Click(Object sender, RoutedEventArgs e)
        {
            AnalyText.Text = "";
            AnalyIsOK.Text = "";
            InnerAnalyImgBorder.Visibility = System.Windows.Visibility.Hidden;
            CalbiData.Items.Clear();
        }

        private void ImgBorder_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void ImgBorder_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Averages the values in the list: X and Y as recorded, offsets and percentages as
        /// absolute values. It then tests the average percentages against the threshold. Counter
        /// counts every list line, and the early return keeps it at least 1 for the divisions.
        /// Finally it marks the average position on a copy of the last capture and saves a CSV and
        /// a rendered image under one timestamp name in the analysis folder.
        /// </summary>
        private void AnalyBtn_Click(object sender, RoutedEventArgs e)
        {
            if (CalbiData.Items.Count <= 0)
            {
                return;
            }

            InnerAnalyImgBorder.Visibility = System.Windows.Visibility.Visible;

            ItemCollection FoundAlignPositionArray = CalbiData.Items;

            int TotalX = 0;
            int TotalY = 0;
            int TotalX_OFS = 0;
            int TotalY_OFS = 0;
            float TotalX_OFS_RATE = 0.0f;
            float TotalY_OFS_RATE = 0.0f;
            int Counter = 0;
            foreach (string DisplayStr in FoundAlignPositionArray)
            {
                //[1], X : 620, Y : 363, OFS(X) : -20, OFS(Y) : -192, OFS(X/%) : 1.56, OFS(Y/%) : 26.67
                string[] StrSingleValue = DisplayStr.Split(',');
                if (StrSingleValue.Length >= 7)
                {
                    //第一行X值
                    string Parse1 = StrSingleValue[1];
                    string findStr = "";
                    int findIndex = 0;
                    findStr = "X : ";
                    findIndex = Parse1.IndexOf(findStr);
                    if (findIndex != -1)
                    {
                        findIndex += findStr.Length;
                        string ParseValue1 = Parse1.Substring(findIndex);
                        // int.Parse throws on a value it can't read, and nothing in this handler
                        // catches it.
                        TotalX += int.Parse(ParseValue1);
                    }

                    //第二行Y值
                    string Parse2 = StrSingleValue[2];
                    findStr = "Y : ";
                    findIndex = Parse2.IndexOf(findStr);
                    if (findIndex != -1)
                    {
                        findIndex += findStr.Length;
                        string ParseValue2 = Parse2.Substring(findIndex);
                        TotalY += int.Parse(ParseValue2);
                    }

                    //第三行X偏移
                    string Parse3 = StrSingleValue[3];
                    findStr = "OFS(X) : ";
                    findIndex = Parse3.IndexOf(findStr);
                    if (findIndex != -1)
                    {
                        findIndex += findStr.Length;
                        int ParseValue3 = int.Parse(Parse3.Substring(findIndex));
                        // Example: offsets -20 and 10 add up as 20 + 10 = 30, so with two lines
                        // the average X offset is 15.00.
                        if (ParseValue3 < 0)
                        {
                            ParseValue3 = -ParseValue3;
                        }
                        TotalX_OFS += ParseValue3;
                    }

                    //第四行Y偏移
                    string Parse4 = StrSingleValue[4];
                    findStr = "OFS(Y) : ";
                    findIndex = Parse4.IndexOf(findStr);
                    if (findIndex != -1)
                    {
                        findIndex += findStr.Length;
                        int ParseValue4 = int.Parse(Parse4.Substring(findIndex));
                        if (ParseValue4 < 0)
                        {
                            ParseValue4 = -ParseValue4;
                        }
                        TotalY_OFS += ParseValue4;
                    }

                    //第五行X百分比
                    string Parse5 = StrSingleValue[5];
                    findStr = "OFS(X/%) : ";
                    findIndex = Parse5.IndexOf(findStr);
                    if (findIndex != -1)
                    {
                        findIndex += findStr.Length;
                        float ParseValue5 = float.Parse(Parse5.Substring(findIndex));
                        if (ParseValue5 < 0)
                        {
                            ParseValue5 = -ParseValue5;
                        }
                        TotalX_OFS_RATE += ParseValue5;
                    }

                    //第六行Y百分比
                    string Parse6 = StrSingleValue[6];
                    findStr = "OFS(Y/%) : ";
                    findIndex = Parse6.IndexOf(findStr);
                    if (findIndex != -1)
                    {
                        findIndex += findStr.Length;
                        float ParseValue6 = float.Parse(Parse6.Substring(findIndex));
                        if (ParseValue6 < 0)
                        {
                            ParseValue6 = -ParseValue6;
                        }
                        TotalY_OFS_RATE += ParseValue6;
                    }
                }
                Counter++;
            }

            double AVGX = (double)TotalX / Counter;
            double AVGY = (double)TotalY / Counter;
            double AVGX_OFS = (double)TotalX_OFS / Counter;
            double AVGY_OFS = (double)TotalY_OFS / Counter;
            // Percent averages come from the two-decimal values stored in the lines, not from
            // unrounded offsets.
            double AVGX_OFS_RATE = (double)TotalX_OFS_RATE / Counter;
            double AVGY_OFS_RATE = (double)TotalY_OFS_RATE / Counter;
            AnalyText.Text = "統計數量 :" + Counter + "\n" +
                             "平均X位置 : " + AVGX.ToString("0.00") + ",平均Y位置 : " + AVGY.ToString("0.00") + "\n" +
                             "平均X偏移量 : " + AVGX_OFS.ToString("0.00") + ",平均Y偏移量 : " + AVGY_OFS.ToString("0.00") + "\n" +
                             "平均X偏移量(%) : " + AVGX_OFS_RATE.ToString("0.00") + ",平均Y偏移量(%) : " + AVGY_OFS_RATE.ToString("0.00");

            double LimitX = 0;
            double LimitY = 0;
            // Index 0 means the threshold is in pixels, converted to a percentage of each axis: 5
            // px gives 5 / 1280 * 100 = 0.39 % on X and 5 / 720 * 100 = 0.69 % on Y. Any other
            // index takes the value as a percentage on both axes. A pass needs both averages at or
            // under their limits.
            if (ThresholdUnit.SelectedIndex == 0)
            {
                LimitX = SuccessThresholdValue / 1280 * 100;//幾%
                LimitY = SuccessThresholdValue / 720 * 100;//幾%
            }
            else
            {
                LimitX = SuccessThresholdValue;
                LimitY = SuccessThresholdValue;
            }
            if (AVGX_OFS_RATE <= LimitX && AVGY_OFS_RATE <= LimitY)
            {
                AnalyIsOK.Foreground = new SolidColorBrush(Colors.Green);
                AnalyIsOK.Text = "(成功)，誤差值落在期望內。";
            }
            else
            {
                AnalyIsOK.Foreground = new SolidColorBrush(Colors.Red);
                AnalyIsOK.Text = "(失敗)，誤差值不在期望內。";
            }

            // Example: AVGX 640 over an AnalyImgBorder 800 wide puts the vertical line at 400.
            AnalyHorLine.Y1 = AnalyHorLine.Y2 = (int)(AVGY / 720 * AnalyImgBorder.ActualHeight);
            AnalyVerLine.X1 = AnalyVerLine.X2 = (int)(AVGX / 1280 * AnalyImgBorder.ActualWidth);
            // CapImg.Source is set before any line is added to the list, so with a non-empty list
            // it holds the last capture.
            AnalyImg.Source = CapImg.Source.Clone();
            
            //取名
            string str_time = DateTime.Now.ToString("yyyyMMddhhmmss");

            //儲存CSV檔案
            String FilePath1 = PPPathManager.AnalyDataFolder + "\\" + str_time + ".csv";
            SaveToCSV(FilePath1);

            //儲存圖片檔案
            try
            {
                Util.KSleep(500);

                String FilePath2 = PPPathManager.AnalyDataFolder + "\\" + str_time + ".bmp";
                SaveAnalyImg(FilePath2);
            }
            catch (Exception ex)
            {
                MessageBox.Show("儲存分析圖失敗... : " + ex.Message);
            }
        }

        /// <summary>
        /// Renders the analysis image and its guide lines into one bitmap the size of
        /// AnalyImgBorder at 96 DPI and encodes it as BMP. Each Render call draws over what is
        /// already there, so AnalyImg goes first and the lines end up on top.
        /// </summary>
        private void SaveAnalyImg(string ImgPath)
        {
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)AnalyImgBorder.ActualWidth,
                (int)AnalyImgBorder.ActualHeight,
                96d,
                96d,
                PixelFormats.Default);

            renderTargetBitmap.Render(AnalyImg);
            renderTargetBitmap.Render(AnalyBaseLine);
            renderTargetBitmap.Render(AnalyHorLine);
            renderTargetBitmap.Render(AnalyVerLine);
            renderTargetBitmap.Render(AnalyLeftLine);
            renderTargetBitmap.Render(AnalyRightLine);
            renderTargetBitmap.Render(AnalyHorBaseLine);
            renderTargetBitmap.Render(AnalyHorTopLine);
            renderTargetBitmap.Render(AnalyHorBottomLine);

            BmpBitmapEncoder bitmapEncoder = new BmpBitmapEncoder();
            bitmapEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

            FileStream m_fs = File.Open(ImgPath, FileMode.OpenOrCreate);
            bitmapEncoder.Save(m_fs);
            m_fs.Close();
            m_fs.Dispose();
        }

        /// <summary>
        /// Recomputes the guide lines from the typed threshold. The limit is first brought to
        /// pixels of the 1280 x 720 frame (index 0 takes the value as pixels, any other index as a
        /// percentage). It is then scaled to CapImgGrid's actual size and laid out on both sides of
        /// BaseLine and HorBaseLine, and the analysis lines copy the same positions. Text that does
        /// not parse leaves the value and the lines unchanged.
        /// </summary>
        private void ThresholdValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            float NewValue = 0;
            try
            {
                if (float.TryParse(ThresholdValue.Text, out NewValue))
                {
                    SuccessThresholdValue = NewValue;
                    double limitX = 0;
                    double limitY = 0;
                    if (ThresholdUnit.SelectedIndex == 0)
                    {
                        limitX = SuccessThresholdValue;
                        limitY = SuccessThresholdValue;
                    }
                    else 
                    {
                        // Example: 5 % gives 64 px on X and 36 px on Y; with a grid 640 wide, the
                        // side lines sit 32 from BaseLine.
                        limitX = SuccessThresholdValue * 1280 / 100;//幾%
                        limitY = SuccessThresholdValue * 720 / 100;//幾%
                    }

                    limitX = limitX / 1280 * CapImgGrid.ActualWidth;
                    limitY = limitY / 720 * CapImgGrid.ActualHeight;

                    LeftLine.X1 = LeftLine.X2 = BaseLine.X1 - limitX;
                    RightLine.X1 = RightLine.X2 = BaseLine.X1 + limitX;

                    AnalyLeftLine.X1 = AnalyLeftLine.X2 = LeftLine.X1;
                    AnalyRightLine.X1 = AnalyRightLine.X2 = RightLine.X1;

                    HorTopLine.Y1 = HorTopLine.Y2 = HorBaseLine.Y1 - limitY;
                    HorBottomLine.Y1 = HorBottomLine.Y2 = HorBaseLine.Y1 + limitY;

                    AnalyHorTopLine.Y1 = AnalyHorTopLine.Y2 = HorTopLine.Y1;
                    AnalyHorBottomLine.Y1 = AnalyHorBottomLine.Y2 = HorBottomLine.Y1;
                }
            }
            catch (System.Exception ex)
            {

            }
        }

        /// <summary>
        /// Runs the same computation as ThresholdValue_TextChanged when the unit changes, so the
        /// same number is read again in the new unit; the two bodies must change together.
        /// </summary>
        private void ThresholdUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            float NewValue = 0;
            try
            {
                if (float.TryParse(ThresholdValue.Text, out NewValue))
                {
                    SuccessThresholdValue = NewValue;
                    double limitX = 0;
                    double limitY = 0;
                    if (ThresholdUnit.SelectedIndex == 0)
                    {
                        limitX = SuccessThresholdValue;
                        limitY = SuccessThresholdValue;
                    }
                    else
                    {
                        limitX = SuccessThresholdValue * 1280 / 100;//幾%
                        limitY = SuccessThresholdValue * 720 / 100;//幾%
                    }

                    limitX = limitX / 1280 * CapImgGrid.ActualWidth;
                    limitY = limitY / 720 * CapImgGrid.ActualHeight;

                    LeftLine.X1 = LeftLine.X2 = BaseLine.X1 - limitX;
                    RightLine.X1 = RightLine.X2 = BaseLine.X1 + limitX;

                    AnalyLeftLine.X1 = AnalyLeftLine.X2 = LeftLine.X1;
                    AnalyRightLine.X1 = AnalyRightLine.X2 = RightLine.X1;

                    HorTopLine.Y1 = HorTopLine.Y2 = HorBaseLine.Y1 - limitY;
                    HorBottomLine.Y1 = HorBottomLine.Y2 = HorBaseLine.Y1 + limitY;

                    AnalyHorTopLine.Y1 = AnalyHorTopLine.Y2 = HorTopLine.Y1;
                    AnalyHorBottomLine.Y1 = AnalyHorBottomLine.Y2 = HorBottomLine.Y1;
                }
            }
            catch (System.Exception ex)
            {

            }
        }

    }
}
