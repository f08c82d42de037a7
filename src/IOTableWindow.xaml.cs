/*
 * Edits two stacks of IO boards, one for inputs and one for outputs, each board holding
 * IOBoardControl.MAX_PORT ports, and stores each stack as a fixed-width text file. The tables are
 * loaded at construction and saved when the window really closes and after CreateDeviceIO. The
 * file has a header line with one board number per column, then one line per port index holding
 * one IOItem.ToString() per board. The reader splits each cell on '|'. CreateDeviceIO rebuilds
 * both stacks from grouped CI elements and fills ports in order through AddRelay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace 线路绘图工具
{
    /// <summary>
    /// IOTableWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IOTableWindow : Window
    {
        /// <summary>
        /// Loads both port tables from the working directory at construction. A missing or
        /// malformed file leaves that panel empty, because OpenIOItems swallows every exception.
        /// </summary>
        public IOTableWindow()
        {
            InitializeComponent();
            OpenIOItems(InputPanel, "InputIO.txt");
            OpenIOItems(OutputPanel, "OutputIO.txt");
            // Closing is hooked here so the window only hides. Window_Closed, which saves both
            // tables, runs only after Destroy removes this handler.
            this.Closing += IOTableWindow_Closing;
        }

        /// <summary>
        /// Cancelling the close keeps the window and its edited boards alive so it can be shown
        /// again.
        /// </summary>
        public void IOTableWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }

        /// <summary>
        /// Removing the handler first lets Close go through, so Window_Closed runs and saves.
        /// </summary>
        public void Destroy()
        {
            this.Closing -= IOTableWindow_Closing;
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            SaveIOItems(InputPanel, "InputIO.txt");
            SaveIOItems(OutputPanel, "OutputIO.txt");
        }

        void SaveIOItems(StackPanel panel, string fileName)
        {
            // An empty panel writes nothing, so an existing file keeps its earlier content.
            if (panel.Children.Count <= 0)
                return;
            using (StreamWriter sw = new StreamWriter(fileName))
            {
                // The column width is the length of an item formatted with empty fields. If that
                // length were 20, the header format becomes "{0, -20}" and board 3 is written as
                // "3" padded to 20 characters.
                int itemWidth = string.Format(IOItem.FormatStr, "", "", "", "").Length;
                // Doubled braces produce literal braces, so this builds a format string rather
                // than formatting a value.
                string width = string.Format("{{0, -{0}}}", itemWidth);
                int boardCount = panel.Children.Count;
                for (int i = 0; i < boardCount; ++i)
                {
                    sw.Write(width, i.ToString());
                }
                sw.WriteLine();
                // Row i holds port i of every board, so each board must have MAX_PORT items.
                for (int i = 0; i < IOBoardControl.MAX_PORT; ++i)
                {
                    foreach (IOBoardControl board in panel.Children)
                    {
                        sw.Write(board.IOItems[i].ToString());
                    }

                    sw.WriteLine();
                }
            }

        }

        private void AddInputButton_Click(object sender, RoutedEventArgs e)
        {
            // The ID is the count before the add, so IDs stay 0..n-1 while boards are only
            // appended.
            this.InputPanel.Children.Add(new IOBoardControl() { BoardID = InputPanel.Children.Count });
        }

        private void AddOutputButton_Click(object sender, RoutedEventArgs e)
        {
            this.OutputPanel.Children.Add(new IOBoardControl() { BoardID = OutputPanel.Children.Count });
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (IOBoardControl.CurBoard != null)
            {
                // CurBoard is static, so the board being deleted can be in either panel.
                string msg = string.Format("删除板卡：{0}？", IOBoardControl.CurBoard.BoardID);
                if (MessageBox.Show(msg, "确认删除", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    IOBoardControl.CurBoard.RemoveSelf();
                }
            }
        }

        public void OpenIOItems(StackPanel panel, string fileName)
        {
            try
            {
                using (StreamReader sr = new StreamReader(fileName))
                {
                    // An empty file returns before any board is made and leaves the panel
                    // unchanged.
                    if (sr.Peek() < 0)
                        return;
                    // 先读取板卡数量,就是第一行的列数
                    int nboards = ReadBoardCount(sr);
                    // 构建控件数据
                    CreateIOBoards(panel, nboards);
                    // 读取端口内容
                    ReadIOBoards(sr, panel, nboards);
                }
            }
            catch (Exception)
            {
                // A partly read table is dropped, so closing does not save it over the file.
                panel.Children.Clear();
            }
        }

        /// <summary>
        /// Each cell must hold at least three space-separated tokens: device name, integer ID,
        /// relay name. A short line, a missing line or a bad ID throws, and OpenIOItems drops
        /// the table.
        /// </summary>
        void ReadIOBoards(StreamReader sr, StackPanel panel, int nBoard)
        {
            for (int i = 0; i < IOBoardControl.MAX_PORT; ++i)
            {
                string ports = sr.ReadLine();
                string[] ioports = ports.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                for (int ii = 0; ii < nBoard; ++ii)
                {
                    string[] items = ioports[ii].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // 正常来讲，应该有三个字符串
                    (panel.Children[ii] as IOBoardControl).IOItems[i].DeviceName = items[0];
                    (panel.Children[ii] as IOBoardControl).IOItems[i].DeviceID = int.Parse(items[1]);
                    (panel.Children[ii] as IOBoardControl).IOItems[i].RelayName = items[2];
                }
            }
        }

        /// <summary>
        /// Creates boards with IDs 0 to nBoard-1, in the same order as the file columns.
        /// </summary>
        void CreateIOBoards(StackPanel panel, int nBoard)
        {
            for (int i = 0; i < nBoard; ++i)
            {
                IOBoardControl newPanel = new IOBoardControl() { BoardID = i };
                panel.Children.Add(newPanel);
            }
        }

        /// <summary>
        /// Clears both stacks, then gives each CI group its own fresh boards. Only TrackSideDevice
        /// elements are placed.
        /// </summary>
        internal void CreateDeviceIO(List<SortedCIElements> ciList)
        {
            CleanIOBoards();
            foreach (var sortedCI in ciList)
            {
                bool bOneSection = false; // 第一个是Section
                bool bSwitchSection = false; // 第二个是非Section设备
                bool bSwitchSectionAdded = false;
                // 同一个CI中，先检查是不是有道岔区段
                foreach (var ci in sortedCI.SortedElements)
                {
                    if (ci is TrackSideDevice)
                    {
                        var tsd = ci as TrackSideDevice;
                        // 第一件事：如果有道岔区段，则需要道岔区段与第一个非道岔区段在同一个板卡上
                        if (tsd is Section)
                        {
                            bOneSection = true;
                        }
                        if (!(tsd is Section) && bOneSection)
                        {
                            bSwitchSection = true;
                        }
                        // The switch sections go just before the first non-Section device that
                        // follows a Section. Example: [Section A, Signal B] places A's relays,
                        // then the switch sections, then B's relays. A group without any Section
                        // never gets them.
                        if (bOneSection && bSwitchSection && !bSwitchSectionAdded) // 如果有道岔区段
                        {
                            AddSwitchSection(sortedCI.SwitchSections);
                            bSwitchSectionAdded = true;
                            // The switch sections are added once for the group.
                            bOneSection = false;
                            bSwitchSection = false;
                        }
                        AddDevice(tsd);
                    }
                }
                // Nothing followed the sections, so the switch sections go last.
                if (bOneSection && !bSwitchSectionAdded)
                {
                    AddSwitchSection(sortedCI.SwitchSections);
                }
                MoveToNextBoard();
            }
            // Saves at once, so the files are overwritten with the rebuilt tables.
            SaveIOItems(InputPanel, "InputIO.txt");
            SaveIOItems(OutputPanel, "OutputIO.txt");
        }

        /// <summary>
        /// Marks the last board of each panel that has one as full, so the next AddRelay opens a
        /// new board instead of filling the remaining ports.
        /// </summary>
        private void MoveToNextBoard()
        {
            if (InputPanel.Children.Count > 0)
                (InputPanel.Children[InputPanel.Children.Count - 1] as IOBoardControl).PortFlag = IOBoardControl.MAX_PORT;
            if (OutputPanel.Children.Count > 0)
                (OutputPanel.Children[OutputPanel.Children.Count - 1] as IOBoardControl).PortFlag = IOBoardControl.MAX_PORT;
        }

        private void AddDevice(TrackSideDevice device)
        {
            // Lets a subclass fill its relay lists before they are read below.
            device.AddDefaultRelays();
            foreach (var input in device.InputRelays)
            {
                AddRelay(InputPanel, input);
            }
            foreach (var output in device.OutputRelays)
            {
                AddRelay(OutputPanel, output);
            }
        }

        private void AddSwitchSection(List<SwitchSection> switchSections)
        {
            foreach (var ss in switchSections)
            {
                // Each switch section takes one input port with relay name "DGJ".
                AddRelay(InputPanel, new IOItem() { DeviceName = ss.Name, RelayName = "DGJ", DeviceID = ss.ID });
            }
        }

        internal void CleanIOBoards()
        {
            // Only the controls are cleared; the files stay unchanged until the next save.
            InputPanel.Children.Clear();
            OutputPanel.Children.Clear();
        }

        void AddRelay(StackPanel panel, IOItem item)
        {
            // The first board of an empty panel gets ID 0. Otherwise CheckEmptyPort appends a new
            // board when the last board is marked full.
            if (panel.Children.Count == 0)
            {
                panel.Children.Add(new IOBoardControl() { BoardID = 0 });
            }
            else
            {
                CheckEmptyPort(panel);
            }
            IOBoardControl board = panel.Children[panel.Children.Count - 1] as IOBoardControl;
            board.AddRelay(item);
        }

        private static void CheckEmptyPort(StackPanel panel)
        {
            // A board counts as full only when its PortFlag equals MAX_PORT, which is the value
            // MoveToNextBoard sets.
            if ((panel.Children[panel.Children.Count - 1] as IOBoardControl).PortFlag == IOBoardControl.MAX_PORT)
            {
                panel.Children.Add(new IOBoardControl() { BoardID = panel.Children.Count });
            }
        }

        int ReadBoardCount(StreamReader sr)
        {
            string title = sr.ReadLine();
            // Counts the space-separated numbers in the header. Example: "0    1    2" gives 3
            // boards.
            string[] boards = title.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return boards.Length;
        }

        public void HideToolBar()
        {
            this.MyToolBar.Visibility = Visibility.Hidden;
        }

        private void AddEmptyPort_Click(object sender, RoutedEventArgs e)
        {
            // Acts on the first input board that has a selected row and inserts a blank item at
            // that row.
            for (int i = 0; i < this.InputPanel.Children.Count; ++i)
            {
                IOBoardControl board = this.InputPanel.Children[i] as IOBoardControl;
                if (board.IOItemGrid.SelectedIndex >= 0)
                {
                    // Opens a spare board first if the last port of the last one is used, so the
                    // final overflow has somewhere to go.
                    if ((InputPanel.Children[InputPanel.Children.Count - 1] as IOBoardControl).IsLastPortUsed)
                    {
                        InputPanel.Children.Add(new IOBoardControl() { BoardID = InputPanel.Children.Count });
                    }
                    IOItem itemToIn = board.InsertIOItem(new IOItem(), board.IOItemGrid.SelectedIndex);
                    int next = i + 1;
                    // Each returned item that is not null goes to port 0 of the next board, until
                    // an insert returns null.
                    while (itemToIn != null)
                    {
                        itemToIn = (this.InputPanel.Children[next] as IOBoardControl).InsertIOItem(itemToIn, 0);
                        ++next;
                    }
                    break;
                }
            }
        }
    }
}
