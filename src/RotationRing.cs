/*
 * Draws a ring control four piece-sizes across and adds two translucent arrow shapes to the
 * template's canvas once the template is applied. The arrows are sized from the control, so Width
 * and Height must be set, as the constructor does, before OnApplyTemplate runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace JigsawPuzzle
{
    class RotationRing : ContentControl
    {
        public RotationRing(double pieceSize)
        {
            Width = pieceSize * 4;
            Height = pieceSize * 4;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Throws if the template lacks an Ellipse named ellipse or a Canvas named canvasRoot;
            // the ellipse is stretched to fill the control.
            Ellipse ellipse = (Ellipse)Template.FindName("ellipse", this);
            ellipse.Width = Width;
            ellipse.Height = Height;

            Canvas canvas = (Canvas)Template.FindName("canvasRoot", this);

            Path path = new Path();
            // White at alpha 48 of 255, so the arrows show only faintly over what lies beneath.
            path.Fill = new SolidColorBrush(Color.FromArgb(48, 255, 255, 255));
            path.Data = CreateArrowGeometryLeft();
            canvas.Children.Add(path);

            path = new Path();
            path.Fill = new SolidColorBrush(Color.FromArgb(48, 255, 255, 255));
            path.Data = CreateArrowGeometryRight();
            canvas.Children.Add(path);
        }

        /// <summary>
        /// Coordinates are tenths of Width and Height. An outer curve runs from (2,3), bulging out
        /// to x 1, to (2,7); an arrowhead passes through (0.5,6) and (1,6); an inner curve rises to
        /// (1,4); the figure ends at (0.5,4). With pieceSize 50 the control is 200 wide, so one
        /// tenth is 20 and the start is (40,60).
        /// </summary>
        private PathGeometry CreateArrowGeometryLeft()
        {
            PathGeometry pg = new PathGeometry();
            PathFigure pf = new PathFigure();
            LineSegment ls;
            QuadraticBezierSegment qbs;

            pf.StartPoint = new Point(Width / 10 * 2, Height / 10 * 3);
            qbs = new QuadraticBezierSegment(
                new Point(Width / 10 * 1, Height / 10 * 5),
                new Point(Width / 10 * 2, Height / 10 * 7), true);
            pf.Segments.Add(qbs);
            ls = new LineSegment(new Point(Width / 10 * 0.5, Height / 10 * 6), true);
            pf.Segments.Add(ls);
            ls = new LineSegment(new Point(Width / 10 * 1.0, Height / 10 * 6), true);
            pf.Segments.Add(ls);
            qbs = new QuadraticBezierSegment(
                new Point(Width / 10 * 0.7, Height / 10 * 5),
                new Point(Width / 10 * 1, Height / 10 * 4), true);
            pf.Segments.Add(qbs);
            ls = new LineSegment(new Point(Width / 10 * 0.5, Height / 10 * 4), true);
            pf.Segments.Add(ls);

            pg.Figures.Add(pf);
            pg.Freeze();

            return pg;
        }

        /// <summary>
        /// Mirrors the left arrow about the vertical centre line: each x tenth is 10 minus the left
        /// one, so 2 becomes 8 and 0.7 becomes 9.3.
        /// </summary>
        private PathGeometry CreateArrowGeometryRight()
        {
            PathGeometry pg = new PathGeometry();
            PathFigure pf = new PathFigure();
            LineSegment ls;
            QuadraticBezierSegment qbs;

            pf.StartPoint = new Point(Width / 10 * 8, Height / 10 * 3);
            qbs = new QuadraticBezierSegment(
                new Point(Width / 10 * 9, Height / 10 * 5),
                new Point(Width / 10 * 8, Height / 10 * 7), true);
            pf.Segments.Add(qbs);
            ls = new LineSegment(new Point(Width / 10 * 9.5, Height / 10 * 6), true);
            pf.Segments.Add(ls);
            ls = new LineSegment(new Point(Width / 10 * 9.0, Height / 10 * 6), true);
            pf.Segments.Add(ls);
            qbs = new QuadraticBezierSegment(
                new Point(Width / 10 * 9.3, Height / 10 * 5),
                new Point(Width / 10 * 9, Height / 10 * 4), true);
            pf.Segments.Add(qbs);
            ls = new LineSegment(new Point(Width / 10 * 9.5, Height / 10 * 4), true);
            pf.Segments.Add(ls);

            pg.Figures.Add(pf);
            pg.Freeze();

            return pg;
        }
    }
}
