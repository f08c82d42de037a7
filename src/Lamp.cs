/*
 * Draws a device as one red circle centered one default radius in from its origin, so the circle's
 * bounds start there.
 */
using System.Windows.Media;
using System.Windows;

namespace 线路绘图工具
{
    class Lamp:Device
    {
        public override void CreateDefaultGraphic()
        {
            AddGraphic(new Circle() { Center = new Point(Circle.DefaultRadius, Circle.DefaultRadius),
                                      DefaultBrush = Brushes.Red }, -1);
        }
    }
}
