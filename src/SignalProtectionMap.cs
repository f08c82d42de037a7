/*
 * Links each signal to the track device whose end point it sits on, and saves those links as XML.
 * CreateSignalMap rebuilds three dictionaries from a flat element list. It checks each connectable
 * device's left and right points against every signal's top-left corner. A match goes into the
 * protection map, with a switch position, when the signal's side agrees, and into the pre map
 * otherwise. Save rebuilds the maps before serializing, because WriteXml reads only the
 * dictionaries.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Windows;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace 线路绘图工具
{
    public class SignalProtectionMap : IXmlSerializable
    {
        /// <summary>
        /// Maps each signal to the device it protects. Entries are set by indexer, so a signal
        /// matching several devices keeps the last one in element order.
        /// </summary>
        public Dictionary<Signal, Device> SignalMap { get; set; }
        public Dictionary<Signal, RailSwitch.SwitchPosition> SignalProtectPositionMap { get; set; }

        /// <summary>
        /// Holds signals found at a device point but facing the other way. It is filled alongside
        /// SignalMap, and WriteXml does not write it.
        /// </summary>
        public Dictionary<Signal, Device> SignalPreMap { get; set; }

        public SignalProtectionMap()
        {
            SignalMap = new Dictionary<Signal, Device>();
            SignalPreMap = new Dictionary<Signal, Device>();
            SignalProtectPositionMap = new Dictionary<Signal, RailSwitch.SwitchPosition>();
        }

        /// <summary>
        /// The maps are cleared first, so each call reflects only the given elements.
        /// </summary>
        public void CreateSignalMap(List<GraphicElement> elements)
        {
            SignalMap.Clear();
            SignalPreMap.Clear();
            SignalProtectPositionMap.Clear();
            foreach (GraphicElement g in elements)
            {
                if (g is IConnectAble)
                {
                    IConnectAble d = g as IConnectAble;
                    FindProtectSignal(d, elements);
                }
            }
        }

        /// <summary>
        /// Left points are searched for signals whose IsLeft is false and right points for IsLeft
        /// true. Each point's index i is passed along so that it can pick the switch position.
        /// </summary>
        private void FindProtectSignal(IConnectAble connectableDevice, List<GraphicElement> elements)
        {
            List<Point> leftPoints = new List<Point>();
            List<Point> rightPoints = new List<Point>();
            connectableDevice.GetLeftPoints(leftPoints);
            connectableDevice.GetRightPoints(rightPoints);

            for (int i = 0; i < leftPoints.Count; i++)
            {
                FindProtectSignal(connectableDevice as Device, leftPoints, i, elements, false);
            }
            for (int i = 0; i < rightPoints.Count; i++)
            {
                FindProtectSignal(connectableDevice as Device, rightPoints, i, elements, true);
            }
        }

        /// <summary>
        /// The position is set only for a signal that matched on side.
        /// </summary>
        private void HandleSwitchPosition(Signal signal, int i, List<Point> points)
        {
            // Two points on one side give a two-way choice: index 0 gives PosNormal and index 1
            // gives PosReverse. One point, or any other count, gives PosNeither.
            if (points.Count == 2)
            {
                SignalProtectPositionMap[signal] = i == 0 ? RailSwitch.SwitchPosition.PosNormal : RailSwitch.SwitchPosition.PosReverse;
            }
            else
            {
                SignalProtectPositionMap[signal] = RailSwitch.SwitchPosition.PosNeither;
            }
        }

        /// <summary>
        /// Uses a 0.1 tolerance on the signal's TopLeft against points[i]. Every signal that
        /// matches on side gets its position.
        /// </summary>
        private void FindProtectSignal(Device device, List<Point> points, int i, List<GraphicElement> elements, bool isSignalLeft)
        {
            // Every element is scanned for each point, so the work grows with devices times points
            // times elements.
            foreach (GraphicElement g in elements)
            {
                if (g is Signal)
                {
                    Signal s = g as Signal;
                    Point o = s.TopLeft;
                    if (Line.IsPointsMatch(o, points[i], 0.1))
                    {
                        if (s.IsLeft == isSignalLeft)
                        {
                            // SignalMap and the position map are always set together, so the
                            // position lookup in WriteXml always finds its key.
                            SignalMap[s] = device;
                            HandleSwitchPosition(s, i, points);
                        }
                        else
                        {
                            SignalPreMap[s] = device;
                        }
                    }
                }
            }
        }

        public void Save(string path, List<GraphicElement> elements)
        {
            CreateSignalMap(elements);
            // StreamWriter replaces any existing file at path rather than appending to it.
            using (StreamWriter writer = new StreamWriter(path))
            {
                // XmlSerializer wraps the output in a root element named after the type and calls
                // WriteXml for its content.
                XmlSerializer s = new XmlSerializer(typeof(SignalProtectionMap));
                s.Serialize(writer, this);
            }
        }

        #region IXmlSerializable 成员

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
        }

        public void WriteXml(XmlWriter writer)
        {
            // Each entry becomes a KeyValuePair element holding a Signal element, with its switch
            // position, and a Device element. Both are identified by Name, ID and StationID.
            foreach (var kv in SignalMap)
            {
                writer.WriteStartElement("KeyValuePair");

                writer.WriteStartElement("Signal");
                writer.WriteAttributeString("Name", kv.Key.Name);
                writer.WriteAttributeString("ID", kv.Key.ID.ToString());
                writer.WriteAttributeString("StationID", kv.Key.StationID.ToString());
                writer.WriteAttributeString("SwitchPosition", SignalProtectPositionMap[kv.Key].ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("Device");
                writer.WriteAttributeString("Name", kv.Value.Name);
                writer.WriteAttributeString("ID", kv.Value.ID.ToString());
                writer.WriteAttributeString("StationID", kv.Value.StationID.ToString());
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
