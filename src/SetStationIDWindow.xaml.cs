/*
 * Modal dialog that is its own DataContext, so its XAML binds to StationID; OK and Cancel set
 * DialogResult, which closes a window opened with ShowDialog.
 */
using System.Windows;

namespace 线路绘图工具
{
    /// <summary>
    /// SetStationIDWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SetStationIDWindow : Window
    {
        public int StationID { get; set; }

        public SetStationIDWindow()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
