/*
 * Base class for one drawable shape owned by a GraphicElement. The element forwards rendering,
 * moving, rotating, mirroring and XML reading and writing to each of its graphics, and subclasses
 * override the empty virtual hooks they need. A static table, filled once by reflection over
 * Brushes, maps brush names to brushes and back again. IsSelected is read from the owning element,
 * so Element must be set before a graphic is drawn.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Windows.Media;
using System.Windows;

namespace 线路绘图工具
{
    public class Graphic : IXmlSerializable, ISetProperty
    {
        /// <summary>
        /// Keyed by each public property name of Brushes, and filled by the static constructor
        /// before any instance or static member is used.
        /// </summary>
        protected static Dictionary<string, Brush> ColorDict_
            = new Dictionary<string, Brush>();
        protected GraphicElement element_;

        static Graphic()
        {
            InitializeColorDict();
        }

        public static Dictionary<string, Brush> ColorDict
        {
            get
            {
                return ColorDict_;
            }
        }

        public bool IsSelected
        {
            get
            {
                // Throws when element_ is still null, so a graphic cannot answer this before it is
                // attached.
                return element_.IsSelected;
            }
        }

        public List<string> PropertyNames
        {
            get
            {
                return propertyNames_;
            }
        }

        public GraphicElement Element
        {
            get
            {
                return element_;
            }
            set
            {
                element_ = value;
            }
        }

        private static void InitializeColorDict()
        {
            Type brushes = typeof(Brushes);
            System.Reflection.PropertyInfo[] propertys = brushes.GetProperties();
            foreach (var property in propertys)
            {
                ColorDict_.Add(property.Name, (Brush)property.GetValue(null, null));
            }
        }

        /// <summary>
        /// Reverse lookup by reference, because Brush does not override ==. A brush that is not one
        /// of the shared Brushes instances yields the empty string, even if its color is equal.
        /// </summary>
        public static string GetBrushName(Brush brush)
        {
            string brushName = "";
            foreach (var pair in ColorDict_)
            {
                if (pair.Value == brush)
                {
                    brushName = pair.Key;
                    break;
                }
            }
            return brushName;
        }

        public virtual void OnRender(DrawingContext dc)
        {}

        public virtual void Offset(double x, double y)
        { }

        public virtual void Rotate(Point rotatePoint, double angle)
        { }

        public virtual void SwapUpDown()
        { }

        public virtual void SwapLeftRight()
        { }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public virtual void ReadXml(XmlReader reader)
        { }

        public virtual void WriteXml(XmlWriter writer)
        { }

        /// <summary>
        /// Rotates sourcePoint by angle degrees about rotatePoint. Atan only covers -90° to 90°, so
        /// distance is negated when dx &lt; 0 to reach the left half. Example: pivot (0,0), source
        /// (-1,0), angle 90 gives distance -1, sourceAngle 0, angle2 π/2, and the result is (0,-1).
        /// </summary>
        protected Point RotatePoint(Point rotatePoint, double angle, Point sourcePoint)
        {
            double dis_x = sourcePoint.X - rotatePoint.X;
            double dis_y = sourcePoint.Y - rotatePoint.Y;
            double distance = Math.Sqrt(dis_x * dis_x + dis_y * dis_y);
            if (dis_x < 0)
            {
                distance = -distance;
            }
            // A zero dx would divide by zero, so a vertical offset is given ±π/2 directly, with
            // the sign taken from dy.
            double sourceAngle = dis_x == 0 ? (dis_y < 0 ? -Math.PI / 2 : Math.PI / 2) : Math.Atan(dis_y / dis_x);
            double angle2 = sourceAngle + Math.PI / 180 * angle;
            return new Point(
                distance * Math.Cos(angle2) + rotatePoint.X,
                distance * Math.Sin(angle2) + rotatePoint.Y
                );
        }

        protected List<string> propertyNames_ = new List<string>();
    }
}
