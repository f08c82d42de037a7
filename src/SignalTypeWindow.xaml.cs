/*
 * Dialog that picks a signal's IOType from sixteen radio buttons. It checks the current type on
 * open and writes the chosen index back only when OK is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace 线路绘图工具
{
    /// <summary>
    /// SignalTypeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SignalTypeWindow : Window
    {
        private RadioButton[] radios_;
        private Signal signal_;

        public SignalTypeWindow(Signal signal)
        {
            InitializeComponent();
            signal_ = signal;
            // The enum value is used directly as an array index, so it must lie in 0 to 15 to
            // select a radio.
            int index = (int)signal.IOType;
            radios_ = new RadioButton[16] {Radio_0, Radio_1, Radio_2, Radio_3, Radio_4, Radio_5, Radio_6,
                Radio_7, Radio_8, Radio_9, Radio_10, Radio_11, Radio_12, Radio_13, Radio_14, Radio_15};
            radios_[index].IsChecked = true;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // The index of the first checked radio is cast back to SignalType. If none is checked,
            // IOType keeps its old value.
            for (int i = 0; i < radios_.Length; i++)
            {
                if (radios_[i].IsChecked == true)
                {
                    signal_.IOType = (Signal.SignalType)i;
                    break;
                }
            }
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
