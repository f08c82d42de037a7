/*
 * A track section that splits into LogicCount train-logic sub-sections. It derives their names,
 * consecutive IDs and two balises per logic from the section name, and reads and writes its
 * settings as XML attributes. Setting either LogicCount or Name regenerates the logic names, while
 * balises and IDs are rebuilt only when CreateBalise or SetLogicID is called. AddRelayDevice picks
 * a station's devices by the number at the end of their names, and GetRelayDevices lists them by
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace 线路绘图工具
{
    /// <summary>
    /// 轨道区段设备
    /// </summary>
    public class Section : TrackSideDevice, IConnectAble, IBaliseCreator
    {
        #region 枚举
        public enum DefaultDirection
        {
            Upward,
            Downward,
            DirNone,
        }
        #endregion
        #region 成员
        #region 属性
        static Section()
        {
            DistanceWithLogic = 120;
            DistanceWithoutLogic = 80;
        }

        /// <summary>
        /// 默认带逻辑区段的长度
        /// </summary>
        public static double DistanceWithLogic { get; set; }
        /// <summary>
        /// 默认不带逻辑区段的长度
        /// </summary>
        public static double DistanceWithoutLogic { get; set; }
        /// <summary>
        /// 期望距离
        /// </summary>
        public double Distance { get; set; }
        /// <summary>
        /// 期望方向
        /// </summary>
        public DefaultDirection Direction { get; set; }
        /// <summary>
        /// Setting LogicCount also overwrites Distance with the matching default, so a custom
        /// Distance must be set afterwards. With the static defaults, 0 gives 80 and any other
        /// count gives 120.
        /// </summary>
        public int LogicCount
        {
            get { return logicCount_; }
            set
            {
                logicCount_ = value;
                //根据带逻辑区段还是不带逻辑区段设置默认长度
                Distance = logicCount_ == 0 ? DistanceWithoutLogic : DistanceWithLogic;
                SetLogicNames();
            }
        }
        public override string Name
        {
            get { return name_; }
            set
            {
                // SetLogicNames reads name_, so it runs after base.Name.
                base.Name = value;
                SetLogicNames();
            }
        }
        /// <summary>
        /// Example: name T1 with count 2 gives T1_1 and T1_2; count 0 leaves the list empty.
        /// </summary>
        private void SetLogicNames()
        {
            logicNames_.Clear();
            for (int i = 0; i < logicCount_; ++i)
                logicNames_.Add(name_ + "_" + (i + 1).ToString());
        }

        public List<int> LogicIDs { get { return logicIDs_; } }
        public List<Balise> Balises
        {
            get { return balises_; }
        }
        #endregion

        private int logicCount_;
        private List<string> logicNames_ = new List<string>();
        private List<int> logicIDs_ = new List<int>();
        private List<Balise> balises_ = new List<Balise>();
        /// <summary>
        /// 区段对应的驱采继
        /// </summary>
        private List<Device> relayDevices_ = new List<Device>(); // 区段对应驱采继集合
        #endregion
        #region 构造函数
        public Section()
        {
            // This sets Distance to DistanceWithLogic and builds the logic names from the current
            // name_.
            LogicCount = 2;
            propertyNames_.Add("Distance");
            propertyNames_.Add("LogicCount");
            propertyNames_.Add("Direction");
        }
        #endregion
        #region 方法

        internal override void AddDefaultRelays()
        {
            // Adds the single GJ input relay only when the section has no input relays, so
            // existing relays are kept.
            if (InputRelays.Count == 0)
                InputRelays.Add(new IOItem() { DeviceName = Name, RelayName = "GJ", DeviceID = ID });
        }

        public override void CreateDefaultGraphic()
        {
            AddGraphic(new Line(), -1);
        }

        /// <summary>
        /// 设置默认的名字显示位置
        /// </summary>
        public override void SetDefaultNamePos()
        {
            // Centres the name between the first line's two end X values. For example, Pt0.X = 0,
            // Points[1].X = 100 and a 30-wide name give X = 35; Y stays at 5. The code expects
            // graphics_[0] to be a Line.
            Line line = graphics_[0] as Line;
            namePoint_ = new Point(
                Math.Round((line.Pt0.X + line.Points[1].X - formattedName_.Width) / 2),
                5);
        }

        /// <summary>
        /// 获取区段最左端的坐标点
        /// </summary>
        /// <param name="points"></param>
        public void GetLeftPoints(List<Point> points)
        {
            // Starting from the largest point lets the first line's point replace it. Every
            // graphic is read as a Line, and the result is converted to the parent Canvas's
            // coordinates and appended to the caller's list.
            Point pmin = new Point(double.MaxValue, double.MaxValue);
            foreach(Line line in graphics_)
                pmin = line.GetMinLeftPoint(pmin);
            points.Add(
                TranslatePoint(pmin,
                this.VisualParent as Canvas));
        }

        /// <summary>
        /// 获取区段最右端的坐标点
        /// </summary>
        /// <param name="points"></param>
        public void GetRightPoints(List<Point> points)
        {
            // Mirror of GetLeftPoints, starting from the smallest point and keeping the rightmost
            // one.
            Point pmax = new Point(double.MinValue, double.MinValue);
            foreach (Line line in graphics_)
                pmax = line.GetMaxRightPoint(pmax);

            points.Add(
                TranslatePoint(pmax,
                this.VisualParent as Canvas));
        }

        #region 串并行化
        public override void ReadXml(XmlReader reader)
        {
            try
            {
                // LogicCount is read before Distance because its setter resets Distance. A missing
                // or malformed attribute throws, the rest of the block is skipped with the values
                // already set kept, and base.ReadXml still runs.
                LogicCount = int.Parse(reader.GetAttribute("LogicCount"));
                Distance = double.Parse(reader.GetAttribute("Distance"));
                Direction = (DefaultDirection)Enum.Parse(typeof(DefaultDirection),
                    reader.GetAttribute("Direction"));
            }
            catch (Exception)
            {
                Debug.Print("Section format changed!");
            }
            base.ReadXml(reader);
        }
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("LogicCount", LogicCount.ToString());
            // Written with the current culture's format, which matches the culture-dependent
            // double.Parse in ReadXml.
            writer.WriteAttributeString("Distance", Distance.ToString());
            writer.WriteAttributeString("Direction", Direction.ToString());
            base.WriteXml(writer);
        }
        #endregion
        /// <summary>
        /// 根据区间中有多少列车逻辑创建应答器
        /// </summary>
        public void CreateBalise()
        {
            // T1 with two logics yields T1_1_1, T1_1_2, T1_2_1 and T1_2_2. Each balise copies
            // Direction at this moment, so later Direction changes are not passed on.
            balises_.Clear();
            foreach (var logicName in logicNames_)
            {
                //每个列车逻辑区段都创建前向和后向两个应答器
                balises_.Add(new Balise() { Name = logicName + "_1", ParentDevice=this, Direction = Direction });
                balises_.Add(new Balise() { Name = logicName + "_2", ParentDevice = this, Direction = Direction });
            }
        }

        internal void AddRelayDevice(Station station, int i)
        {
            // The list is replaced on each call. Matching compares strings: for i = 1, EB1
            // matches, but PSD12 and X01 do not, and names without trailing digits never match.
            relayDevices_.Clear();
            foreach (TrackSideDevice device in station.Devices)
                // The number that ends the name (EB1, PSD1) is the section index.
                if (Regex.Match(device.Name, @"\d+$").Value == i.ToString())
                    relayDevices_.Add(device);
        }
        internal string GetRelayDevices(Type type)
        {
            // Exact matches and subclasses of type both count. Each NameID is followed by a space,
            // so a non-empty result ends with one; the result is the empty string when nothing
            // matches.
            string DevicesName = "";
            foreach (Device dev in relayDevices_)
            {
                if (dev.GetType() == type || dev.GetType().IsSubclassOf(type))
                {
                    DevicesName = DevicesName + dev.NameID + " ";
                }
            }
            return DevicesName;
        }

        /// <summary>
        /// 为列车逻辑分配ID，返回最大的ID
        /// </summary>
        /// <param name="id"></param>
        public int SetLogicID(int id)
        {
            // Assigns consecutive IDs and returns the next unused one, so calls can be chained.
            // For example, id 10 with two logics assigns 10 and 11 and returns 12; zero logics
            // returns id unchanged.
            logicIDs_.Clear();
            for (int i = 0; i < logicCount_; ++i)
                logicIDs_.Add(id + i);
            return id+logicCount_;
        }
        #endregion
    }
}
