/*
 * A track-side device drawn as three equal horizontal segments spanning Width. It carries a
 * PreName that prefixes its relay device names through FullName, and it stores PreName as an extra
 * XML attribute ahead of the base attributes.
 */
using System.Windows.Media;
using System.Xml;

namespace 线路绘图工具
{
    public class PSDoor : TrackSideDevice, IPreName
    {
        public double Width { get; set; }

		public string PreName { get; set; }
		public string FullName 
		{
			get { return PreName + "_" + name_; }
		}

        public override void CreateDefaultGraphic()
        {
            // The width is split into thirds laid end to end on y = 0; for example, Width 90 gives
            // segments 0–30, 30–60 and 60–90.
            double singleWidth = Width / 3;
            double xPos = 0;
            for (int i = 0; i < 3; i++)
            {
                var line = new Line { Pt0 = new System.Windows.Point(xPos, 0), Pt1 = new System.Windows.Point(xPos + singleWidth, 0) };
                AddGraphic(line);
                xPos += singleWidth;
            }
        }

        public override void SetDefaultNamePos()
        {
			// This does not set a position; it drops the cached formatted name and requests a
			// redraw.
			formattedName_ = null;
           	InvalidateVisual();
        }

		internal override void AddDefaultRelays()
		{
			// Relays are added only while the input list is empty, so repeated calls add no
			// duplicates. FullName is used, so PreName should be set first; otherwise names start
			// with "_".
			if (InputRelays.Count == 0)
			{
				InputRelays.Add(new IOItem { DeviceName = FullName, RelayName = "PSOJ", DeviceID = ID });
				InputRelays.Add(new IOItem { DeviceName = FullName, RelayName = "PSDJ", DeviceID = ID });
				
				OutputRelays.Add(new IOItem { DeviceName = FullName, RelayName = "PSOJ", DeviceID = ID });
				OutputRelays.Add(new IOItem { DeviceName = FullName, RelayName = "PSCJ", DeviceID = ID });
			}
		}

		public override void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("PreName", PreName);
			base.WriteXml(writer);
		}

		public override void ReadXml(XmlReader reader)
		{
			PreName = reader.GetAttribute("PreName");
			base.ReadXml(reader);
			// The cached formatted name is dropped after loading, because FullName may have
			// changed with the newly read PreName.
			formattedName_ = null;
		}
		
        // fields
        protected static Pen DefaultPen_ = new Pen(Brushes.DarkBlue, 3);
    }
}
