// Stand-in for the pen camera's hardware library (PPFramework). The pen camera and its driver are
// a device that is not here, so a folder plays the camera: ApplicationData\SollaNo\PenCamera.
// The camera counts as plugged in while that folder exists, and each image file dropped into it
// while the live stream runs is reported as a still image. There is no live video: the live-view
// window stays black.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace PPFramework
{
    /// <summary>
    /// wParam of the hardware message WM_HARDWARE_MSG.
    /// </summary>
    public enum HW_MSG_VALUE : int
    {
        STILL_IMAGE = 1,
        HARDWARE_PLUGIN = 2,
        HARDWARE_PLUGOUT = 3
    }

    public class PPHardware
    {
        private const UInt32 WM_HARDWARE_MSG = 1124;
        private const string DeviceName = "SOLLANO_PENCAM01";
        private static string CameraFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\SollaNo\PenCamera";
        private static readonly string[] ImageExtensions = { ".bmp", ".png", ".jpg", ".jpeg" };

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool PostMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

        private IntPtr MsgWnd = IntPtr.Zero;
        private Timer PollTimer = null;
        private object PollLock = new object();
        private bool bPlugged = false;
        private bool bStreaming = false;
        private HashSet<string> ReportedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Keeps the message window and starts watching the camera folder. Returns whether the
        /// camera is plugged in now; later changes are posted as HARDWARE_PLUGIN / PLUGOUT. The
        /// live-view window is not drawn into.
        /// </summary>
        public bool Init(IntPtr msgWnd, IntPtr liveWnd)
        {
            lock (PollLock)
            {
                MsgWnd = msgWnd;
                bPlugged = Directory.Exists(CameraFolder);
                if (PollTimer == null)
                {
                    PollTimer = new Timer(Poll, null, 500, 500);
                }
                return bPlugged;
            }
        }

        public bool IsPenCameraDeviceConnected(ref string DevName)
        {
            if (Directory.Exists(CameraFolder))
            {
                DevName = DeviceName;
                return true;
            }
            DevName = "";
            return false;
        }

        /// <summary>
        /// Files already in the folder are not reported; only those that appear from now on.
        /// </summary>
        public void StartLiveStream()
        {
            lock (PollLock)
            {
                ReportedFiles = new HashSet<string>(ListImages(), StringComparer.OrdinalIgnoreCase);
                bStreaming = true;
            }
        }

        public void StopLiveStream()
        {
            lock (PollLock)
            {
                bStreaming = false;
            }
        }

        /// <summary>
        /// Hands back the path string that a STILL_IMAGE message carried in lParam.
        /// </summary>
        public void FreeStillImageResource(IntPtr resource)
        {
            Marshal.FreeHGlobal(resource);
        }

        public void Uninitialize()
        {
            lock (PollLock)
            {
                if (PollTimer != null)
                {
                    PollTimer.Dispose();
                    PollTimer = null;
                }
                bStreaming = false;
                MsgWnd = IntPtr.Zero;
            }
        }

        private void Poll(object state)
        {
            lock (PollLock)
            {
                if (MsgWnd == IntPtr.Zero)
                {
                    return;
                }

                bool bNowPlugged = Directory.Exists(CameraFolder);
                if (bNowPlugged != bPlugged)
                {
                    bPlugged = bNowPlugged;
                    HW_MSG_VALUE Value = bPlugged ? HW_MSG_VALUE.HARDWARE_PLUGIN : HW_MSG_VALUE.HARDWARE_PLUGOUT;
                    PostMessage(MsgWnd, WM_HARDWARE_MSG, (IntPtr)Value, IntPtr.Zero);
                }

                if (!bStreaming || !bPlugged)
                {
                    return;
                }

                List<string> Images = ListImages();
                // A file that was taken away and dropped in again counts as a new image.
                ReportedFiles.IntersectWith(Images);
                foreach (string FilePath in Images)
                {
                    if (ReportedFiles.Contains(FilePath) || !IsWritten(FilePath))
                    {
                        continue;
                    }
                    ReportedFiles.Add(FilePath);

                    // The receiver frees the string through FreeStillImageResource.
                    IntPtr PathPtr = Marshal.StringToHGlobalUni(FilePath);
                    if (!PostMessage(MsgWnd, WM_HARDWARE_MSG, (IntPtr)HW_MSG_VALUE.STILL_IMAGE, PathPtr))
                    {
                        Marshal.FreeHGlobal(PathPtr);
                    }
                }
            }
        }

        private static List<string> ListImages()
        {
            List<string> Images = new List<string>();
            try
            {
                foreach (string FilePath in Directory.GetFiles(CameraFolder))
                {
                    if (Array.IndexOf(ImageExtensions, Path.GetExtension(FilePath).ToLowerInvariant()) >= 0)
                    {
                        Images.Add(FilePath);
                    }
                }
            }
            catch (Exception)
            {
            }
            return Images;
        }

        /// <summary>
        /// A file that is still being copied in is locked by its writer, so it is reported on a
        /// later poll.
        /// </summary>
        private static bool IsWritten(string FilePath)
        {
            try
            {
                using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return true;
                }
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
