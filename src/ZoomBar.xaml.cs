/*
 * Turns dragging a vertical grab handle into zoom ratios from 0 to 20, and places the handle for a
 * given ratio, mapping Canvas.Top 424 to ratio 0 and 24 to ratio 20 at 20 units per step. A
 * mouse-down on the handle captures the mouse and records start positions that each move reads
 * until mouse-up.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JigsawPuzzle
{
    public partial class ZoomBar : UserControl
    {
        bool mouseCaptured = false;
        Point mouseDownPos;
        double mouseDownGrabPosY;

        const double MeterGap = 20;

        public ZoomBar()
        {
            InitializeComponent();
        }

        #region ZoomChangedHandler
        public delegate void ZoomChangedHandler(double ratio);
        public event ZoomChangedHandler ZoomChanged;
        #endregion

        /// <summary>
        /// Out-of-range ratios clamp to the ends of the track; ratio 5 puts the handle at Top 324.
        /// </summary>
        public void SetZoomRatio(double ratio)
        {
            double value;
            if (ratio < 0.0)
                value = 0.0;
            else if (ratio > 20.0)
                value = 400.0;
            else
                value = ratio * MeterGap;

            canvasGrab.SetValue(Canvas.TopProperty, (424.0 - value));
        }

        private void canvasGrab_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mouseCaptured = true;
            mouseDownPos = e.GetPosition(canvasRoot);
            mouseDownGrabPosY = (double)canvasGrab.GetValue(Canvas.TopProperty);
            canvasGrab.CaptureMouse();
        }

        /// <summary>
        /// Only raises ZoomChanged; within this class the handle moves only through SetZoomRatio.
        /// Dragging up 100 from Top 324 gives 224, which is ratio 10.
        /// </summary>
        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (mouseCaptured)
            {
                Point mouseOver = e.GetPosition(canvasRoot);
                double grabbedPosY = mouseDownGrabPosY + mouseOver.Y - mouseDownPos.Y;

                if (grabbedPosY < 24.0)
                    grabbedPosY = 24.0;
                else if (grabbedPosY > 424.0)
                    grabbedPosY = 424.0;

                double scale = (424.0 - grabbedPosY) / MeterGap;

                if (ZoomChanged != null)
                    ZoomChanged(scale);
            }
        }

        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            mouseCaptured = false;
            canvasGrab.ReleaseMouseCapture();
        }
    }
}
