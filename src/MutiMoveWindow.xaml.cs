/*
 * Dialog for entering an X and Y offset: it binds to its own OffsetX and OffsetY, and Yes closes
 * it with DialogResult true, Cancel with false.
 */
using System.Windows;
using System.Windows.Controls;

namespace 线路绘图工具
{
    /// <summary>
    /// MutiMoveWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MutiMoveWindow : Window
    {
        public int OffsetX 
        {
            get;
            set;
        }
        public int OffsetY 
        {
            get;
            set;
        }
        public MutiMoveWindow()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
