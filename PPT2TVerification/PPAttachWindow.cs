using System;
using System.Windows;
using System.Windows.Media;

namespace PPT2TVerification
{
    /// <summary>
    /// A borderless window, owned by the window that holds the target, laid over the target
    /// element's area on screen. Its handle serves the hardware as the live-view window. It shows
    /// itself, so the handle exists once the constructor returns.
    /// </summary>
    public class PPAttachWindow : Window
    {
        private FrameworkElement PlacementTarget;

        public PPAttachWindow(FrameworkElement target)
        {
            PlacementTarget = target;

            this.WindowStyle = WindowStyle.None;
            this.ResizeMode = ResizeMode.NoResize;
            this.ShowInTaskbar = false;
            this.ShowActivated = false;
            this.Background = Brushes.Black;
            this.Owner = Window.GetWindow(target);

            // The owner's moves and any layout pass move the window along with the target.
            this.Owner.LocationChanged += Owner_PlacementChanged;
            this.Owner.StateChanged += Owner_PlacementChanged;
            PlacementTarget.LayoutUpdated += Owner_PlacementChanged;

            this.Show();
            UpdatePlacement();
        }

        private void Owner_PlacementChanged(object sender, EventArgs e)
        {
            UpdatePlacement();
        }

        /// <summary>
        /// PointToScreen gives device pixels, and Left and Top take device-independent units, so
        /// the corner is converted back through the target's DPI transform.
        /// </summary>
        private void UpdatePlacement()
        {
            PresentationSource source = PresentationSource.FromVisual(PlacementTarget);
            if (source == null)
            {
                return;
            }

            Point topLeft = PlacementTarget.PointToScreen(new Point(0, 0));
            topLeft = source.CompositionTarget.TransformFromDevice.Transform(topLeft);

            this.Left = topLeft.X;
            this.Top = topLeft.Y;
            this.Width = PlacementTarget.ActualWidth;
            this.Height = PlacementTarget.ActualHeight;
        }

        protected override void OnClosed(EventArgs e)
        {
            this.Owner.LocationChanged -= Owner_PlacementChanged;
            this.Owner.StateChanged -= Owner_PlacementChanged;
            PlacementTarget.LayoutUpdated -= Owner_PlacementChanged;
            base.OnClosed(e);
        }
    }
}
