/*
 * Reuses Signal_1L's post and lamp, moves the lamp one radius further left to X = -2R - 1, and
 * adds a horizontal bar at lamp-centre height toward X = -R.
 */
using System.Windows;

namespace 线路绘图工具
{
    public class Signal_1H : Signal_1L
    {
        #region 方法
        public override void CreateDefaultGraphic()
        {
            base.CreateDefaultGraphic();
            Circle signalCircle = graphics_[1] as Circle;
            signalCircle.Offset(-Circle.DefaultRadius, 0);

            Line line = new Line();
            line.Points[0].Y = Signal.Margin - Circle.DefaultRadius;
            line.Points[1] = new Point(-Circle.DefaultRadius, Signal.Margin - Circle.DefaultRadius);
            AddGraphic(line, -1);
        }
        #endregion
    }
}
