using System.Collections.Generic;
using System.Windows;

namespace 线路绘图工具
{
    /// <summary>
    /// A track device that gives its left and right end points in canvas coordinates.
    /// </summary>
    public interface IConnectAble
    {
        void GetLeftPoints(List<Point> points);
        void GetRightPoints(List<Point> points);
    }
}
