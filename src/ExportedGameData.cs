/*
 * Defines the XML shape of a saved game for XmlSerializer. The root holds export date, grid
 * counts, piece size, elapsed seconds and rotatable flag as attributes, plus child elements image,
 * foundation (horizontal and vertical lists of six-point parameters) and pieces. Every class is
 * public with a parameterless constructor, which XmlSerializer needs to rebuild the tree on load.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows;

namespace JigsawPuzzle
{
    public class ExportedGameData
    {
        [XmlAttribute]
        public string exported_date;
        [XmlAttribute]
        public int horizontal_piece_count;
        [XmlAttribute]
        public int vertical_piece_count;
        [XmlAttribute]
        public double piece_size;
        [XmlAttribute]
        public int spend_seconds;
        
        [XmlElement("image", typeof(ExportedImageInfo))]
        public ExportedImageInfo imageInfo;

        /// <summary>
        /// Written as a foundation element containing horizontal and vertical children.
        /// </summary>
        [XmlElement("foundation", typeof(ExportedBezier))]
        public ExportedBezier bezier;

        [XmlElement("pieces", typeof(ExportedPieceList))]
        public ExportedPieceList pieceList; 

        /// <summary>
        /// XmlSerializer runs this initializer before reading attributes, so a file without a
        /// rotatable attribute loads as true.
        /// </summary>
        [XmlAttribute]
        public bool rotatable = true;
    }

    public class ExportedImageInfo
    {
        [XmlAttribute]
        public string path;
        [XmlAttribute]
        public double width;
        [XmlAttribute]
        public double height;
    }

    public class ExportedBezier
    {        
        [XmlElement("horizontal", typeof(ExportedBezierParamList))]
        public ExportedBezierParamList horizontal;
        [XmlElement("vertical", typeof(ExportedBezierParamList))]
        public ExportedBezierParamList vertical;
    }

    public class ExportedBezierParamList
    {
        /// <summary>
        /// XmlElement on a list yields repeated param elements directly under horizontal or
        /// vertical, with no wrapper element.
        /// </summary>
        [XmlElement("param", typeof(ExportedBezierParam))]
        public List<ExportedBezierParam> bezierParams;
    }
    /// <summary>
    /// Flattens six points into twelve attributes so each one serializes as a plain number.
    /// </summary>
    public class ExportedBezierParam
    {
        [XmlAttribute]
        public double p1x;
        [XmlAttribute]
        public double p1y;
        [XmlAttribute]
        public double p2x;
        [XmlAttribute]
        public double p2y;
        [XmlAttribute]
        public double p3x;
        [XmlAttribute]
        public double p3y;
        [XmlAttribute]
        public double p4x;
        [XmlAttribute]
        public double p4y;
        [XmlAttribute]
        public double p5x;
        [XmlAttribute]
        public double p5y;
        [XmlAttribute]
        public double p6x;
        [XmlAttribute]
        public double p6y;

        /// <summary>
        /// XmlSerializer calls this constructor on load, then fills the attributes.
        /// </summary>
        public ExportedBezierParam()
        { 
        }
        
        /// <summary>
        /// Copies each point's X and Y into the matching pNx and pNy fields, in argument order.
        /// </summary>
        public ExportedBezierParam(Point p1, Point p2, Point p3, Point p4, Point p5, Point p6)
        {
            p1x = p1.X;
            p1y = p1.Y;
            p2x = p2.X;
            p2y = p2.Y;
            p3x = p3.X;
            p3y = p3.Y;
            p4x = p4.X;
            p4y = p4.Y;
            p5x = p5.X;
            p5y = p5.Y;
            p6x = p6.X;
            p6y = p6.Y;
        }
    }

    public class ExportedPieceList
    {
        /// <summary>
        /// Each piece is a repeated piece element directly inside pieces.
        /// </summary>
        [XmlElement("piece", typeof(ExportedPiece))]
        public List<ExportedPiece> pieces;
    }

    public class ExportedPiece
    {
        [XmlAttribute]
        public int x;
        [XmlAttribute]
        public int y;
        [XmlAttribute]
        public double px;
        [XmlAttribute]
        public double py;
        [XmlAttribute]
        public double r;
        /// <summary>
        /// The summary scan treats a piece as solved only when this is 0.
        /// </summary>
        [XmlAttribute]
        public int z;

        /// <summary>
        /// Needed by XmlSerializer to create pieces during deserialization.
        /// </summary>
        public ExportedPiece()
        { 
        }

        public ExportedPiece(int x, int y, double px, double py, double r, int z)
        {
            this.x = x;
            this.y = y;
            this.px = px;
            this.py = py;
            this.r = r;
            this.z = z;
        }
    }

}
