/*
 * A track-side device drawn as a dark-green square with its name centred, exposing one input relay
 * named from PreName. Because rectangle fill and pen are not saved, they are reapplied after
 * loading.
 */
using System.Windows.Media;
using System.Xml;

namespace 线路绘图工具
{
	public class RelayButton : TrackSideDevice, IPreName
	{
		public string PreName { get; set; }
		public string FullName 
		{
			get { return PreName + "_" + name_; }
		}

		public override void CreateDefaultGraphic()
		{
			// The square has side 2·radius and is centred on x = 0, spanning −r to r. Its top is
			// at −2r + Margin, so its bottom lands at Margin.
			AddGraphic(new Rectangle
            {
                Width = Circle.DefaultRadius * 2,
                Height = Circle.DefaultRadius * 2,
                Left = -Circle.DefaultRadius,
                Top = -Circle.DefaultRadius * 2 + Signal.Margin,
                BackBrush = Brushes.DarkGreen,
                BorderPen = DefaultPen_
            });
		}

		public override void SetDefaultNamePos()
		{
			// The name is centred horizontally at y = −3; formattedName_ must already exist.
			namePoint_ = new System.Windows.Point(-formattedName_.Width / 2, -3);
		}

		internal override void AddDefaultRelays()
		{
			if (InputRelays.Count == 0)
			{
				// FullName is used, so PreName must be set before this runs.
				InputRelays.Add(new IOItem { DeviceName = FullName, RelayName = "EBJ", DeviceID = ID });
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

			// This assumes the first loaded graphic is a Rectangle. The fill and pen are set again
			// because the saved Rect carries neither.
			Rectangle rect = graphics_[0] as Rectangle;
			rect.BackBrush = Brushes.DarkGreen;
			rect.BorderPen = DefaultPen_;
		}

		// fields
		private static Pen DefaultPen_ = new Pen(Brushes.Gray, 1);
	}
}
