/*
 * Draws a symbol of two short line segments with a circle on each, and links it to up to two track
 * devices, each found by a Section's Name or a RailSwitch's SectionName. Links are saved as names.
 * ReadXml stores placeholder Device objects holding only those names, and LoadDevice must run
 * afterwards with the loaded element list to swap each placeholder for the matching element. Two
 * menu items turn the symbol by the switch angle.
 */
using System;
using System.Windows;
using System.Xml;
using System.Windows.Media;
using System.Xaml;
using System.Windows.Shapes;
using System.Collections.Generic;
using System.Windows.Controls;

namespace 线路绘图工具
{
   public class Axle : GraphicElement, IDelayCreator
   {
      protected static Pen DefaultPen_ = new Pen(Brushes.Gray, 3.0);
      /// <summary>
      /// Index 0 backs Section_1 and index 1 backs Section_2; either may be null when no match is
      /// found.
      /// </summary>
      protected Device[] sections_ = new Device[2];
      public string Section_1
      {
         get { return GetSectionName(sections_[0]); }
         set { SetSectionName(out sections_[0], value); }
      }

      public string Section_2
      {
         get { return GetSectionName(sections_[1]); }
         set { SetSectionName(out sections_[1], value); }
      }

      /// <summary>
      /// Scans the main canvas children in order and keeps the first Section or RailSwitch whose
      /// name matches; if none does, the slot becomes null, so a mistyped name clears the link.
      /// </summary>
      private void SetSectionName(out Device section, string name)
      {
         foreach(var fe in MainWindow.Instance.MainCanvas.Children)
         {
            if(fe is Section)
            {
               if((fe as Section).Name == name)
               {
                  section = fe as Section;
                  return;
               }
            }
            else if(fe is RailSwitch)
            {
               if((fe as RailSwitch).SectionName == name)
               {
                  section = fe as Device;
                  return;
               }
            }
         }
         section = null;
      }
      private string GetSectionName(Device section)
      {
         // An unlinked slot reads as the text "null", which WriteXml then saves as the attribute
         // value.
         if (section == null) return "null";

         if (section is Section) return section.Name;
         else return (section as RailSwitch).SectionName;
      }
      public Axle()
      {
         propertyNames_.Add("Section_1");
         propertyNames_.Add("Section_2");

         AddMenuItem("TurnRight", MenuTurn_Click);
         AddMenuItem("TurnLeft", MenuTurn_Click);
      }

      private void MenuTurn_Click(object sender, RoutedEventArgs e)
      {
         // (20,10) matches the shift CreateDefaultGraphic subtracts from TopLeft, so the turn is
         // about the point where the symbol was placed.
         rotatePoint_.X = 20;
         rotatePoint_.Y = 10;

         var menuItem = sender as MenuItem;
         // Both menu items share this handler, so the header text picks the sign: TurnRight gives
         // +SwitchDegrees, anything else gives the negative.
         Angle = menuItem.Header as string == "TurnRight" ? RailSwitch.SwitchDegrees : -RailSwitch.SwitchDegrees;
      }

      public override void CreateDefaultGraphic()
      {
         // The gap from 19 to 21 splits the line at x=20; OnRender depends on this order, with
         // lines at indices 0 and 1 and circles at 2 and 3.
         AddGraphic(new Line { Pt0 = new Point(0, 0), Pt1 = new Point(19, 0) },-1);
         AddGraphic(new Line { Pt0 = new Point(21, 0), Pt1 = new Point(40, 0) },-1);
         AddGraphic(new Circle { Center = new Point(10, 0), Radius = 4 },-1);
         AddGraphic(new Circle { Center = new Point(30, 0), Radius = 4 },-1);

         TopLeft = TopLeft - new Vector(20, 10);
      }

      protected override void OnRender(DrawingContext dc)
      {
         for(int i = 0; i < 2; i++)
         {
            var line = graphics_[i] as Line;
            dc.DrawLine(DefaultPen_, line.Pt0, line.Pt1);

            var circle = graphics_[i + 2] as Circle;
            // 检测是否被选择
            dc.DrawEllipse(IsSelected ? Brushes.Yellow : Brushes.Gray, null, circle.Center, circle.Radius, circle.Radius);
         }
      }

      public override void WriteXml(XmlWriter writer)
      {
         writer.WriteAttributeString("Section_1", Section_1);
         writer.WriteAttributeString("Section_2", Section_2);
         base.WriteXml(writer);
      }

      public override void ReadXml(XmlReader reader)
      {
         string name = reader.GetAttribute("Section_1");
         string name2 = reader.GetAttribute("Section_2");

         try
         {
            // Only the names are known here; these placeholders keep them until LoadDevice swaps
            // in the real elements.
            sections_[0] = new Device { Name = name };
            sections_[1] = new Device { Name = name2 };
         }
         catch(Exception ex)
         {
            System.Diagnostics.Debug.Print(ex.Message);
         }

         base.ReadXml(reader);
      }

      public void LoadDevice(List<GraphicElement> elements)
      {
         // FindSection returns null when no element matches, for example a saved name of "null",
         // leaving that slot unlinked.
         sections_[0] = FindSection(elements, sections_[0].Name);
         sections_[1] = FindSection(elements, sections_[1].Name);
      }

      private Device FindSection(List<GraphicElement> elements, string name)
      {
         return elements.Find((element) =>
         {
            if (element is Section) return (element as Section).Name == name;
            else if (element is RailSwitch) return (element as RailSwitch).SectionName == name;
            else return false;
         }) as Device;
      }
   }
}
