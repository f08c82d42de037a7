/*
 * A Graphic that is a straight segment between two points in the owner's local coordinates. It
 * starts as a horizontal segment of LineLength from the origin. All lines share two static pens,
 * so LineThickness changes every line at once. IsConnectToPoint records which endpoint matched in
 * ConnectFlag, and that flag drives the red marker, GetConnectPoint and
 * GraphicElement.GetConnectLine. The two points are saved as XML attributes.
 */
using System;
using System.Linq;
using System.Xml;
using System.Windows.Media;
using System.Windows;
using System.Globalization;

namespace 线路绘图工具
{
    public class Line : Graphic
    {
        /// <summary>
        /// The static constructor sets LineLength before any instance exists, so a new line runs
        /// from (0,0) to (100,0) unless LineLength has been changed.
        /// </summary>
        private Point[] points_ = new Point[] { new Point(0, 0), new Point(LineLength, 0) };
        private static Pen DefaultPen_ = new Pen(Brushes.LightBlue, 3);
        private static Pen SelectedPen_ = new Pen(Brushes.Yellow, 3);
        private int connectFlag_ = -1;

        public Line()
        {
            propertyNames_.Add("Pt0");
            propertyNames_.Add("Pt1");
        }

        static Line()
        {
            // Changing LineLength later affects only lines created after the change.
            LineLength = 100;
        }

        public static double LineLength
        {
            get;
            set;
        }

        public static double LineThickness
        {
            get
            {
                return DefaultPen_.Thickness;
            }
            set
            {
                DefaultPen_.Thickness = SelectedPen_.Thickness = value;
            }
        }

        /// <summary>
        /// Returns the live array; writes made through it do not redraw the owner.
        /// </summary>
        public Point[] Points
        {
            get
            {
                return points_;
            }
        }

        public Point Pt0
        {
            get
            {
                return points_[0];
            }
            set
            {
                points_[0] = value;
                // A line may not have an owner yet, for example while it is still being read or
                // built.
                if(element_ != null)
                    element_.InvalidateVisual();
            }
        }

        public Point Pt1
        {
            get
            {
                return points_[1];
            }
            set
            {
                points_[1] = value;
                if (element_ != null)
                    element_.InvalidateVisual();            
            }
        }

        /// <summary>
        /// -1 means no endpoint matched; 0 or 1 is the index of the matched endpoint.
        /// </summary>
        public int ConnectFlag
        {
            get
            {
                return connectFlag_;
            }
        }

        public override void OnRender(DrawingContext dc)
        {
            dc.DrawLine(IsSelected ? SelectedPen_ : DefaultPen_, points_[0], points_[1]);
            if (connectFlag_ >= 0)
            {
                // Draws a 10 by 10 square centred on the connected endpoint.
                Rect r = new Rect(new Point(points_[connectFlag_].X - 5, points_[connectFlag_].Y - 5),
                    new Size(10, 10));
                dc.DrawRectangle(Brushes.Red, null, r);
            }
        }

        /// <summary>
        /// Draws with the given pen and does not draw the connection marker.
        /// </summary>
        public void OnRender(DrawingContext dc, Pen pen)
        {
            dc.DrawLine(pen, points_[0], points_[1]);
        }

        /// <summary>
        /// Pt0 is tested first. When neither endpoint matches, the flag is reset to -1, which
        /// clears an earlier match.
        /// </summary>
        internal bool IsConnectToPoint(Point point, double precision)
        {
            for (int i = 0; i < 2; ++i)
            {
                if (IsPointsMatch(point, points_[i], precision))
                {
                    connectFlag_ = i;
                    return true;
                }
            }
            connectFlag_ = -1;
            return false;
        }

        public Point GetConnectPoint()
        {
            return connectFlag_ >= 0 ? points_[connectFlag_] : new Point();
        }

        public static bool IsPointsMatch(Point point1, Point point2, double precision)
        {
            // The test is a square window that uses a strict comparison. With precision 5, a
            // difference of exactly 5 on either axis does not match.
            return Math.Abs(point1.X - point2.X) < precision
                && Math.Abs(point1.Y - point2.Y) < precision;
        }

        /// <summary>
        /// flag must be 0 or 1. Unlike the Pt setters, this requires element_ to be set.
        /// </summary>
        internal void MovePointTo(int flag, Point point)
        {
            points_[flag] = point;
            element_.InvalidateVisual();
        }

        public override void Offset(double x, double y)
        {
            // Point is a struct. Offset changes the array element in place because array elements
            // are variables.
            points_[0].Offset(x, y);
            points_[1].Offset(x, y);
        }

        public override void Rotate(Point rotatePoint, double angle)
        {
            points_[0] = RotatePoint(rotatePoint, angle, points_[0]);
            points_[1] = RotatePoint(rotatePoint, angle, points_[1]);
        }

        public override void SwapUpDown()
        {
            points_[0].Y = -points_[0].Y;
            points_[1].Y = -points_[1].Y;
        }

        public override void SwapLeftRight()
        {
            points_[0].X = -points_[0].X;
            points_[1].X = -points_[1].X;
        }

        public override void ReadXml(XmlReader reader)
        {
            points_[0] = Point.Parse(reader.GetAttribute("Point0"));
            points_[1] = Point.Parse(reader.GetAttribute("Point1"));
            // Skip moves past the whole Graphic element, so the reading loop in GraphicElement
            // finds the next sibling.
            reader.Skip();
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Point0", points_[0].ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Point1", points_[1].ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Folds in this line's leftmost point, breaking ties on X by the smaller Y, so callers can
        /// carry the result across many lines. Example: start (10,5) with points (10,2) and (40,0)
        /// gives (10,2).
        /// </summary>
        internal Point GetMinLeftPoint(Point resultPoint)
        {
            for (int i = 0; i < 2; ++i)
            {
                if (points_[i].X < resultPoint.X)
                {
                    resultPoint = points_[i];
                }
                else if (points_[i].X == resultPoint.X)
                {
                    if (points_[i].Y < resultPoint.Y)
                    {
                        resultPoint = points_[i];
                    }
                }
            }
            return resultPoint;
        }

        /// <summary>
        /// Mirror of GetMinLeftPoint: the larger X wins, and a tie on X goes to the larger Y.
        /// </summary>
        internal Point GetMaxRightPoint(Point resultPoint)
        {
            for (int i = 0; i < 2; ++i)
            {
                if (points_[i].X > resultPoint.X)
                {
                    resultPoint = points_[i];
                }
                else if (points_[i].X == resultPoint.X)
                {
                    if (points_[i].Y > resultPoint.Y)
                    {
                        resultPoint = points_[i];
                    }
                }
            }
            return resultPoint;
        }
    }
}
