using System.Windows.Input;

namespace 线路绘图工具
{
    /// <summary>
    /// Handles the canvas's mouse input for the current tool.
    /// </summary>
    internal interface ISelector
    {
        void OnMouseLeftButtonDown(MouseButtonEventArgs e, StationCanvas canvas);
        void OnMouseLeftButtonUp(MouseButtonEventArgs e, StationCanvas canvas);
        void OnMouseMove(MouseEventArgs e, StationCanvas canvas);
        void CleanSelectedGraphic(StationCanvas canvas);
    }
}
