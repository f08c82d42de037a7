/*
 * Adds a second lamp to Signal_1L at X = -3R - 1, one diameter left of the first lamp at -R - 1,
 * so the two lamps touch.
 */
using System.Windows;

namespace 线路绘图工具
{
    public class Signal_2L : Signal_1L
    {
        #region 方法
        public override void CreateDefaultGraphic()
        {
            base.CreateDefaultGraphic();
            Circle signalCircle = new Circle()
            {
                Center = new Point(-Circle.DefaultRadius * 3 - 1,// 半径外偏移1个像素
                Signal.Margin - Circle.DefaultRadius)
            };
            AddGraphic(signalCircle, -1);
        }
        #endregion
    }
}
