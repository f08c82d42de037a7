/*
 * Holds the drawing's elements on a WPF canvas and forwards left-button and move events to
 * whichever selector the current tool picks. It also turns the flat Children collection into
 * per-interlocking (CI) lists used for export. SortChildElements must run before the save methods.
 * It rebuilds sortedCI_, assigns IDs when sorting by name, pairs back-to-back switches, then
 * flattens everything into SortedElements, SwitchSections and DoubleSwitches. SaveDeviceInfo,
 * SaveBalises and the double-switch table read only those rebuilt lists, so edits made after a
 * sort appear in the output only once it runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Shapes;
using System.Xml.Schema;
using System.Windows.Input;

namespace 线路绘图工具
{
    public class StationCanvas : Canvas
    {
        /// <summary>
        /// The three selector objects are created once and reused; SetCurrentSelector only changes
        /// which one currentSelector_ points to, so switching tools never creates new selectors.
        /// </summary>
        private ISelector singleSelector_ = new SingleSelector();
        private ISelector mutiSelector_ = new MutiSelector();
        private ISelector createSelector_ = new CreateElementSelector();
        private ISelector currentSelector_;//当前状态

        /// <summary>
        /// Static, so it is shared by every canvas; each new canvas resets it to false in its
        /// constructor.
        /// </summary>
        public static bool IsChanged { get; set; }

        /// <summary>
        /// Name sorting is on by default; StationProperty edits this same static flag.
        /// </summary>
        static StationCanvas()
        {
            SortDeviceByName = true;
        }
        public static bool SortDeviceByName { get; set; }

        internal ISelector CurrentSelector
        {
            get { return currentSelector_; }
        }

        /// <summary>
        /// Flattened results of SortChildElements in CI order; each sort clears and refills them
        /// rather than updating them.
        /// </summary>
        public List<GraphicElement> SortedElements { get; }
        public List<SwitchSection> SwitchSections { get; }
        public List<RailSwitch> DoubleSwitches { get; }

        /// <summary>
        /// Running ID counters used when sorting by name: index 0 for signals, 1 for switches, and
        /// 2 shared by sections, switch sections, relay buttons and PSDoors. They are cleared once
        /// per sort, not per CI, so numbering continues across interlocking areas: with three
        /// signals in CI 0 and two in CI 1, the CI 1 signals get IDs 3 and 4.
        /// </summary>
        private int[] curIDs_ = new int[3];
        // Sorted by CI 
        private List<SortedCIElements> sortedCI_ = new List<SortedCIElements>();
        internal List<SortedCIElements> SortedCI { get { return sortedCI_; } }

        public StationCanvas()
        {
            // Starts in single-selection mode, which is the selector used for the MOUSE tool.
            currentSelector_ = singleSelector_;
            IsChanged = false;
            SortedElements = new List<GraphicElement>();
            SwitchSections = new List<SwitchSection>();
            DoubleSwitches = new List<RailSwitch>();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            currentSelector_.OnMouseLeftButtonDown(e, this);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Only a single-click release reaches the selector; the release that ends a double
            // click (ClickCount 2) is dropped.
            if (e.ClickCount == 1)
            {
                currentSelector_.OnMouseLeftButtonUp(e, this);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            currentSelector_.OnMouseMove(e, this);
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            // A right-button release returns the UI to the mouse tool by raising Click on the main
            // window's mouse toggle button and then checking it, so that button's handlers run as
            // if it had been clicked.
            var mainwindow = MainWindow.Instance;
            System.Windows.Controls.Primitives.ToggleButton tbtn = mainwindow.MouseButton;

            RoutedEventArgs _event =
                new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent);
            tbtn.RaiseEvent(_event);
            tbtn.IsChecked = true;
        }

        /// <summary>
        /// Returns the first non-signal child, in Children order, that reports a connection to
        /// point within precision, or null; signals are skipped so they never act as connection
        /// targets.
        /// </summary>
        internal GraphicElement GetConnectElement(Point point, double precision)
        {
            foreach (GraphicElement element in Children)
            {
                if (element is Signal)
                {
                    continue;
                }

                if (element.IsConnectToPoint(point, precision))
                {
                    return element;
                }
            }

            return null;
        }

        internal void SetCurrentSelector()
        {
            // Clean the last selection
            currentSelector_.CleanSelectedGraphic(this);

            // The old selector clears its selection before the swap, so marked elements don't stay
            // highlighted after a tool change. MOUSE maps to single selection, MUTI_SELECTION to
            // the multi selector, and every other device type to the creation selector.
            if (GraphicFactory.CurrentDeviceType == GraphicFactory.DeviceType.MOUSE)
            {
                currentSelector_ = singleSelector_;
            }
            else if (GraphicFactory.CurrentDeviceType == GraphicFactory.DeviceType.MUTI_SELECTION)
            {
                currentSelector_ = mutiSelector_;
            }
            else
            {
                currentSelector_ = createSelector_;
            }
        }

        internal void SortChildElements()
        {
            // Everything from a previous sort is discarded first, including the ID counters, so
            // each sort numbers from zero.
            sortedCI_.Clear();
            SortedElements.Clear();
            SwitchSections.Clear();
            DoubleSwitches.Clear();
            Array.Clear(curIDs_, 0, curIDs_.Length);

            // A bucket is created for every CI id from 0 to the highest StationID, even ids no
            // device uses, so sortedCI_ can be indexed directly by a device's StationID.
            int nMaxCI = GetMaxCiId();
            for (int nCICount = 0; nCICount <= nMaxCI; nCICount++)
            {
                sortedCI_.Add(new SortedCIElements());
                if (SortDeviceByName)
                {
                    AddSortedDevices(nCICount);
                }
                else
                {
                    AddUnSortedDevice(nCICount);
                }
            }

            // Order matters. AddOthers must see every sorted device to know what is left over.
            // CheckDoubleSwitch reads the IDs assigned above and writes into the per-CI buckets.
            // AddAll flattens only after both have finished.
            AddOthers(nMaxCI);
            CheckDoubleSwitch();
            AddAll();
        }

        // Add all sorted elements
        private void AddAll()
        {
            // Each result list is filled CI by CI, so, for example, every CI 0 switch section
            // comes before any CI 1 switch section.
            foreach (SortedCIElements sortedCIElements in sortedCI_)
            {
                foreach (GraphicElement element in sortedCIElements.SortedElements)
                {
                    SortedElements.Add(element);
                }
            }

            foreach (SortedCIElements sortedCIElements in sortedCI_)
            {
                foreach (SwitchSection element in sortedCIElements.SwitchSections)
                {
                    SwitchSections.Add(element);
                }
            }

            foreach (SortedCIElements sortedCIElements in sortedCI_)
            {
                foreach (RailSwitch element in sortedCIElements.DoubleSwitches)
                {
                    DoubleSwitches.Add(element);
                }
            }
        }

        // ie: station; the multi-selection rectangle is not an element and is left out
        private void AddOthers(int maxCI_ID)
        {
            // Any GraphicElement not yet in a CI bucket goes into the bucket of the highest CI id.
            // This covers devices of types AddSortedDevices does not list and non-device elements.
            // The Contains scan over every bucket makes this quadratic in the element count.
            foreach (GraphicElement o in Children.OfType<GraphicElement>())
            {
                bool bAdded = false;
                foreach (SortedCIElements sortedCIElements in sortedCI_)
                {
                    if (sortedCIElements.SortedElements.Contains(o))
                    {
                        bAdded = true;
                        break;
                    }
                }

                if (!bAdded)
                {
                    sortedCI_[maxCI_ID].SortedElements.Add(o);
                }
            }
        }

        private void AddUnSortedDevice(int ciID)
        {
            // Unsorted mode keeps each device's existing ID and Children order; only StationID
            // decides the bucket.
            foreach (Object o in Children)
            {
                if (o is Device)
                {
                    if ((o as Device).StationID == ciID)
                    {
                        sortedCI_[ciID].SortedElements.Add(o as GraphicElement);
                    }
                }
            }

            // Passing false leaves switch SectionIDs untouched, so each new switch section takes
            // the SectionID of the first switch that names it.
            AddSwitchSection(ciID, false);
        }

        private void AddSortedDevices(int ciID)
        {
            // The call order fixes the export order within a CI. Switch sections are built right
            // after sections so they take counter 2 values before relay buttons and PSDoors, which
            // share that counter.
            AddSortedElement(typeof(Signal), ciID, 0);
            AddSortedElement(typeof(RailSwitch), ciID, 1);
            AddSortedElement(typeof(Section), ciID, 2);
            AddSwitchSection(ciID, true);

            AddSortedElement(typeof(RelayButton), ciID, 2);
            AddSortedElement(typeof(PSDoor), ciID, 2);
        }

        internal int GetMaxCiId()
        {
            // Starts at 0, so with no devices, or only negative station ids, the result is 0 and
            // one bucket is still made.
            int c = 0;
            foreach (Object o in Children)
            {
                if (o is Device)
                {
                    if ((o as Device).StationID > c)
                    {
                        c = (o as Device).StationID;
                    }
                }
            }

            return c;
        }

        internal void SaveDeviceInfo(string path)
        {
            using (StreamWriter sw = new StreamWriter(path))
            {
                // Blocks are written in a fixed order, each headed by the type name and ended by a
                // blank line: signals, switches, sections, switch sections, relay buttons,
                // PSDoors, then the double-switch table.
                WriteDeviceInfo(sw, typeof(Signal));
                WriteDeviceInfo(sw, typeof(RailSwitch));
                WriteDeviceInfo(sw, typeof(Section));
                sw.WriteLine("SwitchSection");
                foreach (SwitchSection swiSection in SwitchSections)
                {
                    // Left-aligned columns: name padded to 10, ID padded to 3, then the station
                    // id.
                    sw.Write(String.Format("{0, -10} {1, -3} {2}\n",
                        swiSection.Name, swiSection.ID, swiSection.StationID));
                }
                sw.WriteLine();

                WriteDeviceInfo(sw, typeof(RelayButton));
                WriteDeviceInfo(sw, typeof(PSDoor));

                WriteDoubleSwitch(sw);

                sw.WriteLine();
            }
        }

        private void WriteDoubleSwitch(StreamWriter sw)
        {
            // c starts at -1 so that a switch of CI 0 still writes a header; after that a header
            // appears whenever the station id changes while walking SortedElements in CI order.
            int c = -1;
            sw.WriteLine("DoubleSwitch");
            foreach (GraphicElement e in SortedElements)
            {
                if (!(e is RailSwitch))
                {
                    continue;
                }

                RailSwitch rswitch = e as RailSwitch;
                if (rswitch.StationID != c)
                {
                    c = rswitch.StationID;
                    sw.WriteLine(string.Format("\n// CI id: {0}", c));
                }

                // 0xFFFF fills both partner columns for a switch with no partner.
                string dname = "0xFFFF";
                if (rswitch.DoubleName != "")
                {
                    dname = String.Format("D{0}_{1}", rswitch.DoubleName, rswitch.DoubleID);
                }

                // Each row is one brace-wrapped initializer with four fields, each padded to six
                // characters. The fields are the switch as D<Name>_<ID>, its partner the same way
                // or 0xFFFF, its section as <SectionName>_<SectionID>, and the partner's section.
                // A switch named 5 with ID 2 in section A_1 and no partner gives { D5_2, 0xFFFF,
                // A_1, 0xFFFF }, before padding.
                string uname = String.Format("D{0}_{1}", rswitch.Name, rswitch.ID);
                sw.WriteLine(string.Format("\t{{ {0, -6}, {1, -6}, {2, -6}, {3, -6} }},",
                    uname, dname, string.Format("{0}_{1}", rswitch.SectionName, rswitch.SectionID),
                    GetDoubleSwitchSectionName(rswitch)));
            }
        }

        private object GetDoubleSwitchSectionName(RailSwitch rs)
        {
            if (rs.DoubleName == "")
            {
                return "0xFFFF";
            }

            // The partner is looked up by name and station id among DoubleSwitches, which
            // CheckDoubleSwitch filled during the last sort; the first match wins.
            RailSwitch doubleSwitch = DoubleSwitches.Find(rswitch =>
                (rswitch.Name == rs.DoubleName) && (rs.StationID == rswitch.StationID));

            return string.Format("{0}_{1}", doubleSwitch.SectionName, doubleSwitch.SectionID);
        }

        internal void SaveBalises(string path)
        {
            using (StreamWriter ioBalises = new StreamWriter(path))
            {
                // Balises are gathered in CI order from every IBaliseCreator among the sorted
                // elements, then from all switch sections, and serialized as one XML list.
                XmlSerializer xmlBalise = new XmlSerializer(typeof(List<Balise>));
                List<Balise> balises = new List<Balise>();
                foreach (SortedCIElements sortedCIElements in sortedCI_)
                {
                    foreach (GraphicElement element in sortedCIElements.SortedElements)
                    {
                        if (element is IBaliseCreator)
                        {
                            IBaliseCreator bc = element as IBaliseCreator;
                            CreateBalise(bc, balises);
                        }
                    }
                }

                foreach (SwitchSection element in SwitchSections)
                {
                    CreateBalise(element, balises);
                }

                xmlBalise.Serialize(ioBalises, balises);
            }
        }

        private void CreateBalise(IBaliseCreator ib, List<Balise> balises)
        {
            // Each creator is asked to generate its balises right before they are copied into the
            // shared list.
            ib.CreateBalise();
            foreach (Balise balise in ib.Balises)
            {
                balises.Add(balise);
            }
        }

        private void WriteDeviceInfo(StreamWriter sw, Type deviceType)
        {
            sw.WriteLine(deviceType.ToString());
            foreach (GraphicElement element in SortedElements)
            {
                Type type = element.GetType();
                // Subclasses count too, so an element of a class derived from Section is listed
                // under Section.
                if (type.IsSubclassOf(deviceType) || type == deviceType)
                {
                    // Signals use a narrower name column and add IOType. Other devices print
                    // FullName when they implement IPreName and their plain Name otherwise.
                    if (element is Signal)
                    {
                        Signal signal = element as Signal;
                        sw.Write(String.Format("{0, -4} {1, -3} {2} {3}\n", signal.Name,
                            signal.ID, signal.StationID, signal.IOType.ToString()));
                    }
                    else
                    {
                        string devicename = (element is IPreName) ? (element as IPreName).FullName : element.Name;
                        sw.Write(String.Format("{0, -10} {1, -3} {2}\n", devicename,
                           (element as Device).ID, (element as Device).StationID));
                    }
                }
            }
            sw.WriteLine();
        }

        /// <summary>
        /// Groups the CI's switches into switch sections keyed by SectionName and StationID, so
        /// several switches can share one section. With bSort, a new section takes the next counter
        /// 2 value, and every later switch naming it gets that same SectionID. For example, if
        /// counter 2 is at 9 and switches 1 and 3 both name section X, X gets ID 9, both switches
        /// get SectionID 9, and the counter moves to 10.
        /// </summary>
        private void AddSwitchSection(int ciID, bool bSort)
        {
            foreach (GraphicElement element in sortedCI_[ciID].SortedElements)
            {
                RailSwitch rs = element as RailSwitch;
                if (rs == null)
                {
                    continue;
                }

                SwitchSection sw = sortedCI_[ciID].SwitchSections.Find(ss =>
                {
                    return (ss.Name == rs.SectionName) && (ss.StationID == rs.StationID);
                });

                if (sw != null)
                {
                    if (bSort)
                    {
                        rs.SectionID = sw.ID;
                    }

                    sw.Switches.Add(rs);
                }
                else
                {
                    SwitchSection ss = new SwitchSection
                    {
                        Name = rs.SectionName,
                        StationID = rs.StationID,
                        ID = rs.SectionID
                    };
                    ss.Switches.Add(rs);
                    if (bSort)
                    {
                        rs.SectionID = curIDs_[2]++;
                        ss.ID = rs.SectionID;
                    }

                    sortedCI_[ciID].SwitchSections.Add(ss);
                }
            }
        }

        // Add specified devices to the same CI
        private void AddSortedElement(Type elementType, int ciID, int idIndex)
        {
            // Gathers this CI's devices of elementType or any subclass and orders them with
            // List.Sort, using the Device type's own comparison. It then numbers them from the
            // counter at idIndex and appends them to the CI's bucket.
            List<Device> elements = new List<Device>();
            foreach (Object o in Children)
            {
                if (o is Device)
                {
                    Device device = o as Device;
                    if (device.StationID != ciID)
                    {
                        continue;
                    }

                    Type type = o.GetType();
                    if (type.IsSubclassOf(elementType) || type == elementType)
                    {
                        elements.Add(device);
                    }
                }
            }

            elements.Sort();
            foreach (Device device in elements)
            {
                device.ID = curIDs_[idIndex]++;
                sortedCI_[ciID].SortedElements.Add(device);
            }
        }

        private void CheckDoubleSwitch()
        {
            // Every ordered pair of switches in the same CI is checked, so a matching pair is seen
            // twice, as (a, b) and as (b, a). Each pass adds its first switch to DoubleSwitches,
            // which leaves both partners in the list. A switch compared with itself fails the
            // orientation test at once.
            for (int c1 = 0; c1 < Children.Count; c1++)
            {
                if (!(Children[c1] is RailSwitch))
                {
                    continue;
                }

                RailSwitch switch1 = Children[c1] as RailSwitch;
                for (int c2 = 0; c2 < Children.Count; c2++)
                {
                    if (!(Children[c2] is RailSwitch))
                    {
                        continue;
                    }
                    RailSwitch switch2 = Children[c2] as RailSwitch;
                    if (switch1.StationID == switch2.StationID)
                    {
                        CheckDoubleSwitch(switch1, switch2);
                    }
                }
            }
        }

        private void CheckDoubleSwitch(RailSwitch d1, RailSwitch d2)
        {
            // Partners must face opposite ways both horizontally and vertically; any shared IsLeft
            // or IsUp value rules the pair out.
            if ((d1.IsLeft == d2.IsLeft) || (d1.IsUp == d2.IsUp))
            {
                return;
            }

            List<Point> leftPoints = new List<Point>();
            List<Point> rightPoints = new List<Point>();
            // Left points come from whichever switch faces left and right points from the other.
            // Their second points (index 1) must coincide within 0.1, so each switch must report
            // at least two points on that side.
            if (d1.IsLeft)
            {
                d1.GetLeftPoints(leftPoints);
                d2.GetRightPoints(rightPoints);
            }
            else
            {
                d1.GetRightPoints(rightPoints);
                d2.GetLeftPoints(leftPoints);
            }

            if (Line.IsPointsMatch(leftPoints[1], rightPoints[1], 0.1))
            {
                // Names and IDs are cross-linked on both switches, but only d1 is added here; d2
                // is added when the reversed pair is visited.
                d1.DoubleName = d2.Name;
                d2.DoubleName = d1.Name;
                d1.DoubleID = d2.ID;
                d2.DoubleID = d1.ID;
                sortedCI_[d1.StationID].DoubleSwitches.Add(d1);
            }
        }

        internal void Flip(Point point)
        {
            // Flips every graphic element about point; other children are left alone.
            foreach (Object element in Children)
            {
                if (element is GraphicElement)
                {
                    GraphicElement ge = element as GraphicElement;
                    ge.Flip(point);
                }
            }
        }
    }
}
