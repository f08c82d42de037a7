/*
 * A circle graphic kept as a centre and radius, drawn yellow when selected and otherwise in its
 * DefaultBrush with a white outline. Moves and mirror flips change only the centre; mirroring
 * negates one coordinate, so it flips about the owner's origin.
 */
using System.Windows;
using System.Xml;
using System.Windows.Media;
using System.Globalization;

namespace 线路绘图工具
{
   /*
    * 圆，用于表示停车点和连接点
    */
   public class Circle : Graphic
   {
      public Circle()
      {
         propertyNames_.Add("Center");
         propertyNames_.Add("Radius");

         Radius = DefaultRadius;
      }
      /// <summary>
      /// Runs before any instance is made, so the instance constructor reads DefaultRadius as 7
      /// unless it has been changed since.
      /// </summary>
      static Circle()
      {
         CirclePen_ = new Pen(Brushes.White, 1);
         DefaultRadius = 7;
      }

      public static double DefaultRadius { get; set; }

      protected static Pen CirclePen_;
      protected Point center_;
      public Point Center
      {
         get { return center_; }
         set { center_ = value; }
      }

      public double Radius { get; set; }
      public Brush DefaultBrush = Brushes.Black;



      public override void OnRender(DrawingContext dc)
      {
         dc.DrawEllipse(IsSelected ? Brushes.Yellow : DefaultBrush, CirclePen_, center_, Radius, Radius);
      }

      /// <summary>
      /// Draws with the given brush regardless of selection.
      /// </summary>
      public void OnRender(DrawingContext dc, Brush brush)
      {
         dc.DrawEllipse(brush, CirclePen_, center_, Radius, Radius);
      }

      public override void Offset(double x, double y)
      {
         center_.Offset(x, y);
      }

      public override void SwapUpDown()
      {
         // For example a centre at (3,5) becomes (3,-5); the radius is unchanged.
         center_.Y = -center_.Y;
      }

      public override void SwapLeftRight()
      {
         center_.X = -center_.X;
      }

      public override void ReadXml(XmlReader reader)
      {
         center_ = Point.Parse(reader.GetAttribute("Center"));
         Radius = double.Parse(reader.GetAttribute("Radius"));
         reader.Skip();
      }

      public override void WriteXml(XmlWriter writer)
      {
         // Point.Parse reads the invariant culture, so the centre is written in it.
         writer.WriteAttributeString("Center", center_.ToString(CultureInfo.InvariantCulture));
         writer.WriteAttributeString("Radius", Radius.ToString());
      }
   }
}
