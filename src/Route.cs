/*
 * A route from a start signal to an end signal, with an optional change signal. It lists incoming,
 * inside and leaving sections, switches with positions, and doors and relay devices. XML stores
 * each device as a name_id token. ReadXml builds placeholder objects holding only a name and ID,
 * and LoadDevices must be called afterwards to swap each placeholder for the matching drawing
 * element. Routes sort by start and end station IDs, then by their signals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace 线路绘图工具
{
    public class Route : IXmlSerializable, IComparable
    {
		public int ID { get; set; }
		public Signal StartSignal { get; set; }
		public Signal EndSignal { get; set; }
		public Signal ChangeSignal { get; set; }
		public string SignalColor { get; set; }

        public List<Device> IncomingSections { get; set; }
        public List<Device> InSections { get; set; }
        public List<Device> LeavingSections { get; set; }
        public List<RailSwitch> InSwitches { get; set; }
        public List<RailSwitch.SwitchPosition> SwitchPositions { get; set; }
        public List<Device> IncomingDoors { get; set; }
        public List<Device> InDoors { get; set; }
        public List<Device> Relays { get; set; }

		public string Direction { get; set; }

        public Route()
        {
            IncomingSections = new List<Device>();
            InSections = new List<Device>();
            LeavingSections = new List<Device>();
            InSwitches = new List<RailSwitch>();
            SwitchPositions = new List<RailSwitch.SwitchPosition>();
            IncomingDoors = new List<Device>();
            InDoors = new List<Device>();
            Relays = new List<Device>();
			// This default stays only until ReadXml replaces it with the attribute value, which is
			// null when the attribute is missing.
			Direction = "DIRDOWN";
        }

        #region IXmlSerializable
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
			ID = int.Parse(reader.GetAttribute("ID"));

			string startNameID = reader.GetAttribute("Start");
			StartSignal = new Signal { Name = GetDeviceName(startNameID), ID = GetDeviceID(startNameID) };

			string endNameID = reader.GetAttribute("End");
			EndSignal = new Signal { Name = GetDeviceName(endNameID), ID = GetDeviceID(endNameID) };

			string changeNameID = reader.GetAttribute("Change");
			// The literal "null" marks a route without a change signal, matching WriteXml.
			ChangeSignal = changeNameID == "null" ? null :
				new Signal { Name = GetDeviceName(changeNameID), ID = GetDeviceID(changeNameID) };

			SignalColor = reader.GetAttribute("Color");

			Direction = reader.GetAttribute("Direction");

            ReadSections(reader, "Incoming", IncomingSections);
            ReadSections(reader, "In", InSections);
            ReadSections(reader, "Leaving", LeavingSections);
            ReadSwitches(reader);

			// 进路无设备表提前，会丢失门和继电器设备
			SetSectionDevice(reader, "IncomingDoors", IncomingDoors);
			SetSectionDevice(reader, "InDoors", InDoors);
			SetSectionDevice(reader, "Relays", Relays);

            // All route data lives in attributes, so the whole element is skipped afterwards.
            reader.Skip();
        }

        private void ReadSwitches(XmlReader reader)
        {
            string switches = reader.GetAttribute("InSwitches");
            // An empty separator array splits on whitespace, and the empty pieces from the
            // trailing space are dropped.
            string[] sList = switches.Split(new char[0]);
            foreach (string s in sList)
            {
                if (s.Length > 0)
                {
                    InSwitches.Add(new RailSwitch { Name = GetSwitchName(s), ID = GetDeviceID(s) });
                }
            }

            string positions = reader.GetAttribute("Positions");
            string[] pList = positions.Split(new char[0]);
            foreach (string s in pList)
            {
                if (s.Length > 0)
                {
                    SwitchPositions.Add((RailSwitch.SwitchPosition)Enum.Parse(typeof(RailSwitch.SwitchPosition), s));
                }
            }

        }

        private string GetSwitchName(string strNameID)
        {
            string name = GetDeviceName(strNameID);
            // Only one leading "D" is removed: "D12_2" gives name "12" with ID 2, and "DD5_1"
            // gives "D5".
            if (name.StartsWith("D"))
            {
                return name.Remove(0,1);
            }
            return name;
        }

        private void ReadSections(XmlReader reader, string groupCaption, List<Device> devices)
        {
            string sections = reader.GetAttribute(groupCaption);
            string[] sList = sections.Split(new char[0]);
            foreach (string s in sList)
            {
                if (s.Length > 0)
                {
                    devices.Add(new Device { Name = GetDeviceName(s), ID = GetDeviceID(s)});
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
			writer.WriteAttributeString("ID", ID.ToString());
			writer.WriteAttributeString("Start", StartSignal.NameID);
			writer.WriteAttributeString("End", EndSignal.NameID);
			writer.WriteAttributeString("Change", ChangeSignal == null ? "null" : ChangeSignal.NameID);

			// Writing recomputes SignalColor and overwrites the property, so a value read from XML
			// is replaced on save.
			SignalColor = GetSignalColor(); // calculate signal color
			writer.WriteAttributeString("Color", SignalColor);

			writer.WriteAttributeString("Direction", Direction);

            WriteSections(writer, "Incoming", IncomingSections);
            WriteSections(writer, "In", InSections);
            WriteSections(writer, "Leaving", LeavingSections);
            WriteSwitches(writer);

            // OutDoor
            string incomingDoors = GetSectionDevice(IncomingSections, typeof(PSDoor));
            writer.WriteAttributeString("\n\tIncomingDoors", incomingDoors);
            // InDoor
            string inDoors = GetSectionDevice(InSections, typeof(PSDoor));
            writer.WriteAttributeString("InDoors", inDoors);
            // Relays
            string relays = GetSectionDevice(IncomingSections, typeof(RelayButton));
            relays += GetSectionDevice(InSections, typeof(RelayButton));
            writer.WriteAttributeString("Relays", relays);
        }

        private string GetSectionDevice(List<Device> devices, Type type)
        {
            string result = "";
            foreach (Device device in devices)
            {
                // Only Section entries contribute; switches in a section list add nothing.
                if (device is Section)
                {
                    result += (device as Section).GetRelayDevices(type);
                }
            }
            return result;
        }

		private void SetSectionDevice(XmlReader reader, string groupCaption, List<Device> devices)
		{
			string groups = reader.GetAttribute(groupCaption);
			// A missing or empty attribute leaves the list unchanged. Tokens are split on single
			// spaces with empties removed.
			if (!string.IsNullOrEmpty(groups))
			{
				string[] items = groups.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string nameID in items)
				{
					devices.Add(new Device { Name = GetDeviceName(nameID), ID = GetDeviceID(nameID) });
				}
			}
		}

		private string GetSignalColor()
		{
			// Any reversed switch makes the colour "SignalYellow"; with no switches or none
			// reversed it is "SignalGreen".
			foreach (RailSwitch.SwitchPosition position in SwitchPositions)
			{
				if (position == RailSwitch.SwitchPosition.PosReverse)
				{
					return "SignalYellow";
				}
			}
			return "SignalGreen";
		}

        private void WriteSwitches(XmlWriter writer)
        {
            string result = "";
            foreach (RailSwitch s in InSwitches)
			{
				// Each switch is written with a "D" prefix and a trailing space, which
				// GetSwitchName and ReadSwitches undo on reading.
				result += "D" + s.NameID + " ";
			}
			writer.WriteAttributeString("InSwitches", result);

            result = "";
            foreach (RailSwitch.SwitchPosition p in SwitchPositions)
            {
                result += p.ToString() + " ";
            }
            writer.WriteAttributeString("Positions", result);
        }

        private void WriteSections(XmlWriter writer, string groupCaption, List<Device> devices)
        {
            string result = "";
            if (devices.Count != 0)
            {
                foreach (Device section in devices)
                {
					result += GetSectionNameID(section);
					result += " ";
                }
            }
            writer.WriteAttributeString(groupCaption, result);
        }
        #endregion

        public void LoadDevices(List<GraphicElement> elements)
        {
            // FindDevice yields null when nothing matches, and "as Signal" also yields null if the
            // match is not a Signal.
            StartSignal = FindDevice(elements, StartSignal.Name, StartSignal.ID) as Signal;
            EndSignal = FindDevice(elements, EndSignal.Name, EndSignal.ID) as Signal;
			if (ChangeSignal != null)
			{
				ChangeSignal = FindDevice(elements, ChangeSignal.Name, ChangeSignal.ID) as Signal;
			}

            LoadDevices(elements, IncomingSections);
            LoadDevices(elements, InSections);
            LoadDevices(elements, LeavingSections);
            for (int i = 0; i < InSwitches.Count; i++)
            {
                InSwitches[i] = FindDevice(elements, InSwitches[i].Name, InSwitches[i].ID) as RailSwitch;
                // Debug.Assert fires only in debug builds, so a release build can leave null
                // entries.
                Debug.Assert(InSwitches[i] != null);
            }

            LoadDevices(elements, IncomingDoors);
            LoadDevices(elements, InDoors);
            LoadDevices(elements, Relays);
        }

        private void LoadDevices(List<GraphicElement> elements, List<Device> devices)
        {
            for (int i = 0; i < devices.Count; i++)
            {
                devices[i] = FindDevice(elements, devices[i].Name, devices[i].ID);
                Debug.Assert(devices[i] != null);
            }
        }

        private Device FindDevice(List<GraphicElement> elements, string name, int id)
        {
            // Find returns the first match. A device matches on Name and ID. A switch also matches
            // on its section name and ID. Any other IPreName element matches on FullName, because
            // door and relay tokens are written with that name.
            return elements.Find(delegate(GraphicElement element)
            {
                if (element is Device)
                {
                    Device d = element as Device;
                    if (d.Name == name && d.ID == id)
                    {
                        return true;
                    }
                    if (d is RailSwitch)
                    {
                        RailSwitch rs = d as RailSwitch;
                        if (rs.SectionName == name && rs.SectionID == id)
                        {
                            return true;
                        }
                    }
					else if (element is IPreName)
					{
						if ((element as IPreName).FullName == name && d.ID == id)
						{
							return true;
						}
					}
                }
                return false;
            }) as Device;
        }

        private string GetSectionNameID(Device device)
        {
            if (device is Section)
            {
                return device.NameID;
            }
            else
            {
                RailSwitch rs = device as RailSwitch;
                // A switch inside a section list is written as "Section_ID(NameID)", which
                // GetDeviceName and GetDeviceID later parse back.
                return string.Format("{0}_{1}({2})", rs.SectionName, rs.SectionID, rs.NameID);
            }
        }

        private string GetDeviceName(string nameID)
        {
            // 考虑区段B_3(D12_2)
            if (nameID.Contains("("))
            {
                // The text between the parentheses replaces the whole token, so only the switch
                // part is kept.
                int startIndex = nameID.IndexOf('(') + 1;
                int distance = nameID.IndexOf(')') - startIndex;
                nameID = nameID.Substring(startIndex, distance);
            }

            // The last underscore splits name from ID, so a name with underscores survives:
            // "A_B_5" gives "A_B". A token with no underscore gives index −1, which Substring
            // rejects.
            int index = nameID.LastIndexOf('_');
            // B12_23 -> B12
            return nameID.Substring(0, index);
		}

		private int GetDeviceID(string nameID)
		{
			// 考虑区段B_3(D12_2)
			if (nameID.Contains("("))
			{
				int startIndex = nameID.IndexOf('(') + 1;
				int distance = nameID.IndexOf(')') - startIndex;
				nameID = nameID.Substring(startIndex, distance);
			}

			int index = nameID.LastIndexOf('_');
			// 2_12 -> 12
			return int.Parse(nameID.Substring(index + 1, nameID.Length - index - 1));
		}


		# region IComparable Members

		public int CompareTo(object obj)
		{
			Route route = obj as Route;
			// The comparison returns station-ID differences first; for example, start stations 2
			// and 5 give −3, so the first route sorts earlier. Signal comparison is used only when
			// both station pairs are equal.
			if (StartSignal.StationID == route.StartSignal.StationID)
			{
				if (EndSignal.StationID == route.EndSignal.StationID)
				{
					int result = StartSignal.CompareTo(route.StartSignal);
					if (result == 0)
					{
						return EndSignal.CompareTo(route.EndSignal);
					}
					return result;
				}
				return EndSignal.StationID - route.EndSignal.StationID;
			}
			return StartSignal.StationID - route.StartSignal.StationID;
		}

		#endregion
	}
}
