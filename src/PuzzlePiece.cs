/*
 * Draws one jigsaw piece inside a control twice the cell size: the outline is built once in the
 * constructor from shared edge-shape lists, and OnApplyTemplate sets the matching slice of a
 * shared image on the template's brush. Neighbouring pieces pick the same list entry for the edge
 * between them, so their shapes fit together. The brush and the rotation exist only after the
 * template is applied. IsSolved tests a drop position against SolvedPos, and CreateSuffleAnimation
 * builds a timeline that moves the piece elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace JigsawPuzzle
{
    class PuzzlePiece : ContentControl
    {
        private static readonly DependencyProperty PathGeometryDataProperty =
            DependencyProperty.Register(
                "PathGeometryData", typeof(PathGeometry),
                typeof(PuzzlePiece), null);

        /// <summary>
        /// Set to pieceSize / 2 so the outline's square body sits centred in the 2 * pieceSize
        /// control: a 100-unit piece gets a 50-unit margin on each side.
        /// </summary>
        private static readonly DependencyProperty PathOffsetProperty =
            DependencyProperty.Register(
                "PathOffset", typeof(double),
                typeof(PuzzlePiece), null);

        /// <summary>
        /// The bezier lists must hold every index that CreatePathGeometry reaches, or construction
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public PuzzlePiece(int column, int row, double pieceSize,
                           int horizontalPieceCount, int verticalPieceCount,
                           List<BezierParam> horizontalBezierParams,
                           List<BezierParam> verticalBezierParams,
                           ImageDrawing drawing,
                           double horizontalPadding, double verticalPadding)
        {
            this.column = column;
            this.row = row;
            this.pieceSize = pieceSize;
            this.imageDrawing = drawing;
            this.horizontalPadding = horizontalPadding;
            this.verticalPadding = verticalPadding;

            this.Width = pieceSize * 2;
            this.Height = pieceSize * 2;

            PathGeometry geometry = CreatePathGeometry(
                                        column, row, pieceSize,
                                        horizontalPieceCount, verticalPieceCount,
                                        horizontalBezierParams, verticalBezierParams);
            SetValue(PathGeometryDataProperty, geometry);
            SetValue(PathOffsetProperty, pieceSize / 2);
        }

        public int Column
        {
            get { return column; }
        }

        public int Row
        {
            get { return row; }
        }

        /// <summary>
        /// Until OnApplyTemplate sets rotation, this reads 0 and ignores writes.
        /// </summary>
        public double RotationAngle
        {
            get
            {
                if (rotation != null)
                    return rotation.Angle;
                else
                    return 0;
            }
            set
            {
                if (rotation != null)
                    rotation.Angle = value;
            }
        }

        public Point SolvedPos
        {
            set { solvedPos = value; }
            get { return solvedPos; }
        }

        /// <summary>
        /// Requires template children named drawingBrush and rotation of the cast types, or this
        /// throws.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            DrawingBrush brush = (DrawingBrush)GetTemplateChild("drawingBrush");
            brush.Drawing = imageDrawing;
            brush.ViewboxUnits = BrushMappingMode.Absolute;
            // Viewbox and Viewport are both 2 * pieceSize square, so the scale is 1. Outline point
            // (0,0) lands on image point (column * pieceSize + horizontalPadding, row * pieceSize
            // + verticalPadding). For pieceSize 100, column 2, row 1 and no padding, the Viewbox
            // is (150, 50, 200, 200), so outline (0,0) shows image point (200, 100).
            brush.Viewbox = new Rect(column * pieceSize - pieceSize / 2 + horizontalPadding,
                                     row * pieceSize - pieceSize / 2 + verticalPadding,
                                     pieceSize * 2, pieceSize * 2);
            brush.ViewportUnits = BrushMappingMode.Absolute;
            brush.Viewport = new Rect(-1 * pieceSize / 2, -1 * pieceSize / 2, pieceSize * 2, pieceSize * 2);
            brush.Freeze();

            rotation = (RotateTransform)GetTemplateChild("rotation");
            rotation.CenterX = Width / 2;
            rotation.CenterY = Height / 2;
        }

        /// <summary>
        /// Traces the outline clockwise from (0,0) as one PolyBezierSegment whose points go in
        /// threes: two control points, then an end point. Straight border edges put their control
        /// points at the ends. Each edge list needs a multiple of three points and must end where
        /// the next edge starts: horizontal ones at (pieceSize, 0) and vertical ones at (0,
        /// pieceSize).
        /// </summary>
        private PathGeometry CreatePathGeometry(int column, int row, double pieceSize,
                                                int horizontalPieceCount, int verticalPieceCount,
                                                List<BezierParam> horizontalBezierParams,
                                                List<BezierParam> verticalBezierParams)
        {
            PathGeometry pg = new PathGeometry();
            PathFigure pf = new PathFigure();
            PolyBezierSegment pbs = new PolyBezierSegment();

            pf.StartPoint = new Point(0, 0);
            if (row == 0)
            {
                // 最上段
                pbs.Points.Add(new Point(0, 0));
                pbs.Points.Add(new Point(pieceSize, 0));
                pbs.Points.Add(new Point(pieceSize, 0));
            }
            else
            {
                // With N = (horizontalPieceCount - 1) + (verticalPieceCount - 1), the index is
                // column - row when that is not negative and N + column - row otherwise. Each
                // diagonal therefore shares one shape, and the list needs N entries. Example:
                // counts 4 and 3 give N = 5; column 2, row 1 gives 6, which is reduced to 1.
                int horizontalParamIndex = (horizontalPieceCount - 1) + (verticalPieceCount - 1) + column - row; 
                if (horizontalParamIndex >= (horizontalPieceCount - 1) + (verticalPieceCount - 1))
                    horizontalParamIndex %= ((horizontalPieceCount - 1) + (verticalPieceCount - 1));
                for (int i = 0; i < horizontalBezierParams[horizontalParamIndex].paramList.Count; i++)
                {
                    pbs.Points.Add(horizontalBezierParams[horizontalParamIndex].paramList[i]);
                }
            }

            if (column == horizontalPieceCount - 1)
            {
                // 最右段
                pbs.Points.Add(new Point(pieceSize, 0));
                pbs.Points.Add(new Point(pieceSize, pieceSize));
                pbs.Points.Add(new Point(pieceSize, pieceSize));
            }
            else
            {
                // Pieces with equal row + column share a right-edge shape; the stored edge runs
                // along x = 0 and is shifted right by pieceSize.
                int verticalParamIndex = (row + column);
                for (int i = 0; i < verticalBezierParams[verticalParamIndex].paramList.Count; i++)
                {
                    Point p = verticalBezierParams[verticalParamIndex].paramList[i];
                    pbs.Points.Add(new Point(p.X + pieceSize, p.Y));
                }
            }

            if (row == verticalPieceCount - 1)
            {
                // 最下段
                pbs.Points.Add(new Point(pieceSize, pieceSize));
                pbs.Points.Add(new Point(0, pieceSize));
                pbs.Points.Add(new Point(0, pieceSize));
            }
            else
            {
                // Equals the top-edge index of the piece below, so both sides of the seam use one
                // entry, shifted down by pieceSize.
                int horizontalParamReverseIndex = (horizontalPieceCount - 1) + (verticalPieceCount - 1) + column - row - 1;
                if (horizontalParamReverseIndex >= (horizontalPieceCount - 1) + (verticalPieceCount - 1))
                    horizontalParamReverseIndex %= ((horizontalPieceCount - 1) + (verticalPieceCount - 1));

                // Starting at Count - 2 skips the end point the pen already stands on and reverses
                // the control points. The points c1, c2, e1, d1, d2, e2 yield d2, d1, e1, c2, c1,
                // and the start point added after the loop completes the last curve.
                for (int i = horizontalBezierParams[horizontalParamReverseIndex].paramList.Count - 2; i >= 0; i--)
                {
                    Point p = horizontalBezierParams[horizontalParamReverseIndex].paramList[i];
                    pbs.Points.Add(new Point(p.X, p.Y + pieceSize));
                }
                pbs.Points.Add(new Point(0, pieceSize));
            }

            if (column == 0)
            {
                // 最左段
                pbs.Points.Add(new Point(0, pieceSize));
                pbs.Points.Add(new Point(0, 0));
                pbs.Points.Add(new Point(0, 0));
            }
            else
            {
                // Matches the right-edge index of the left neighbour and reverses it the same way
                // as the bottom edge.
                int verticalParamReverseIndex = row + column - 1;
                for (int i = verticalBezierParams[verticalParamReverseIndex].paramList.Count - 2; i >= 0; i--)
                {
                    pbs.Points.Add(verticalBezierParams[verticalParamReverseIndex].paramList[i]);
                }
                pbs.Points.Add(new Point(0, 0));
            }

            pf.Segments.Add(pbs);
            pg.Figures.Add(pf);
            pg.Freeze();

            return pg;
        }

        /// <summary>
        /// Both offsets from SolvedPos must be strictly under pieceSize / 10 (8 units for pieceSize
        /// 80), and the angle must be within 10 degrees of 0, read on a 0 to 360 scale.
        /// </summary>
        public bool IsSolved(double x, double y, double angle)
        {
            if (Math.Abs(solvedPos.X - x) < pieceSize / 10 &&
                Math.Abs(solvedPos.Y - y) < pieceSize / 10 &&
                (angle < 10 || angle > 350))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a timeline that has not been started; all of its children begin at once and hold
        /// their end values.
        /// </summary>
        public ParallelTimeline CreateSuffleAnimation(double destX, double destY, double r, int horizontalCount, int verticalCount)
        {
            // プロパティ指定
            PropertyPath rotatePath = new PropertyPath("(0).(1)",
                                UIElement.RenderTransformProperty,
                                RotateTransform.AngleProperty);
            PropertyPath zorderPath = new PropertyPath("(0).(1)",
                                Shape.StrokeProperty,
                                SolidColorBrush.ColorProperty);

            // Canvas.Left and Canvas.Top must be set: an unset one reads as NaN, and
            // TimeSpan.FromMilliseconds then throws.
            double left = (double)GetValue(Canvas.LeftProperty);
            double top = (double)GetValue(Canvas.TopProperty);
            // Takes 1.5 ms per unit of distance: moving from (0,0) to (300,400) covers 500 units
            // and takes 750 ms.
            Duration duration = new Duration(TimeSpan.FromMilliseconds(
                Math.Sqrt((destX - left) * (destX - left) + (destY - top) * (destY - top)) * 1.5));
            ParallelTimeline ptl = new ParallelTimeline();
            ptl.BeginTime = TimeSpan.FromMilliseconds(0);

            DoubleAnimation daLeft = new DoubleAnimation(left, destX, duration, FillBehavior.HoldEnd);
            daLeft.DecelerationRatio = 0.5d;
            Storyboard.SetTarget(daLeft, this);
            Storyboard.SetTargetProperty(daLeft, new PropertyPath(Canvas.LeftProperty));
            ptl.Children.Add(daLeft);

            DoubleAnimation daTop = new DoubleAnimation(top, destY, duration, FillBehavior.HoldEnd);
            daTop.DecelerationRatio = 0.5d;
            Storyboard.SetTarget(daTop, this);
            Storyboard.SetTargetProperty(daTop, new PropertyPath(Canvas.TopProperty));
            ptl.Children.Add(daTop);

            // An angle of zero adds no rotation child. Otherwise the angle runs from 0 to r, and
            // canvasRoot's RenderTransform must be a RotateTransform for rotatePath to resolve.
            if (r != 0)
            {
                Canvas canvas = (Canvas)GetTemplateChild("canvasRoot");

                DoubleAnimation daAngle = new DoubleAnimation(0, r, duration, FillBehavior.HoldEnd);
                daAngle.DecelerationRatio = 0.5d;
                Storyboard.SetTarget(daAngle, canvas);
                Storyboard.SetTargetProperty(daAngle, rotatePath);
                ptl.Children.Add(daAngle);
            }

            Path p = (Path)GetTemplateChild("mainPath");
            // Has zero length, so mainPath's stroke turns black as soon as the timeline starts;
            // its Stroke must be a SolidColorBrush.
            ColorAnimation caZOrder = new ColorAnimation(
                Colors.Gray, Colors.Black,
                new Duration(TimeSpan.FromMilliseconds(0)), FillBehavior.HoldEnd);
            Storyboard.SetTarget(caZOrder, p);
            Storyboard.SetTargetProperty(caZOrder, zorderPath);
            ptl.Children.Add(caZOrder);

            return ptl;
        }

        int column;
        int row;
        double pieceSize;
        double horizontalPadding;
        double verticalPadding;
        ImageDrawing imageDrawing;
        RotateTransform rotation;
        Point solvedPos;
    }
}
