using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace AlvoNor
{
    public class Util
    {
        public static double dpiXRatio = 0;
        public static double dpiYRatio = 0;

        /// <summary>
        /// Runs once: after the first window sets the ratios, later calls and DPI changes are
        /// ignored. M11 and M22 are device pixels per unit, for example 1.5 at 144 DPI.
        /// </summary>
        public static void GetDpiSetting(Window target)
        {

            if ((dpiXRatio > 0) ||(dpiYRatio > 0))
            {
                return;
            }

            var toDevice = PresentationSource.FromVisual(target).CompositionTarget.TransformToDevice;
            dpiXRatio = toDevice.M11;
            dpiYRatio = toDevice.M22;

        }

        /// <summary>
        /// Waits the given milliseconds inside a nested dispatcher loop, so layout, rendering and
        /// other pending work go on during the pause. Call it on the UI thread.
        /// </summary>
        public static void KSleep(int milliseconds)
        {
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(milliseconds);
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                frame.Continue = false;
            };
            timer.Start();
            Dispatcher.PushFrame(frame);
        }
    }
}
