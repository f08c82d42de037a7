/*
 * A device drawn as a light grey rectangle, 80 by 32 by default, with its name in 14-point text
 * centred inside. The name turns red when HasPassword is set and black otherwise, and both the
 * Name setter and the HasPassword setter reapply that colour, so either order of assignment gives
 * the same result.
 */
using System.Windows;
using System.Xml;
using System.Windows.Media;
using System.Windows.Shapes;

namespace 线路绘图工具
{
   public class CommandButton : Device
   {
      static CommandButton()
      {
         DefaultBrush_ = Brushes.LightGray;
         DefaultPen_ = new Pen(Brushes.Gray, 1);

         DefaultWidth = 80;
         DefaultHeight = 32;
      }
      public static double DefaultWidth { get; set; }
      public static double DefaultHeight { get; set; }

      private static Brush DefaultBrush_;
      private static Pen DefaultPen_;

      private bool hasPassword_;
      public bool HasPassword
      {
         get { return hasPassword_; }
         set
         {
            hasPassword_ = value;
            formattedName_.SetForegroundBrush(hasPassword_ ? Brushes.Red : Brushes.Black);
            InvalidateVisual();
         }
      }
      public override string Name
      {
         get => base.Name;
         set
         {
            base.Name = value;
            formattedName_.SetForegroundBrush(hasPassword_ ? Brushes.Red : Brushes.Black);
            formattedName_.SetFontSize(14);
            SetDefaultNamePos();
         }
      }

      public CommandButton()
      {
         HasPassword = false;
         propertyNames_.Add("HasPassword");
      }

      public override void CreateDefaultGraphic()
      {
         var rect = new Rectangle { Width = DefaultWidth, Height = DefaultHeight, BackBrush = DefaultBrush_, BorderPen = DefaultPen_ };
         AddGraphic(rect, -1);
      }

      public override void SetDefaultNamePos()
      {
         // Name can be set before CreateDefaultGraphic adds the rectangle; then the position is
         // left as it was.
         if (graphics_.Count > 0)
         {
            var rc = graphics_[0] as Rectangle;
            // Centres the name inside the button where it lies, for example (80-40)/2 = 20 for text
            // 40 wide at Left 0.
            namePoint_ = new Point(rc.Left + (rc.Width - formattedName_.Width) / 2, rc.Top + (rc.Height - formattedName_.Height) / 2);
         }
      }
      public override void ReadXml(XmlReader reader)
      {
         // Read first so that if base reading sets Name, the Name setter already sees the saved
         // flag.
         HasPassword = bool.Parse(reader.GetAttribute("HasPassword"));
         base.ReadXml(reader);
         var rc = graphics_[0] as Rectangle;
         // After base reading, the rectangle's fill and border are put back to the class defaults;
         // the as-cast skips this when the first graphic is not a Rectangle.
         if (rc != null)
         {
            rc.BackBrush = DefaultBrush_;
            rc.BorderPen = DefaultPen_;
         }
      }

      public override void WriteXml(XmlWriter writer)
      {
         writer.WriteAttributeString("HasPassword", hasPassword_.ToString());
         base.WriteXml(writer);
      }
   }
}
