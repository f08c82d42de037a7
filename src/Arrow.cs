using System.Windows;
using System.Xml;
using System.Windows.Media;

namespace 线路绘图工具
{
   internal class Arrow : Graphic
   {
      /// <summary>
      /// Seven outline points of an arrow whose tip is at the origin and which points left: head
      /// corners at x=10, shaft running to x=30.
      /// </summary>
      private Point[] pts_ = new Point[7];
      private PathGeometry geo_;
      private bool isLeft_ = true;
      public bool IsLeft
      {
         get { return isLeft_; }
         set
         {
            // Only a real change flips the points, so assigning the same value twice never mirrors
            // the arrow back. SwapLeftRight turns isLeft_ over.
            if (value != isLeft_)
            {
               SwapLeftRight();
            }
         }
      }

      public Arrow()
      {
         pts_[0] = new Point(0.0, 0.0);
         pts_[1] = new Point(10.0, -10.0);
         pts_[2] = new Point(10.0, -5.0);
         pts_[3] = new Point(30.0, -5.0);
         pts_[4] = new Point(30.0, 5.0);
         pts_[5] = new Point(10.0, 5.0);
         pts_[6] = new Point(10.0, 10.0);

         // Lists IsLeft among the properties the property panel shows.
         propertyNames_.Add("IsLeft");

         CreateGeometry();
      }

      private void CreateGeometry()
      {
         var linesegs = new LineSegment[6];
         for(int i = 0; i < 6; i++)
         {
            linesegs[i] = new LineSegment(pts_[i + 1], true);
         }

         // The figure starts at pts_[0] and is closed, so six segments through pts_[1..6] are
         // enough to complete the outline.
         var pathFigure = new PathFigure(pts_[0], linesegs, true);
         geo_ = new PathGeometry(new PathFigure[] { pathFigure});
      }

      public override void OnRender(DrawingContext dc)
      {
         dc.DrawGeometry(Brushes.Yellow, null, geo_);
      }

      /// <summary>
      /// Mirrors about x=0, for example (30,-5) becomes (-30,-5), and turns isLeft_ over;
      /// calling it twice restores the original shape.
      /// </summary>
      public override void SwapLeftRight()
      {
         isLeft_ = !isLeft_;
        for(int i = 0; i < 7; i++)
         {
            pts_[i].X = -pts_[i].X;
         }

         // PathGeometry does not follow changes to pts_, so it is rebuilt after the points are
         // mirrored.
         CreateGeometry();

         element_.InvalidateVisual();
      }
      public override void ReadXml(XmlReader reader)
      {
         // The setter mirrors only when the stored value differs from the default true, so a saved
         // false flips the arrow once.
         IsLeft = bool.Parse(reader.GetAttribute("IsLeft"));
         reader.Skip();
      }
      public override void WriteXml(XmlWriter writer)
      {
         writer.WriteAttributeString("IsLeft", isLeft_.ToString());
      }
   }
}
