/*
 * Handles the mouse while a new element is being placed: moving the cursor snaps to a connect
 * point on an element within 10 units, or else follows the cursor, and releasing the left button
 * creates an element at that point through GraphicFactory.
 */
using System.Windows;
using System.Windows.Input;

namespace 线路绘图工具
{
   internal class CreateElementSelector : ISelector
   {
      private GraphicElement connectElement_;
      private Point connectPoint_;
      public GraphicElement ConnectElement
      {
         set
         {
            // Both the old and the new element are redrawn so the highlight moves from one to the
            // other.
            if (connectElement_ != value)
            {
               if (connectElement_ != null)
               {
                  connectElement_.InvalidateVisual();
               }
               if (value != null)
               {
                  value.InvalidateVisual();
               }

               connectElement_ = value;
            }
         }
      }

      public void CleanSelectedGraphic(StationCanvas canvas)
      {
         ConnectElement = null;
      }

      public void OnMouseLeftButtonDown(MouseButtonEventArgs e, StationCanvas canvas)
      { }

      public void OnMouseMove(MouseEventArgs e, StationCanvas canvas)
      {
         ConnectElement = canvas.GetConnectElement(e.GetPosition(canvas), 10);
         if (connectElement_ != null)
         {
            var pt = connectElement_.GetConnectPoint();
            connectPoint_ = connectElement_.TranslatePoint(pt, canvas);
         }
         else
         {
            connectPoint_ = e.GetPosition(canvas);
         }
      }

      public void OnMouseLeftButtonUp(MouseButtonEventArgs e, StationCanvas canvas)
      {
         var element = GraphicFactory.CreateElement(connectPoint_);

         // With a null event argument the element is created but neither added to the canvas nor
         // shown in the property panel.
         if (e != null)
         {
            element.AddToCanvas(canvas);
            MainWindow.Instance.MyPropertyControl.Target = element;
         }
      }
   }
}
