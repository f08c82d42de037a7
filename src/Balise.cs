/*
 * Draws a yellow 8 by 16 rectangle with its name centred beneath it, and records a direction and
 * the parent device it belongs to. Saving writes the parent as a name and ID; loading rebuilds it
 * as a placeholder Section carrying only those two values.
 */
using System.Windows;
using System.Windows.Shapes;
using System.Xml;
using System.Windows.Media;
using System.Globalization;

namespace 线路绘图工具
{
   /*
    * 应答器类
    */
   public class Balise : GraphicElement
   {
      private FormattedText formattedName_;
      private Point namePoint_ = new Point(0, 21);

      public Balise()
      {
         propertyNames_.Add("Direction");
      }
      public Section.DefaultDirection Direction { get; set; }
      public IBaliseCreator ParentDevice { get; set; }

      public override void CreateDefaultGraphic()
      {
         AddGraphic(new Rectangle { Left = 0, Top = 0, Width = 8, Height = 16, BackBrush = Brushes.Yellow },-1);
      }

      public override string Name
      {
         get => base.Name;
         set
         {
            base.Name = value;
            formattedName_ = new FormattedText(value, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
               new Typeface("微软雅黑"), 10, Brushes.Silver);

            // Centres the text on the rectangle's middle at x=4, for example text 20 wide starts
            // at 4-10 = -6; Y stays at 21, below the 16-high rectangle.
            namePoint_.X = 4 - formattedName_.Width / 2;

            InvalidateVisual();
         }
      }

      protected override void OnRender(DrawingContext dc)
      {
         base.OnRender(dc);
         dc.DrawText(formattedName_, namePoint_);
      }


      public override void ReadXml(XmlReader reader)
      {
         string parentName = reader.GetAttribute("ParentName");
         int parentId = int.Parse(reader.GetAttribute("ParentID"));

         // The placeholder holds the saved name and ID whatever kind of device was saved.
         ParentDevice = new Section { Name = parentName, ID = parentId };
         Direction = (Section.DefaultDirection)System.Enum.Parse(typeof(Section.DefaultDirection), reader.GetAttribute("Direction"));

         // After this call the rectangle's fill is forced back to yellow, so saved graphics never
         // change its colour.
         base.ReadXml(reader);

         (graphics_[0] as Rectangle).BackBrush = Brushes.Yellow;
      }

      public override void WriteXml(XmlWriter writer)
      {
         writer.WriteAttributeString("ParentName", GetParentName());
         writer.WriteAttributeString("ParentID", GetParentID().ToString());
         writer.WriteAttributeString("Direction", Direction.ToString());

         base.WriteXml(writer);
      }

      private int GetParentID()
      {
         // A parent that is neither a Section nor a SwitchSection, including null, is written as
         // ID -1 and an empty name.
         if (ParentDevice is Section) return (ParentDevice as Section).ID;
         else if (ParentDevice is SwitchSection) return (ParentDevice as SwitchSection).ID;
         else return -1;
      }

      private string GetParentName()
      {
         if (ParentDevice is Section) return (ParentDevice as Section).Name;
         else if (ParentDevice is SwitchSection) return (ParentDevice as SwitchSection).Name;
         else return "";
      }
   }
}
