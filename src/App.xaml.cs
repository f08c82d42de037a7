using System.Windows;

namespace 线路绘图工具
{
    public partial class App : Application
    {
    }
}
