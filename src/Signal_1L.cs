/*
 * Draws the single-lamp signal: a post from Y = Margin to (0, Margin - 2R), then a lamp of radius
 * R centred at half that height, just left of the post, filled with defaultBrush_.
 */
using System.Windows;

namespace 线路绘图工具
{
    /// <summary>
    /// 单双灯显示的信号机
    /// </summary>
    public class Signal_1L : Signal
    {
        #region 方法
        public override void CreateDefaultGraphic()
        {
            Line line = new Line();
            line.Points[0].Y = Signal.Margin;
            line.Points[1] = new Point(0, Signal.Margin - Circle.DefaultRadius * 2);
            // The line is added first, so graphics_[1] is the lamp, which Signal_1H shifts.
            AddGraphic(line, -1);

            Circle signalCircle = new Circle()
            {
                Center = new Point(-Circle.DefaultRadius - 1,// 半径外偏移1个像素
                Signal.Margin - Circle.DefaultRadius), DefaultBrush = defaultBrush_
            };
            AddGraphic(signalCircle, -1);
        }
        #endregion
    }
}
