/*
 * Plain data holders shared by the puzzle code: lists of curve points, piece grid entries,
 * saved-game summaries filled by the .egd scan, the full puzzle description, a touch target for
 * double-tap checks, and records of how a drag began. The operation records store the piece or
 * play-area position and the pointer position at the start of an operation. Touch variants also
 * sum movement deltas into a vector, while mouse variants keep only starting values, plus the
 * starting angle for pieces.
 */
using System.Collections.Generic;
using System.Windows;

namespace JigsawPuzzle
{ 
    class BezierParam
    {
        /// <summary>
        /// Points stay in the order they were added through either Add overload.
        /// </summary>
        public List<Point> paramList = new List<Point>();

        public void Add(double x, double y)
        {
            paramList.Add(new Point(x,y));
        }

        public void Add(Point p)
        {
            paramList.Add(p);
        }
    }

    class PieceInfo
    {
        public Point p;
        public int x, y;
        public PieceInfo(Point p, int x, int y)
        {
            this.p = p;
            this.x = x;
            this.y = y;
        }
    }
        
    class ExportedGameDataSummary
    {
        /// <summary>
        /// Starts as true for every summary.
        /// </summary>
        public bool available = true;
        
        public string fileFullname;  
        public string imagePath;     
        public Size imageSize;        
        public string exportedDate;   
        public int totalPieceCount;    
        /// <summary>
        /// Filled by the .egd scan as the number of pieces whose z is 0.
        /// </summary>
        public int solvedPieceCount;  
        public int spendSeconds;     
        public bool rotatable; 
    }
        
    /// <summary>
    /// Every field starts at its default: lists and imagePath are null and numbers are zero until a
    /// caller assigns them.
    /// </summary>
    class PuzzleProperty
    {
        public int horizontalPieceCount;  
        public int verticalPieceCount;    
        public double pieceSize;          
        public List<BezierParam> horizontalParamList;  
        public List<BezierParam> verticalParamList;  
             
        public string imagePath;             
        public Size imageSize;               
        public List<PuzzlePiece> pieceList;  
        public int solvedPieceCount;         
                     
        public double puzzleWidth;
        public double puzzleHeight;

        public int spendSeconds;
        public bool rotatable;               
    }
        
    class TouchTarget
    { 
        public PuzzlePiece puzzlePiece;
        /// <summary>
        /// Environment.TickCount of the last touch on puzzlePiece, used to spot a double tap.
        /// </summary>
        public int tickcount;
    }
            
    /// <summary>
    /// Holds the starting piece position and the starting pointer position; the setters let callers
    /// move these reference points during an operation.
    /// </summary>
    abstract class OperatingPuzzlePieceInfo
    {
        protected Point initialPuzzlePiecePosition;
        protected Point initialOperationPosition;

        public OperatingPuzzlePieceInfo(Point initialPuzzlePiecePosition, Point initialOperationPosition)
        { 
            this.initialPuzzlePiecePosition = initialPuzzlePiecePosition;
            this.initialOperationPosition = initialOperationPosition;
        }

        public Point InitialPuzzlePiecePosition
        {
            get { return initialPuzzlePiecePosition; }
            set { initialPuzzlePiecePosition = value; }
        }
        public Point InitialOperationPosition
        {
            get { return initialOperationPosition; }
            set { initialOperationPosition = value; }
        }
    }

    class TouchOperatingPuzzlePieceInfo : OperatingPuzzlePieceInfo
    {
        /// <summary>
        /// Vector is a struct, so AddTranslation changes this field directly, whereas the
        /// TranslationVector getter returns a copy that cannot be used to alter it.
        /// </summary>
        private Vector translationVector;

        public TouchOperatingPuzzlePieceInfo(Point initialPuzzlePiecePosition, Point initialTouchPosition)
            : base(initialPuzzlePiecePosition, initialTouchPosition)
        {
            translationVector = new Vector(0,0);
        }

        public Vector TranslationVector
        {
            get { return translationVector; }
        }

        /// <summary>
        /// Deltas accumulate: starting from (0,0), calls with (3,4) and then (-1,2) leave (2,6).
        /// </summary>
        public void AddTranslation(double x, double y)
        {
            translationVector.X += x;
            translationVector.Y += y;
        }
    }

    class MouseOperatingPuzzlePieceInfo : OperatingPuzzlePieceInfo
    {
        /// <summary>
        /// Set only in the constructor and exposed read-only.
        /// </summary>
        private double initialPuzzlePieceAngle;

        public MouseOperatingPuzzlePieceInfo(double initialPuzzlePieceAngle, Point initialPuzzlePiecePosition, Point initialMousePosition)
            : base(initialPuzzlePiecePosition, initialMousePosition)
        {
            this.initialPuzzlePieceAngle = initialPuzzlePieceAngle;
        }

        public double InitialPuzzlePieceAngle
        {
            get { return initialPuzzlePieceAngle; }
        }
    }

    abstract class OperatingPlayAreaInfo
    {
        protected Point initialPlayAreaOffset;
        protected Point initialOperationPosition;

        public OperatingPlayAreaInfo(Point initialPlayAreaOffset, Point initialOperationPosition)
        {
            this.initialPlayAreaOffset = initialPlayAreaOffset;
            this.initialOperationPosition = initialOperationPosition;
        }

        public Point InitialPlayAreaOffset
        {
            get { return initialPlayAreaOffset; }
            set { initialPlayAreaOffset = value; }
        }
        public Point InitialOperationPosition
        {
            get { return initialOperationPosition; }
            set { initialOperationPosition = value; }
        }
    }

    /// <summary>
    /// Adds nothing to the base; the mouse path needs only the two starting points.
    /// </summary>
    class MouseOperatingPlayAreaInfo : OperatingPlayAreaInfo
    {
        public MouseOperatingPlayAreaInfo(Point initialPlayAreaOffset, Point initialOperationPosition)
            : base(initialPlayAreaOffset, initialOperationPosition)
        {
        }
    }

    class TouchOperatingPlayAreaInfo : OperatingPlayAreaInfo
    {
        private Vector translationVector;

        public TouchOperatingPlayAreaInfo(Point initialPlayAreaOffset, Point initialOperationPosition)
            : base(initialPlayAreaOffset, initialOperationPosition)
        {
            translationVector = new Vector(0, 0);
        }

        public Vector TranslationVector
        {
            get { return translationVector; }
        }

        public void AddTranslation(double x, double y)
        {
            // Same accumulation as the piece variant: each delta is added to the running total.
            translationVector.X += x;
            translationVector.Y += y;
        }

        /// <summary>
        /// Resets the running total to (0,0); the piece variant has no reset and starts at zero
        /// only in its constructor.
        /// </summary>
        public void ClearTranslation()
        {
            translationVector = new Vector(0, 0);
        }
    }

}
