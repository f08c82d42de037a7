/*
 * Holds the saved forms of a drawing. StationElements stores all graphic elements as one
 * polymorphic XML list, and StationProperty exposes global drawing settings as named properties.
 * StationTopoloty with TopolotyNode records which connectable devices touch on their left and
 * right sides. Saving topology builds nodes from a sorted element list and links them by matching
 * endpoints. Loading needs the already-loaded element list, because neighbours are written as
 * name, ID and station id and must be turned back into objects. SwitchSection groups the switches
 * sharing one track section and produces its balises.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Schema;

namespace 线路绘图工具
{
    public class StationElements
    {
        /// <summary>
        /// Each XmlElement attribute maps one element name to a concrete type so the list
        /// round-trips polymorphically; XmlSerializer cannot write an element whose runtime type is
        /// not listed here.
        /// </summary>
        [XmlElement("Section", typeof(Section))]
        [XmlElement("RailSwitch", typeof(RailSwitch))]
        [XmlElement("Signal", typeof(Signal))]
        [XmlElement("CommandButton", typeof(CommandButton))]
        [XmlElement("SmallButton", typeof(SmallButton))]
        [XmlElement("RelayButton", typeof(RelayButton))]
        [XmlElement("PSDoor", typeof(PSDoor))]
        [XmlElement("Station", typeof(Station))]
        [XmlElement("Balise", typeof(Balise))]
        [XmlElement("Axle", typeof(Axle))]
        [XmlElement("GraphicElement", typeof(GraphicElement))]
        public List<GraphicElement> Elements { get; set; } = new List<GraphicElement>();

        public void Save(string path)
        {
            using (StreamWriter sw = new StreamWriter(path))
            {
                XmlSerializer xmlElements = new XmlSerializer(typeof(StationElements));
                xmlElements.Serialize(sw, this);
            }

            // After the XML, a relay summary is always written to SectionRelay.txt. That is a
            // relative path resolved against the process's current directory, not the folder of
            // path.
            SaveSectionRelays();
        }

        public void SaveSectionRelays()
        {
            using (StreamWriter sw = new StreamWriter("SectionRelay.txt"))
            {
                foreach (GraphicElement elem in Elements)
                {
                    if (!(elem is Section))
                    {
                        continue;
                    }

                    Section sec = elem as Section;
                    // An empty PSDoor string is treated as no doors, and such sections get no
                    // line. Otherwise the line holds the section's NameID padded to 8, the PSDoor
                    // text padded to 14, then the relay-button text.
                    string szdoors = sec.GetRelayDevices(typeof(PSDoor));
                    if (szdoors != "")
                    {
                        string szRelayButtons = sec.GetRelayDevices(typeof(RelayButton));
                        sw.WriteLine(string.Format("{0, -8}: {1, -14}{2}",
                           sec.NameID, szdoors, szRelayButtons));
                    }
                }
            }
        }

        public static StationElements Open(string path)
        {
            using (StreamReader sr = new StreamReader(path))
            {
                XmlSerializer xmlElements = new XmlSerializer(typeof(StationElements));
                StationElements se = xmlElements.Deserialize(sr) as StationElements;

                // Delayed references are resolved only after the whole list exists, so an
                // IDelayCreator can refer to elements that come after it in the file.
                foreach (GraphicElement elem in se.Elements)
                {
                    if (elem is IDelayCreator)
                    {
                        (elem as IDelayCreator).LoadDevice(se.Elements);
                    }
                }

                return se;
            }
        }

        public void AddElementsToCanvas(Canvas canvas)
        {
            foreach (GraphicElement element in Elements)
            {
                // A WPF element can have only one parent, so these elements must not already
                // belong to another panel.
                canvas.Children.Add(element);
            }
        }
    }


    /// <summary>
    /// Every property except 联锁区名称 forwards to a static member of another class, so reading or
    /// writing any instance reads or changes a program-wide setting. PropertyNames gives the
    /// display order and is kept out of the XML.
    /// </summary>
    public class StationProperty : ISetProperty
    {
        [XmlIgnore]
        public List<string> PropertyNames { get { return propertyNames_; } }
        private List<string> propertyNames_ = new List<string>();

        public StationProperty()
        {
            // This default applies only at construction; deserialization overwrites it when the
            // XML holds a value.
            联锁区名称 = "联锁区测试";
            propertyNames_.Add("联锁区名称");
            propertyNames_.Add("联锁区ID");
            propertyNames_.Add("分辨率");
            propertyNames_.Add("直线长度");
            propertyNames_.Add("直线厚度");
            propertyNames_.Add("道岔角度");
            propertyNames_.Add("道岔长度");
            propertyNames_.Add("直股长度");
            propertyNames_.Add("斜股高度");
            propertyNames_.Add("双向站台");
            propertyNames_.Add("区段长度");
            propertyNames_.Add("股道长度");

            propertyNames_.Add("地铁模式");
            propertyNames_.Add("按名称排序");
        }
        public string 联锁区名称
        {
            get;
            set;
        }

        public int 联锁区ID
        {
            get
            {
                return GraphicElement.CurrentStationID;
            }
            set
            {
                GraphicElement.CurrentStationID = value;
            }
        }

        public Point 分辨率
        {
            get
            {
                // Without a main window the getter returns (0, 0); the setter has no such check
                // and needs MainWindow.Instance.
                if (MainWindow.Instance != null)
                {
                    var sc = MainWindow.Instance.MainCanvas;
                    return new Point(sc.Width, sc.Height);
                }
                return new Point();
            }
            set
            {
                var sc = MainWindow.Instance.MainCanvas;
                sc.Width = value.X;
                sc.Height = value.Y;
            }
        }

        public double 直线长度
        {
            get
            {
                return Line.LineLength;
            }
            set
            {
                Line.LineLength = value;
            }
        }

        public double 直线厚度
        {
            get
            {
                return Line.LineThickness;
            }
            set
            {
                Line.LineThickness = value;
            }
        }
        public int 道岔角度
        {
            get
            {
                return RailSwitch.SwitchDegrees;
            }
            set
            {
                RailSwitch.SwitchDegrees = value;
            }
        }
        public double 道岔长度
        {
            get
            {
                return RailSwitch.SectionLength;
            }
            set
            {
                RailSwitch.SectionLength = value;
            }
        }
        public double 直股长度
        {
            get
            {
                return RailSwitch.DefaultNormalDistance;
            }
            set
            {
                RailSwitch.DefaultNormalDistance = value;
            }
        }
        public double 区段长度
        {
            get
            {
                return Section.DistanceWithLogic;
            }
            set
            {
                Section.DistanceWithLogic = value;
            }
        }
        public double 股道长度
        {
            get
            {
                return Section.DistanceWithoutLogic;
            }
            set
            {
                Section.DistanceWithoutLogic = value;
            }
        }
        public double 斜股高度
        {
            get
            {
                return RailSwitch.DefaultReverseDistance;
            }
            set
            {
                RailSwitch.DefaultReverseDistance = value;
            }
        }

        public bool 地铁模式
        {
            get
            {
                return Signal.IsSubwayMode;
            }
            set
            {
                Signal.IsSubwayMode = value;
            }
        }

        public bool 按名称排序
        {
            get { return StationCanvas.SortDeviceByName; }
            set { StationCanvas.SortDeviceByName = value; }
        }

        public bool 双向站台
        {
            // Only ButtonCount decides the getter: 4 means two-way and any other value one-way, so
            // PSDCount is never consulted.
            get { return Station.ButtonCount == 4; }
            set 
            {
                // 2 relaybuttons for one way station, 1 PSD door for one way station
                Station.ButtonCount = value ? 4 : 2;
                Station.PSDCount = value ? 2 : 1;
            }
        }
    }

    /// <summary>
    /// Nodes is rebuilt from scratch on Save and replaced by the deserialized list on Open.
    /// </summary>
    public class StationTopoloty
    {
        [XmlElement("TopolotyNode", typeof(TopolotyNode))]
        public List<TopolotyNode> Nodes { get; set; }

        private void CreateTopoloty(List<GraphicElement> sortedElements)
        {
            Nodes = new List<TopolotyNode>();
            foreach (GraphicElement element in sortedElements)
            {
                if (element is IConnectAble)
                {
                    Nodes.Add(new TopolotyNode(element as IConnectAble));
                }
            }

            // Neighbours are searched only after every node exists, since a neighbour may come
            // later in the list.
            foreach (TopolotyNode node in Nodes)
            {
                FindLeftNodes(node);
                FindRightNodes(node);
            }
        }

        private void FindLeftNodes(TopolotyNode targetNode)
        {
            List<Point> leftPoints = new List<Point>();
            targetNode.ConnectableDevice.GetLeftPoints(leftPoints);
            FindConnectedNodes(leftPoints, targetNode, true);
        }

        private void FindRightNodes(TopolotyNode targetNode)
        {
            List<Point> rightPoints = new List<Point>();
            targetNode.ConnectableDevice.GetRightPoints(rightPoints);
            FindConnectedNodes(rightPoints, targetNode, false);
        }

        private void FindConnectedNodes(List<Point> points,
            TopolotyNode targetNode, bool isLeft)
        {
            // For each endpoint on the requested side, every other node is added once if one of
            // its opposite-side points lies within 0.1 of the endpoint. The Contains check stops a
            // node touching two endpoints from being listed twice. An endpoint that matches no
            // node not already listed gets an empty neighbour node that wraps a new Section.
            List<TopolotyNode> nodes = isLeft ? targetNode.LeftNodes : targetNode.RightNodes;

            foreach (Point p in points)
            {
                bool bFound = false;
                foreach (TopolotyNode node in Nodes)
                {
                    if (node == targetNode)
                    {
                        continue;
                    }

                    if (nodes.Contains(node))
                    {
                        continue;
                    }

                    List<Point> opp = new List<Point>();
                    if (isLeft)
                    {
                        node.ConnectableDevice.GetRightPoints(opp);
                    }
                    else
                    {
                        node.ConnectableDevice.GetLeftPoints(opp);
                    }
                    if (IsPointsMatch(p, opp))
                    {
                        nodes.Add(node);
                        bFound = true;
                    }
                }

                if (!bFound)
                {
                    nodes.Add(new TopolotyNode());
                }
            }
        }

        private bool IsPointsMatch(Point point, List<Point> otherSidePoints)
        {
            foreach (Point p in otherSidePoints)
            {
                if (Line.IsPointsMatch(point, p, 0.1))
                {
                    return true;
                }
            }

            return false;
        }

        public void Save(string path, List<GraphicElement> sortedElements)
        {
            // The node graph is rebuilt from sortedElements each time before writing, so it
            // follows the element order and IDs of that list.
            CreateTopoloty(sortedElements);
            using (StreamWriter sw = new StreamWriter(path))
            {
                XmlSerializer xmlElements = new XmlSerializer(typeof(StationTopoloty));
                xmlElements.Serialize(sw, this);
            }
        }

        public static StationTopoloty Open(string path, List<GraphicElement> elements)
        {
            // The static Elements must be set before deserializing, because each TopolotyNode
            // resolves its device references through it while being read; it stays set afterwards
            // and is shared by all nodes.
            TopolotyNode.Elements = elements;
            using (StreamReader sr = new StreamReader(path))
            {
                XmlSerializer xmlElements = new XmlSerializer(typeof(StationTopoloty));
                StationTopoloty elems = xmlElements.Deserialize(sr) as StationTopoloty;
                // Neighbour entries come out of deserialization as separate node objects;
                // ConnectNodes swaps each for the top-level node that owns the same device.
                elems.ConnectNodes();
                return elems;
            }
        }

        private void ConnectNodes()
        {
            foreach (TopolotyNode node in Nodes)
            {
                ReLoad(node.LeftNodes);
                ReLoad(node.RightNodes);
            }
        }

        private void ReLoad(List<TopolotyNode> nodes)
        {
            for (int c = 0; c < nodes.Count; c++)
            {
                // Matching is by device reference, so an entry whose device has no top-level node
                // becomes null, which isEndNode skips.
                nodes[c] = FindNodeByDevice(nodes[c].NodeDevice);
            }
        }

        private TopolotyNode FindNodeByDevice(Device nodeDevice)
        {
            foreach (TopolotyNode node in Nodes)
            {
                if (node.NodeDevice == nodeDevice)
                {
                    return node;
                }
            }
            return null;
        }
    }



    /// <summary>
    /// Groups the switches in one CI that name the same track section; Name, ID and StationID
    /// identify the section in the exported files.
    /// </summary>
    public class SwitchSection : IBaliseCreator
    {
        public string Name { get; set; }
        public int ID { get; set; }
        public int StationID { get; set; }

        // 一个轨道区段可对应多道岔
        private List<RailSwitch> switches_ = new List<RailSwitch>();
        public List<RailSwitch> Switches { get { return switches_; } }

        private List<Balise> balises_ = new List<Balise>();
        public List<Balise> Balises { get { return balises_; } }

        //根据轨道数目 对两个或者三个轨道进行定位 每个轨道分左右
        // 对于交叉渡线 2个点内部无信标
        public void CreateBalise()
        {
            // Balises are rebuilt from scratch on each call. Two switches facing opposite ways
            // horizontally but the same way vertically get 4 balises. Any other grouping,
            // including a single switch or three switches, gets 3.
            balises_.Clear();
            if (switches_.Count == 2) //对称道岔
            {
                if (switches_[0].IsLeft != switches_[1].IsLeft &&
                   switches_[0].IsUp == switches_[1].IsUp)
                {
                    // 交叉渡线，不需要添加中间信标
                    CreateBalise(4);
                    return;
                }
            }
            CreateBalise(3);
        }

        private void CreateBalise(int nCount)
        {
            // Names run Name_0, Name_1 and so on, and every balise takes the first switch's
            // Direction, so the section needs at least one switch.
            for (int c = 0; c < nCount; c++)
            {
                balises_.Add(new Balise
                {
                    Name = Name + "_" + c.ToString(),
                    ParentDevice = this,
                    Direction = switches_[0].Direction
                });
            }
        }

        /// <summary>
        /// All switches in the section share one LogicID and the next free id is returned; for
        /// example, id 7 sets every switch to 7 and returns 8.
        /// </summary>
        public int SetLogicID(int id)
        {
            foreach (RailSwitch switch1 in switches_)
            {
                switch1.LogicID = id;
            }
            return id + 1;
        }
    }

    /// <summary>
    /// Written to XML as its device's name, ID and station id, plus lists of the same triples for
    /// left and right neighbours. Reading resolves those triples against the static Elements list,
    /// which must be assigned first.
    /// </summary>
    public class TopolotyNode  :IXmlSerializable
    {
        private List<TopolotyNode> leftNodes_ = new List<TopolotyNode>();
        public static List<GraphicElement> Elements { get; set; }

        public List<TopolotyNode> LeftNodes { get { return leftNodes_; } }
        public List<TopolotyNode> RightNodes { get { return rightNodes_; } }

        private List<TopolotyNode> rightNodes_ = new List<TopolotyNode>();

        public Device NodeDevice
        {
            get { return connectableDevice_ as Device; }
        }

        private IConnectAble connectableDevice_;
        public IConnectAble ConnectableDevice
        {
            get { return connectableDevice_; }
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor, and it also builds the empty
        /// neighbour for an unconnected endpoint; ReadXml replaces the Section it creates.
        /// </summary>
        public TopolotyNode()
        {
            connectableDevice_ = new Section();
        }

        public TopolotyNode(IConnectAble device)
        {
            connectableDevice_ = device;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // The device attributes are read while the reader is still on this node's own element,
            // before Read moves inside it.
            connectableDevice_ = GetXMLDevice(reader);

            reader.Read();
            ReadXmlNodes(reader, "LeftNodes", leftNodes_);
            ReadXmlNodes(reader, "RightNodes", rightNodes_);
            // After RightNodes the reader sits on this node's closing tag; Skip moves past it so
            // the serializer resumes at the next sibling.
            reader.Skip();
        }

        private void ReadXmlNodes(XmlReader reader, string startElementName,
            List<TopolotyNode> nodes)
        {
            reader.ReadStartElement(startElementName);

            while (reader.IsStartElement("Node"))
            {
                // Each Node element carries only attributes, so after its device is resolved Skip
                // moves straight to the next sibling.
                nodes.Add(new TopolotyNode(GetXMLDevice(reader)));
                reader.Skip();
            }
            // WriteXml writes an empty list as a self-closing element, which ReadStartElement
            // consumes whole, so an end tag is read only when Node children were present.
            if (nodes.Count > 0)
            {
                reader.ReadEndElement();
            }
        }

        private IConnectAble GetXMLDevice(XmlReader reader)
        {
            string name = reader.GetAttribute("DeviceName");
            // All three attributes must be present, since int.Parse throws on a missing or
            // non-numeric value. A device that cannot be found, or is not IConnectAble, yields
            // null.
            int id = int.Parse(reader.GetAttribute("DeviceID"));
            int stationID = int.Parse(reader.GetAttribute("StationID"));

            return FindDevice(name, id, stationID) as IConnectAble;
        }

        private Device FindDevice(string deviceName, int deviceID, int stationID)
        {
            foreach (GraphicElement element in Elements)
            {
                if (!(element is Device))
                {
                    continue;
                }

                Device device = element as Device;
                // The first device matching name, ID and station id wins; the result is null when
                // none does.
                if (device.Name.Equals(deviceName) && device.ID == deviceID
                    && device.StationID == stationID)
                {
                    return device;
                }
            }

            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            // Attributes go first because an XmlWriter accepts them only before the element's
            // child content.
            WriteXMLAttribute(writer, this);

            writer.WriteStartElement("LeftNodes");
            foreach (TopolotyNode refDevice in leftNodes_)
            {
                writer.WriteStartElement("Node");
                WriteXMLAttribute(writer, refDevice);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("RightNodes");
            foreach (TopolotyNode refDevice in rightNodes_)
            {
                writer.WriteStartElement("Node");
                WriteXMLAttribute(writer, refDevice);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private void WriteXMLAttribute(XmlWriter writer, TopolotyNode node)
        {
            // Needs the node's device to be a Device. Neighbours are written only as identity
            // triples, not as nested nodes, which is why loading has to relink them.
            writer.WriteAttributeString("DeviceName", node.NodeDevice.Name);
            writer.WriteAttributeString("DeviceID", node.NodeDevice.ID.ToString());
            writer.WriteAttributeString("StationID", node.NodeDevice.StationID.ToString());
        }

        /// <summary>
        /// True when the side has no real neighbour. Placeholder devices named "NULL" with ID 0 are
        /// ignored, and so are null entries, which stand for placeholders after a reload.
        /// </summary>
        public bool isEndNode(bool bLeft)
        {
            List<TopolotyNode> nodes = bLeft ? leftNodes_ : rightNodes_;
            bool bSingle = true;
            // An empty list also counts as an end; the loop stops at the first real neighbour.
            foreach (TopolotyNode node in nodes)
            {
                if (node == null)
                {
                    continue;
                }

                if (node.NodeDevice.Name == "NULL" &&
                    node.NodeDevice.ID == 0)
                {
                    continue;
                }

                bSingle = false;
                break;
            }

            return bSingle;
        }
    }
}
