/*
 * A three-line switch graphic made of an approach section, a straight normal branch and an angled
 * reverse branch. The branches start a short nail length past the approach, which leaves a visible
 * gap. Three index lists record which graphics_ lines belong to each group, and the lists grow as
 * matching lines are added. The lists are saved as comma lists beside the switch's section, double
 * and distance settings. IsLeft and IsUp mirror the drawing, and the left/right point queries
 * report connection ends in parent Canvas coordinates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace 线路绘图工具
{
    public class RailSwitch : TrackSideDevice, IConnectAble
    {
        /// <summary>
        /// The static defaults are set before any instance exists, so the constructor can copy
        /// DefaultNormalDistance and DefaultReverseDistance.
        /// </summary>
        static RailSwitch()
        {
            NailLength_ = Line.LineThickness * 3;
            SectionLength = 50;
            SwitchDegrees = 60;
            DefaultNormalDistance = 25;
            DefaultReverseDistance = 25;
        }
        public enum SwitchPosition { PosNormal, PosReverse, PosNeither, PosError };

        #region Interfaces
        public static double SectionLength { get; set; }
        public static int SwitchDegrees { get; set; }
        public static double DefaultNormalDistance { get; set; }
        public static double DefaultReverseDistance { get; set; }


        /// <summary>
        /// Group 0 holds approach lines, group 1 normal lines and group 2 reverse lines; each entry
        /// is an index into graphics_.
        /// </summary>
        public List<int>[] SectionIndexList
        {
            get { return sectionIndexList_; }
        }

        public bool IsUp { get; set; }
        public bool IsLeft { get; set; }

		public string SectionName { get; set; }
		public int SectionID { get; set; }
		public int LogicID { get; set; }
		public string SectionNameID 
		{
			get
			{
				return SectionName + "_" + SectionID.ToString();
			}
		}
		public Section.DefaultDirection Direction { get; set; }
		public string DoubleName { get; set; }
		public int DoubleID { get; set; }

        public double NormalDistance { get; set; }
        public double ReverseDistance { get; set; }
		#endregion

        /// <summary>
        /// These names are paired with sectionIndexList_ by position, so element i is the XML
        /// attribute for group i.
        /// </summary>
        string[] LocalNames_ = new string[] { "Sections", "Normals", "Reverses" };

        private List<int>[] sectionIndexList_ = new List<int>[]{
			new List<int>(),
			new List<int>(),
			new List<int>()
		};

        public RailSwitch()
        {
            SectionName = "";
            DoubleName = "";
            DoubleID = -1;
            // The distances are copied once at construction, so changing the static defaults later
            // leaves existing switches unchanged.
            NormalDistance = DefaultNormalDistance;
            ReverseDistance = DefaultReverseDistance;
			propertyNames_.Add("SectionName");
			PropertyNames.Add("SectionID");
			propertyNames_.Add("Direction");
			propertyNames_.Add("DoubleName");
			propertyNames_.Add("DoubleID");
            propertyNames_.Add("NormalDistance");
            propertyNames_.Add("ReverseDistance");
			AddMenuItem("To normal", MenuToNormal_Click);
			AddMenuItem("To reverse", MenuToReverse_Click);
		}

        internal override void AddDefaultRelays()
        {
            // Relays are added only when both lists are empty, so a switch loaded with any relays
            // keeps exactly those.
            if (InputRelays.Count == 0 && OutputRelays.Count == 0)
            {
                InputRelays.Add(new IOItem { DeviceName = Name, RelayName = "DBJ" , DeviceID = ID});
                InputRelays.Add(new IOItem { DeviceName = Name, RelayName = "FBJ", DeviceID = ID });
                InputRelays.Add(new IOItem { DeviceName = Name, RelayName = "SJ", DeviceID = ID });

                OutputRelays.Add(new IOItem { DeviceName = Name, RelayName = "DCJ", DeviceID = ID });
                OutputRelays.Add(new IOItem { DeviceName = Name, RelayName = "FCJ", DeviceID = ID });
                OutputRelays.Add(new IOItem { DeviceName = Name, RelayName = "SJ", DeviceID = ID });
            }
        }

		public override void CreateDefaultGraphic()
		{
			// Lines are added to graphics_ directly rather than through AddGraphic, so the
			// endpoint matching is skipped and line i goes straight into group i.
			for (int i = 0; i < 3; i++)
			{
				var line = new Line();
				line.Element = this;
				graphics_.Add(line);
				sectionIndexList_[i].Add(i);
			}

			Line l0 = graphics_[0] as Line;
            Line l1 = graphics_[1] as Line;
            Line l2 = graphics_[2] as Line;
			// With SectionLength 50 and 60 degrees, the approach ends at x = 50. The normal branch
			// runs from 50 + nail to 100. The reverse branch starts at (nail·cos60 + 50,
			// nail·sin60) and ends at (100, 50·tan60 ≈ 86.6).
			l0.Points[1].X = SectionLength;
			l1.Points[0].X = SectionLength + NailLength_;
			l1.Points[1].X = l2.Points[1].X = SectionLength * 2;
            double angle = Math.PI / 180 * SwitchDegrees;
            l2.Points[0].X = NailLength_ * Math.Cos(angle) + SectionLength;
            l2.Points[0].Y = NailLength_ * Math.Sin(angle);
            l2.Points[1].Y = SectionLength * Math.Tan(angle);

            // Mirroring is applied after the right-hand, downward shape is built: left/right
            // first, then up/down.
            if (IsLeft)
            {
                SwapLeftRight();
            }

            if (IsUp)
            {
                SwapUpDown();
            }
		}

        public override void SetDefaultNamePos()
        {
			// formattedName_ must already exist. Its right edge sits 5 units before the approach
			// end; for example, a 20-wide name with SectionLength 50 gives x = round(50 − 20 − 5)
			// = 25, y = 5.
			namePoint_ = new Point(Math.Round((graphics_[0] as Line).Points[1].X - formattedName_.Width - 5), 5);
            if (IsLeft)
            {
                // For a left-hand switch the approach is mirrored to negative x, so the name
                // starts just inside its far end.
                namePoint_.X = -SectionLength + 5;
            }

            if (IsUp)
            {
                namePoint_.Y = Math.Round(-5 - formattedName_.Height);
            }
        }
        public override void ReadXml(XmlReader reader)
        {
            // A parse failure in this block is only logged. Properties read before the failing
            // attribute keep their new values, and the later ones keep their previous values.
            try
            {
				SectionName = reader.GetAttribute("SectionName");
				SectionID = int.Parse(reader.GetAttribute("SectionID"));
				Direction = (Section.DefaultDirection)Enum.Parse(typeof(Section.DefaultDirection), reader.GetAttribute("Direction"));
				DoubleName = reader.GetAttribute("DoubleName");
				DoubleID = int.Parse(reader.GetAttribute("DoubleID"));
				IsUp = bool.Parse(reader.GetAttribute("IsUp"));
                IsLeft = bool.Parse(reader.GetAttribute("IsLeft"));
                NormalDistance = double.Parse(reader.GetAttribute("NormalDistance"));
                ReverseDistance = double.Parse(reader.GetAttribute("ReverseDistance"));
            }
            catch (Exception)
            {
                Debug.Print("Switch XML format changed!");
            }
            // read section indexes
            for (int i = 0; i < 3; i++)
            {
                string indexes = reader.GetAttribute(LocalNames_[i]);
                StringToList(sectionIndexList_[i], indexes);
            }
            base.ReadXml(reader);
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("SectionName", SectionName);
			writer.WriteAttributeString("SectionID", SectionID.ToString());
			writer.WriteAttributeString("Direction", Direction.ToString());
			writer.WriteAttributeString("DoubleName", DoubleName);
			writer.WriteAttributeString("DoubleID", DoubleID.ToString());
			writer.WriteAttributeString("IsUp", IsUp.ToString());
            writer.WriteAttributeString("IsLeft", IsLeft.ToString());
            writer.WriteAttributeString("NormalDistance", NormalDistance.ToString());
            writer.WriteAttributeString("ReverseDistance", ReverseDistance.ToString());
            for (int i = 0; i < 3; i++)
            {
                // Each group is written as a comma-terminated list, for example [0, 3] becomes
                // "0,3,".
                writer.WriteAttributeString(LocalNames_[i], ListToString(sectionIndexList_[i]));
            }
            base.WriteXml(writer);
        }

        internal override void AddGraphic(GraphicElement addingElement)
        {
            // The count taken before the base add is the index the new graphic gets when the base
            // appends it.
            int count = graphics_.Count;
            base.AddGraphic(addingElement);
            // Only lines are grouped; any other graphic is kept but belongs to no group.
            if (!(graphics_[graphics_.Count - 1] is Line))
            {
                return;
            }
            // adding line success
            Line addingLine = graphics_[graphics_.Count - 1] as Line;
            int matchSectionIndex = -1;
            for (int i = 0; i < count; i++)
            {
                // pIndex 0–3 compares new point pIndex/2 with existing point pIndex%2, covering
                // all four endpoint pairs within 0.01. The first existing line that touches the
                // new line wins.
                for (int pIndex = 0; pIndex < 4; pIndex++)
                {
                    if (Line.IsPointsMatch(addingLine.Points[pIndex / 2], (graphics_[i] as Line).Points[pIndex % 2], 0.01))
                    {
                        matchSectionIndex = i;
                        break;
                    }
                }
                if (matchSectionIndex >= 0)
                {
                    break;
                }
            }
            // A line touching no existing line joins no group.
            if (matchSectionIndex < 0)
            {
                return;
            }
            // The new index joins the first group containing the matched line, so a branch
            // extension stays in its branch.
            for (int j = 0; j < 3; j++)
            {
                if (sectionIndexList_[j].Contains(matchSectionIndex))
                {
                    sectionIndexList_[j].Add(count);
                    break;
                }
            }
        }

        private string ListToString(List<int> list)
        {
            // An empty list gives an empty string.
            string result = "";
            foreach (int item in list)
            {
                result += item.ToString() + ",";
            }
            return result;
        }

		// format: no1,no2,no3,
		private void StringToList(List<int> intList, string listString)
		{
			// The trailing comma leaves an empty last item, which is skipped.
			string[] items = listString.Split(new char[] { ',' });
			foreach (string s in items)
			{
				if (s == "")
				{
					continue;
				}
				intList.Add(int.Parse(s));
			}
		}

        private void MenuToNormal_Click(object sender, RoutedEventArgs e)
        {
            // The switch shifts by twice SectionLength horizontally: right-hand switches move left
            // and left-hand switches move right.
            double length = SectionLength * 2;
            TopLeft += new Vector(IsLeft ? length : -length, 0);
        }
        private void MenuToReverse_Click(object sender, RoutedEventArgs e)
        {
            MenuToNormal_Click(null, null);
            // After the horizontal shift it also moves up by the reverse branch's end height,
            // about 86.6 with the unmirrored defaults.
            TopLeft -= new Vector(0, (graphics_[2] as Line).Points[1].Y);
        }

        // to get connect points for model iterator
        private Point GetMinLeftPoint(List<int> sectionIndexList, Point resultPoint)
        {
            // The seed point is folded through each line in the group, and the local result is
            // then translated into the parent Canvas's coordinates.
            foreach (int index in sectionIndexList)
            {
                Line line = graphics_[index] as Line;
                resultPoint = line.GetMinLeftPoint(resultPoint);
            }
            return TranslatePoint(resultPoint, VisualParent as Canvas);
        }
        private Point GetMaxRightPoint(List<int> sectionIndexList, Point resultPoint)
        {
            foreach (int index in sectionIndexList)
            {
                Line line = graphics_[index] as Line;
                resultPoint = line.GetMaxRightPoint(resultPoint);
            }
            return TranslatePoint(resultPoint, VisualParent as Canvas);
        }

        public void GetLeftPoints(List<Point> points)
        {
            // Seeds start at the largest value so the minimum search can only move them down.
            Point normalPoint = new Point(double.MaxValue, double.MaxValue);
            Point reversePoint = new Point(double.MaxValue, double.MaxValue);
            // A left-hand switch has two left ends (normal, then reverse) and one right end; a
            // right-hand switch is the reverse. Points are appended in that order.
            if (IsLeft)
            {
                points.Add(GetMinLeftPoint(sectionIndexList_[1], normalPoint));
                points.Add(GetMinLeftPoint(sectionIndexList_[2], reversePoint));
            }
            else
            {
                points.Add(GetMinLeftPoint(sectionIndexList_[0], normalPoint));
            }
        }

        public void GetRightPoints(List<Point> points)
        {
            Point normalPoint = new Point(double.MinValue, double.MinValue);
            Point reversePoint = new Point(double.MinValue, double.MinValue);
            if (IsLeft)
            {
                points.Add(GetMaxRightPoint(sectionIndexList_[0], normalPoint));
            }
            else
            {
                points.Add(GetMaxRightPoint(sectionIndexList_[1], normalPoint));
                points.Add(GetMaxRightPoint(sectionIndexList_[2], reversePoint));
            }
        }

        internal override void Flip(Point point)
        {
            // Mirroring in both axes swaps both orientation flags before the base flip places the
            // name again.
            IsLeft = !IsLeft;
            IsUp = !IsUp;
            base.Flip(point);
        }

        public override string ToString()
        {
			// This yields the switch's NameID followed by its section name, joined by "_".
			return NameID + "_" + SectionName;
        }

        private static double NailLength_;
    }
}
