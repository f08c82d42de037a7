/*
 * Models an I/O board as a fixed grid of 16 ports, each an IOItem holding a device name, device ID
 * and relay name; the literal "null" marks an unused port. Items raise change notifications so
 * grid cells update in place, while the list is reattached to the grid whenever items move. Relays
 * are appended at PortFlag or inserted at a chosen port, which pushes later items down one port.
 * The focused board is tracked in the static CurBoard, and removing a board renumbers the boards
 * left in its panel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Controls;
using System.ComponentModel;

namespace 线路绘图工具
{
    public class IOItem : INotifyPropertyChanged
    {
        bool isRelayUp_ = false;
        public bool IsRelayUp
        {
            get { return isRelayUp_; }
            set
            {
                // Notifies only on a real change, so assigning the same value again raises no
                // event.
                if (isRelayUp_ != value)
                {
                    isRelayUp_ = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("IsRelayUp"));
                    }
                }
            }
        }

        private string deviceName_ = EmptyName;
        public string DeviceName
        {
            get { return deviceName_; }
            set
            {
                if (deviceName_ != value)
                {
                    deviceName_ = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("DeviceName"));
                    }
                }
            }
        }
        private string relayName_ = EmptyName;
        public string RelayName
        {
            get { return relayName_; }
            set
            {
                if (relayName_ != value)
                {
                    relayName_ = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("RelayName"));
                    }
                }
            }
        }
        public int DeviceID
        {
            get;
            set;
        }
        public int PortID
        {
            get;
            set;
        }
        public Device FromDevice
        {
            get;
            set;
        }

        /// <summary>
        /// Device name is left-aligned to width 10, ID right-aligned to 3, relay name left-aligned
        /// to 4 and port right-aligned to 2, followed by " |".
        /// </summary>
        public static readonly string FormatStr = "{0, -10} {1, 3} {2, -4} {3, 2} |";
        public static readonly string EmptyName = "null";
        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString()
        {
            // An empty device name, as opposed to "null", is reported in a message box but still
            // formatted.
            if (deviceName_ == "")
            {
                MessageBox.Show(string.Format("Empty DeviceName: DeviceID {0}, RelayName {1}, PortID {2}", DeviceID, RelayName, PortID));
            }
            return string.Format(FormatStr, deviceName_, DeviceID, relayName_, PortID);
        }

        public void FromString(string str)
        {
            // Reads the first three space-separated fields as device name, ID and relay name;
            // PortID keeps its old value, and a non-numeric ID throws from int.Parse.
            string[] strs = str.Split(' ');
            deviceName_ = strs[0].Trim();
            DeviceID = int.Parse(strs[1].Trim());
            relayName_ = strs[2].Trim();
        }
    }

    public partial class IOBoardControl : UserControl, INotifyPropertyChanged
    {
        public static readonly int MAX_PORT = 16;
        public static IOBoardControl CurBoard
        {
            get;
            set;
        }
        private int boardID_ = 0;
        public List<IOItem> IOItems 
        {
            set;
            get;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int BoardID 
        {
            get { return boardID_; }
            set 
            { 
                boardID_ = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("BoardID"));
                }
            }
        }

        public int PortFlag 
        {
            get;
            set; 
        }
        
        public IOBoardControl()
        {
            InitializeComponent();

            DataContext = this;

            IOItems = new List<IOItem>();
            for (int i = 0; i < MAX_PORT; ++i )
            {
                IOItems.Add(new IOItem() { PortID = i });
            }

            IOItemGrid.ItemsSource = IOItems;
        }

        private void IOItemGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing a board's grid makes it CurBoard; RemoveSelf clears it again.
            CurBoard = this;
        }

        public void RemoveSelf()
        {
            Panel parent = this.Parent as Panel;
            parent.Children.Remove(this);
            CurBoard = null;

            // Remaining siblings take their index as BoardID, so IDs stay consecutive from 0.
            for (int i = 0; i < parent.Children.Count; ++i)
            {
                (parent.Children[i] as IOBoardControl).BoardID = i;
            }
        }

        internal void AddRelay(IOItem item)
        {
            // PortFlag is the next port to fill and must stay below MAX_PORT; each call advances
            // it by one and leaves the port's PortID untouched.
            IOItems[PortFlag].DeviceName = item.DeviceName;
            IOItems[PortFlag].RelayName = item.RelayName;
            IOItems[PortFlag].DeviceID = item.DeviceID;
            ++PortFlag;
        }

        internal IOItem InsertIOItem(IOItem ioItem, int selectedIndex)
        {
            // The List raises no change events, so the grid is detached here and reattached below
            // to show the shifted items.
            IOItemGrid.ItemsSource = null;

            IOItem tail = null;
            int lastEmptyPort = GetLastEmptyPort();
            if (IsLastPortUsed)
            {
                // With port 15 occupied, that item is returned as the one pushed off the board;
                // otherwise the empty item at the first free port is overwritten and null is
                // returned.
                tail = IOItems[lastEmptyPort];
            }
            // Example: with ports 0-4 used and an insert at 2, the items at 4, 3 and 2 move to 5,
            // 4 and 3 with renumbered PortIDs, then the new item takes port 2. If selectedIndex
            // lies past the first free port, nothing shifts and the item replaces that port.
            while (lastEmptyPort > selectedIndex)
            {
                IOItems[lastEmptyPort] = IOItems[lastEmptyPort - 1];
                IOItems[lastEmptyPort].PortID = lastEmptyPort;
                --lastEmptyPort;
            }
            IOItems[selectedIndex] = ioItem;
            ioItem.PortID = selectedIndex;

            IOItemGrid.ItemsSource = IOItems;

            return tail;
        }

        /// <summary>
        /// True when port 15 holds a relay, so an insert pushes an item off the board.
        /// </summary>
        internal bool IsLastPortUsed
        {
            get { return IOItems[MAX_PORT - 1].DeviceName != IOItem.EmptyName; }
        }

        private int GetLastEmptyPort()
        {
            int ret = MAX_PORT - 1;
            // Returns the port just after the last used one: ports 0-4 used gives 5, all ports
            // empty stops the loop at -1 and gives 0, and a used port 15 gives 15.
            if (IOItems[ret].DeviceName != IOItem.EmptyName)
            {
                return ret;
            }
            else
            {
                while (ret >= 0 && IOItems[ret].DeviceName == IOItem.EmptyName)
                {
                    --ret;
                }
                return ++ret;
            }
        }

    }
}
