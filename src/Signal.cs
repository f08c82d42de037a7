/*
 * A trackside signal whose IOType selects its input and output relay lists. Its lamp colour is
 * read and written through the first Circle among its graphics. Its facing (IsLeft) and side
 * (IsUp) steer flipping, name placement and where its context-menu button is placed. Subclasses
 * draw the post and lamps in CreateDefaultGraphic, and DefaultColor expects one of those lamps to
 * exist. All settings round-trip through XML attributes, with the colour applied after the base
 * data is read.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Windows.Controls;

namespace 线路绘图工具
{
    /// <summary>
    /// 信号机
    /// </summary>
    public class Signal : TrackSideDevice
    {
        #region 枚举
        /// <summary>
        /// 信机类型
        /// </summary>
        public enum SignalType
        {
            L1,
            L2_蓝白,
            L2_红白,
            L2_红黄,
            L2_红绿,
            L3_绿白,
            L3_黄引,
            L_3黄白,
            L4_调,
            L4引,
            L5,
            L6_黄绿,
            L6_双黄,
            L7,
            三方向出站,
            L5_黄闪黄
        }
        #endregion
        #region 成员
        #region 属性
        static Signal()
        {
            IsSubwayMode = true;
            // Margin is the Y where the drawn post begins. Negative values put the graphics above
            // the origin, since Y grows downward in WPF.
            Margin = -5;
        }
        /*编辑信号机时地铁使用左右显示模式及包含右侧道岔的显示模式，而正线仅使用左右显示模式，
         * 由于存在包含右侧显示的情况，即需要一个参数对左右模式及左右上下模式进行区分*/
        public static bool IsSubwayMode { get; set; }
        public static double Margin { get; set; }

        /// <summary>
        /// 是否面向左侧
        /// 可以通过IsSubwayMode确定是地铁还是铁路
        /// </summary>
        public bool IsLeft { get; set; }

        public bool IsUp { get; set; }

        public bool IsSingleMode { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public SignalType IOType
        {
            get { return ioType_; }
            set
            {                
                ioType_ = value;
                // Both lists are rebuilt from scratch, and each IOItem copies name_ and ID as they
                // are now. A later rename or ID change is not reflected until IOType is assigned
                // again.
                InputRelays.Clear();
                OutputRelays.Clear();
                // Every enum value has a case, and DJ is an input of every type. Apart from SNJJ
                // in L5_黄闪黄, each input list is the output list in the same order, followed by DJ.
                // From L3_黄引 onward in the enum, 2DJ is added as well, and L1 has only DJ.
                switch (value)
                {
                    case SignalType.L1:
                        AddRelay(InputRelays, "DJ"); 
                        break;
                    case SignalType.L2_蓝白:
                    case SignalType.L2_红白:
                        AddRelay(InputRelays, "DXJ");
                        AddRelay(InputRelays, "DJ");
                        AddRelay(OutputRelays, "DXJ");
                        break;
                    case SignalType.L2_红黄:
                    case SignalType.L2_红绿:
                        AddRelay(InputRelays, "LXJ");
                        AddRelay(InputRelays, "DJ");
                        AddRelay(OutputRelays, "LXJ");
                        break;
                    case SignalType.L3_绿白:
                        AddRelay(InputRelays, "LXJ");
                        AddRelay(InputRelays, "DXJ");
                        AddRelay(InputRelays, "DJ");
                        AddRelay(OutputRelays, "LXJ");
                        AddRelay(OutputRelays, "DXJ");
                        break;
                    case SignalType.L3_黄引:
                    case SignalType.L_3黄白:
                        AddRelay(InputRelays, "LXJ");
                        AddRelay(InputRelays, "YXJ");
                        AddRelay(InputRelays, "DJ");
                        AddRelay(InputRelays, "2DJ");
                        AddRelay(OutputRelays, "LXJ");
                        AddRelay(OutputRelays, "YXJ");
                        break;
                    case SignalType.L4_调:
                        AddRelay(InputRelays, "LXJ");
                        AddRelay(InputRelays, "ZXJ");
                        AddRelay(InputRelays, "DXJ");
                        AddRelay(InputRelays, "DJ");
                        AddRelay(InputRelays, "2DJ");
                        AddRelay(OutputRelays, "LXJ");
                        AddRelay(OutputRelays, "ZXJ");
                        AddRelay(OutputRelays, "DXJ");
                        break;
                    case SignalType.L4引:
                        AddRelay(InputRelays, "LXJ");
                        AddRelay(InputRelays, "ZXJ");
                        AddRelay(InputRelays, "YXJ");
                        AddRelay(InputRelays, "DJ");
                        AddRelay(InputRelays, "2DJ");
                        AddRelay(OutputRelays, "LXJ");
                        AddRelay(OutputRelays, "ZXJ");
                        AddRelay(OutputRelays, "YXJ");
                        break;
                    case SignalType.L5:
                        AddRelay(InputRelays, "LXJ");
                        AddRelay(InputRelays, "ZXJ");
                        AddRelay(InputRelays, "TXJ");
                        AddRelay(InputRelays, "YXJ");
                        AddRelay(InputRelays, "DJ");
                        AddRelay(InputRelays, "2DJ");
                        AddRelay(OutputRelays, "LXJ");
                        AddRelay(OutputRelays, "ZXJ");
                        AddRelay(OutputRelays, "TXJ");
                        AddRelay(OutputRelays, "YXJ");
                        break;
                    case SignalType.L6_黄绿:
                        AddRelay(InputRelays, "LXJ");
                        AddRelay(InputRelays, "ZXJ");
                        AddRelay(InputRelays, "TXJ");
                        AddRelay(InputRelays, "LUXJ");
                        AddRelay(InputRelays, "YXJ");
                        AddRelay(InputRelays, "DJ");
                        AddRelay(InputRelays, "2DJ");
                        AddRelay(OutputRelays, "LXJ");
                        AddRelay(OutputRelays, "ZXJ");
                        AddRelay(OutputRelays, "TXJ");
                        AddRelay(OutputRelays, "LUXJ");
                        AddRelay(OutputRelays, "YXJ");
                        break;
                    case SignalType.L6_双黄:
                        AddRelay(InputRelays, "LXJ");
                        AddRelay(InputRelays, "ZXJ");
                        AddRelay(InputRelays, "DXJ");
                        AddRelay(InputRelays, "TXJ");
                        AddRelay(InputRelays, "YXJ");
                        AddRelay(InputRelays, "DJ");
                        AddRelay(InputRelays, "2DJ");
                        AddRelay(OutputRelays, "LXJ");
                        AddRelay(OutputRelays, "ZXJ");
                        AddRelay(OutputRelays, "DXJ");
                        AddRelay(OutputRelays, "TXJ");
                        AddRelay(OutputRelays, "YXJ");
                        break;
                    case SignalType.L7:
                        AddRelay(InputRelays, "LXJ");
                        AddRelay(InputRelays, "ZXJ");
                        AddRelay(InputRelays, "DXJ");
                        AddRelay(InputRelays, "TXJ");
                        AddRelay(InputRelays, "LUXJ");
                        AddRelay(InputRelays, "YXJ");
                        AddRelay(InputRelays, "DJ");
                        AddRelay(InputRelays, "2DJ");
                        AddRelay(OutputRelays, "LXJ");
                        AddRelay(OutputRelays, "ZXJ");
                        AddRelay(OutputRelays, "DXJ");
                        AddRelay(OutputRelays, "TXJ");
                        AddRelay(OutputRelays, "LUXJ");
                        AddRelay(OutputRelays, "YXJ");
                        break;
                    case SignalType.三方向出站:
                        AddRelay(InputRelays, "LXJ");
                        AddRelay(InputRelays, "ZXJ");
                        AddRelay(InputRelays, "DXJ");
                        AddRelay(InputRelays, "LUXJ");
                        AddRelay(InputRelays, "DJ");
                        AddRelay(InputRelays, "2DJ");
                        AddRelay(OutputRelays, "LXJ");
                        AddRelay(OutputRelays, "ZXJ");
                        AddRelay(OutputRelays, "DXJ");
                        AddRelay(OutputRelays, "LUXJ");
                        break;
                    case SignalType.L5_黄闪黄:
                        AddRelay(InputRelays, "LXJ");
                        AddRelay(InputRelays, "ZXJ");
                        AddRelay(InputRelays, "TXJ");
                        AddRelay(InputRelays, "YXJ");
                        AddRelay(InputRelays, "SUJ");
                        AddRelay(InputRelays, "SNJJ");
                        AddRelay(InputRelays, "DJ");
                        AddRelay(InputRelays, "2DJ");
                        AddRelay(OutputRelays, "LXJ");
                        AddRelay(OutputRelays, "ZXJ");
                        AddRelay(OutputRelays, "TXJ");
                        AddRelay(OutputRelays, "YXJ");
                        AddRelay(OutputRelays, "SUJ");
                        break;
                }
            }
        }

        private void AddRelay(List<IOItem> relays, string relayName)
        {
            relays.Add(new IOItem() { DeviceName = name_, RelayName = relayName, DeviceID = ID });
        }

        public string DefaultColor
        {
            // Both accessors work on the first Circle, which for the shown subclasses is the lamp
            // created with defaultBrush_. They expect such a Circle to exist.
            get
            {
                Circle circle = GetDefaultLight();
                return Graphic.GetBrushName(circle.DefaultBrush);
            }
            set
            {
                Circle circle = GetDefaultLight();
                // Colour names missing from Graphic.ColorDict are ignored without any change or
                // error.
                if (Graphic.ColorDict.ContainsKey(value))
                {
                    circle.DefaultBrush = Graphic.ColorDict[value];
                    InvalidateVisual();
                }
            }
        }

        private Circle GetDefaultLight()
        {
            // Returns the first Circle in drawing order, or null if there is none.
            foreach (Graphic graph in graphics_)
                if (graph is Circle)
                    return graph as Circle;
            return null;
        }
        #endregion

        /// <summary>
        /// Brush given to the lamp that Signal_1L creates.
        /// </summary>
        protected Brush defaultBrush_ = Brushes.Red;
        protected SignalType ioType_ = SignalType.L1;
        #endregion

        #region 构造函数
        public Signal()
        {
            AddMenuItem("Add button", MenuAddButton_Click);
            propertyNames_.Add("IsSingleMode");
            propertyNames_.Add("IOType");
            propertyNames_.Add("DefaultColor");
        }
        #endregion

        #region 方法
        internal override void AddDefaultRelays()
        {
            // Assigning the current type back runs the setter, which rebuilds both relay lists
            // with the current name and ID.
            IOType = ioType_;
        }

        private void MenuAddButton_Click(object sender, RoutedEventArgs e)
        {
            Point point = new Point(0,0);
            // With the default Margin of -5 and lamp radius R, a left-facing signal places the
            // button at X = 5 + R and a right-facing one at X = -5 - R, at the signal origin's Y.
            point.X += IsLeft ? -Margin+Circle.DefaultRadius: Margin- Circle.DefaultRadius;
            // 转换信号机中为真实点
            point = TranslatePoint(point, this.VisualParent as StationCanvas);
            // 创建按钮
            SmallButton button = GraphicFactory.CreateElement(
                GraphicFactory.DeviceType.SMALL_BUTTON, point) as SmallButton;
            // The button copies this signal's up/down flag, station and ID, and an up button is
            // swapped vertically. The code expects the parent to be a StationCanvas.
            button.IsUp = IsUp;
            button.StationID = StationID;
            button.ID = ID;
            button.TypeID = 5;
            if (IsUp)
                button.SwapUpDown();
            button.Name = "";
            (this.VisualParent as StationCanvas).Children.Add(button);
            MainWindow.Instance.MyPropertyControl.Target = button;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Only a double click opens the type dialog, and ShowDialog blocks until the dialog
            // closes.
            if (e.ClickCount == 2)
            {
                SignalTypeWindow window = new SignalTypeWindow(this);
                window.ShowDialog();
            }
        }

        /// <summary>
        /// 恢复默认的图形显示方向
        /// </summary>
        internal void ResetDefaultGraphic()
        {
            // In railway mode IsUp is inverted and stays inverted, so a signal arriving with IsUp
            // true ends with IsUp false and a vertically swapped graphic. The default shapes match
            // IsUp and IsLeft both true, so only false flags trigger a swap.
            if (!IsSubwayMode)
                IsUp = !IsUp;
            if (!IsUp)
                SwapUpDown();
            if (!IsLeft)
                SwapLeftRight();
            if (!IsSubwayMode)
                SetDefaultNamePos();
        }

        public override void SetDefaultNamePos()
        {
            // The name is centred on X = 0. With Margin -5 and radius R, IsUp gives Y = -7 - 2R -
            // height, placing the name above the lamp; otherwise Y = 7 + 2R, placing it below.
            namePoint_ = new Point(
                -formattedName_.Width / 2,
                IsUp ? Margin - 2 - Circle.DefaultRadius * 2 - formattedName_.Height :
                -Margin + 2 + Circle.DefaultRadius * 2);
        }

        #region 串并行化
        public override void ReadXml(XmlReader reader)
        {
            // Red is used when the attribute is missing, or when an earlier attribute fails to
            // parse before this one is read.
            string color = "Red";
            try
            {
                // The first missing or malformed attribute throws, and the later ones keep their
                // current values. Setting IOType here also rebuilds the relay lists.
                IsSingleMode = bool.Parse(reader.GetAttribute("IsSingleMode"));
                IsUp = bool.Parse(reader.GetAttribute("IsUp"));
                IsLeft = bool.Parse(reader.GetAttribute("IsLeft"));
                IOType = (SignalType)Enum.Parse(typeof(SignalType),
                    reader.GetAttribute("IOType"));
                color = reader.GetAttribute("DefaultColor") ?? color;
            }
            catch (Exception)
            {
                Debug.Print("Signal XML format Changed!");
            }
            base.ReadXml(reader);
            // The DefaultColor setter looks up the lamp Circle and ignores names not in
            // Graphic.ColorDict.
            DefaultColor = color;
        }
        public override void WriteXml(XmlWriter writer)
        {
            // Bools are written as True or False, which bool.Parse reads back.
            writer.WriteAttributeString("IsSingleMode", IsSingleMode.ToString());
            writer.WriteAttributeString("IsUp", IsUp.ToString());
            writer.WriteAttributeString("IsLeft", IsLeft.ToString());
            writer.WriteAttributeString("IOType", IOType.ToString());
            writer.WriteAttributeString("DefaultColor", DefaultColor);
            base.WriteXml(writer);
        }
        #endregion

        internal override void Flip(Point point)
        {
            // A flip mirrors the signal, so both facing and up/down flags swap before the base
            // flip places the name again.
            IsLeft = !IsLeft;
            IsUp = !IsUp;
            base.Flip(point);
        }
        #endregion
    }

}
