/*
 * Wraps a native OCR function that reads a bitmap file and returns the words found at a pixel
 * coordinate. The static RecogFilePath and CurrentRecogMode are shared state: CaptureScreen,
 * CallFullScreenRecogContinuously and CallPictureRecog set them, and StartRecog reads them, so the
 * most recent setter decides which file and mode are used. CallFullScreenRecogContinuously opens
 * FullScreenTranslation, whose mouse handlers call CaptureScreen and then StartRecog.
 * CallPictureRecog runs recognition directly on a given file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace AlvoNor
{
    public class Ocr
    {
        /// <summary>
        /// Set by CallFullScreenRecogContinuously; before that, CallCloseFullScreen hits a null
        /// reference, which is caught.
        /// </summary>
        FullScreenTranslation FSTwindow;
        private static string RecogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\SollaNo\AlvoNor\ScreenShot.bmp";
        private static UInt32 CurrentRecogMode = 0;
        public delegate void Del(List<OcrResultStruct> message);
        /// <summary>
        /// A new value per capture, so each screenshot gets its own file name.
        /// </summary>
        static Guid screenshotGuid;


        const string OCRDllPath = "OcrEngine.dll";
        /// <summary>
        /// The file name is marshalled as ANSI; StartRecog treats a return above zero as success.
        /// </summary>
        [DllImport(OCRDllPath, EntryPoint = "GetWordByCoordinate_File_Scaneye", CharSet = CharSet.Ansi)]
        private static extern Int32 GetWordByCoordinate_File_Scaneye(
               string szFilename,
               Int16 RotationAngle,				   //rotation angle, will degrade performance if rotated
               Int16 x, Int16 y,   				   //image coord to recognize word. x range[0, theImageWidth-1], y range[0, theImageHeight-1]
               Int16 method,						   //segmentation method, use DEF_SEGMENT_SK(-2 ) as normal
               Boolean bInterp,					   //interpolation erase effect, TRUE if the image has this effect
               UInt32 Mode,						   //bit pattern, method to do the recognition, ex. 1=deffont, 2=bold font, 3=print font, 8+3= word and print font
               IntPtr pResult,                           //return buffer for word string.
               Int32  nResultSize,                       //length of return buffer
               IntPtr pFirstRect                         //rectangle of the word top left, bottom right.
           );

        /// <summary>
        /// Returns without doing anything if either argument is null. Each call opens a new window
        /// and calls DebugOn again, which creates a new listener on the same log file.
        /// </summary>
        public void CallFullScreenRecogContinuously(Window Own, UInt32 RecogMode, Del InputFunc)
        {
            if ((Own == null) || (InputFunc == null))
            {
                return;
            }
            // Resets the path to the default file until the first press replaces it through
            // CaptureScreen.
            Ocr.RecogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\SollaNo\AlvoNor\ScreenShot.bmp";
            Ocr.CurrentRecogMode = RecogMode;

            this.FSTwindow = new FullScreenTranslation(Own, InputFunc);

            Own.Activate();

            MyTracer.DebugOn();
        }

        public void CallCloseFullScreen()
        {
            try
            {
                this.FSTwindow.CloseFullWindow();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Shows the dialog modally and returns "" when it yields no path, which CallPictureRecog
        /// treats as no image.
        /// </summary>
        public string CallCapture(Window Own)
        {
            Util.GetDpiSetting(Own);

            PrintScreenWindow myDialog = new PrintScreenWindow(false);
            myDialog.Owner = Own;
            myDialog.ShowDialog();

            if (myDialog.CaptureScreenImagePath == null)
            {
                return "";
            }
            else
            {
                return myDialog.CaptureScreenImagePath;
            }
        }

        /// <summary>
        /// An empty path returns null without calling the engine; otherwise the shared static path
        /// and mode are overwritten before recognition.
        /// </summary>
        public List<OcrResultStruct> CallPictureRecog(string path, UInt32 RecogMode, Int16 RX, Int16 RY)
        {
            if (path != "")
            {
                Ocr.RecogFilePath = path;
                Ocr.CurrentRecogMode = RecogMode;

                return (StartRecog(RX, RY));
            }
            else
            {
                return (null);
            }
        }

        public String GetScreenshotPath()
        {
            return RecogFilePath;
        }

        /// <summary>
        /// The size comes from the DPI ratios. If GetDpiSetting has not run, the ratios are 0, the
        /// Bitmap constructor throws, and the error is only logged, leaving RecogFilePath
        /// unchanged.
        /// </summary>
        public static void CaptureScreen()
        {
            try
            {
                using (Bitmap printscreen = new Bitmap((Int32)(SystemParameters.PrimaryScreenWidth * Util.dpiXRatio), (Int32)(SystemParameters.PrimaryScreenHeight * Util.dpiYRatio)))
                {
                    using (Graphics graphics = Graphics.FromImage(printscreen))
                    {
                        graphics.CopyFromScreen(0, 0, 0, 0, printscreen.Size, CopyPixelOperation.SourceCopy);
                        // The path ends in a backslash, so FI.Directory is the AlvoNor folder
                        // itself.
                        System.IO.FileInfo FI = new System.IO.FileInfo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\SollaNo\AlvoNor" + @"\");
                        if (!FI.Directory.Exists)
                        {
                            FI.Directory.Create();
                        }
                        screenshotGuid = Guid.NewGuid();
                        Ocr.RecogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\SollaNo\AlvoNor"+ @"\" + screenshotGuid.ToString() + ".bmp";
                        MyTracer.WriteLine("Capture to " + Ocr.RecogFilePath);
                        printscreen.Save(Ocr.RecogFilePath, System.Drawing.Imaging.ImageFormat.Bmp);                       
                        
                    }
                }
            }
            catch (Exception ex)
            {
                MyTracer.WriteLine("Capture:" + ex.Message);
            }
        }

        /// <summary>
        /// Clears the buffer one byte at a time through Marshal.WriteByte.
        /// </summary>
        private static void ZeroMemory(IntPtr ptr, Int32 len)
        {
            for (Int32 i = 0; i < len; i++)
            {
                Marshal.WriteByte(ptr, i, 0);
            }
        }


        public static List<OcrResultStruct> StartRecog(Int16 RX, Int16 RY)
        {
            // 2 bytes × 6 × 255 = 3060 bytes, that is 1530 Int16 values; that count is passed to
            // the engine and copied back.
            Int32 ResultBuffMaxSize = (Marshal.SizeOf(typeof(UInt16)) * 6 * 255);
            IntPtr RecogResult = Marshal.AllocHGlobal(ResultBuffMaxSize);

            // Zeroing makes any part the engine leaves unwritten read as 0.
            Ocr.ZeroMemory(RecogResult, ResultBuffMaxSize);

            try
            {
                MyTracer.WriteLine("Start Recog: " + RecogFilePath);
                MyTracer.WriteLine("Pos: " + RX.ToString() + "," + RY.ToString());

                // Uses no rotation, segmentation method -2, interpolation on, and no
                // first-rectangle output.
                if (GetWordByCoordinate_File_Scaneye(RecogFilePath, 0, RX, RY, -2, true, CurrentRecogMode, RecogResult, 255 * 6, IntPtr.Zero) > 0)
                {
                    Int16[] ResultCharBuff = new Int16[255 * 6];
                    Marshal.Copy(RecogResult, ResultCharBuff, 0, 255 * 6);

                    List<OcrResultStruct> resultList = new List<OcrResultStruct>();
                    // Each record is four 16-bit coordinates (orgX, orgY, endX, endY) followed by
                    // UTF-16 units ending in 0. After a record, 0xFFFF 0xFFFE ends the list and a
                    // lone 0xFFFF is skipped. Example: 10,20,30,40,'a','b',0 gives "ab", strIdx 7,
                    // and i moves to 7.
                    for (Int32 i = 0; i < 255 * 6; )
                    {
                        Int32 strIdx = 0;
                        UInt16 stR_orgX = (UInt16)ResultCharBuff[i];
                        UInt16 stR_orgY = (UInt16)ResultCharBuff[i + 1];
                        UInt16 stR_endX = (UInt16)ResultCharBuff[i + 2];
                        UInt16 stR_endY = (UInt16)ResultCharBuff[i + 3];
                        strIdx += 4;
                        string word = "";
                        UInt16 unicode;

                        // Reading past unit 1529 throws, which is caught below; the buffer is then
                        // freed and null is returned.
                        while ((unicode = (UInt16)ResultCharBuff[i + strIdx]) != 0x0000)
                        {
                            // Rebuilds the unit's little-endian byte pair and decodes it as
                            // UTF-16.
                            byte[] unicodeBytes = new byte[] { (byte)unicode, (byte)(unicode >> 8) };
                            word += Encoding.Unicode.GetString(unicodeBytes);
                            strIdx++;
                        }

                        strIdx++;

                        var result = new OcrResultStruct();
                        result.resultString = word;
                        // Rect accepts the two corners in either order and normalizes them.
                        result.resultRect = new Rect(new System.Windows.Point(stR_orgX, stR_orgY), new System.Windows.Point(stR_endX, stR_endY));

                        resultList.Add(result);

                        i += strIdx;

                        if (((UInt16)ResultCharBuff[i] == 0xffff) && ((UInt16)ResultCharBuff[i + 1] == 0xfffe))
                        {//end of buffer
                            break;
                        }
                        else if ((UInt16)ResultCharBuff[i] == 0xffff)
                        {
                            i += 0x0001;
                        }
                    }

                    Marshal.FreeHGlobal(RecogResult);//free the memory

                    return resultList;
                }
            }
            catch (Exception)
            {
            }

            Marshal.FreeHGlobal(RecogResult);//free the memory

            // Null means the engine returned zero or less, or parsing threw.
            return (null);
        }
    }
}
