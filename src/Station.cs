/*
 * A station drawn as a black rectangle that owns relay buttons and platform screen doors placed at
 * fixed offsets inside it, and that can link to two sections. Devices are tied to the station by
 * PreName: creation sets it, renaming updates it, and LoadDevice gathers matching elements after a
 * file load. Section links are read from XML as name-only placeholders. LoadDevice resolves them
 * to real sections, which also registers the station with each one. Moving or resizing the station
 * repositions its devices.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.Diagnostics;

namespace 线路绘图工具
{
    public class Station : GraphicElement, IDelayCreator
    {
        /// <summary>
        /// These statics apply to every station created afterwards. The static constructor sets 100
        /// by 80 with four buttons and two doors.
        /// </summary>
        public static double DefaultWidth { get; set; }
        public static double DefaultHeight { get; set; }
        public static int ButtonCount { get; set; }
        public static int PSDCount { get; set; }
        public List<TrackSideDevice> Devices { get; set; }

        public double Width
        {
            get
            {
                return (graphics_[0] as Rectangle).Width;
            }
            set
            {
                (graphics_[0] as Rectangle).Width = value;
                SetButtonPosition();
                SetPsdPosition();
                InvalidateVisual();
            }
        }
        public double Height
        {
            get
            {
                return (graphics_[0] as Rectangle).Height;
            }
            set
            {
                (graphics_[0] as Rectangle).Height = value;
                SetButtonPosition();
                SetPsdPosition();
                InvalidateVisual();
            }
        }
        public override Point TopLeft
        {
            get => base.TopLeft;
            set
            {
                base.TopLeft = value;
                SetButtonPosition();
                SetPsdPosition();
            }
        }
        /// <summary>
        /// Pushing the new name into each device's PreName lets LoadDevice still match the devices
        /// to this station.
        /// </summary>
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
                if (Devices != null)
                {
                    foreach (TrackSideDevice d in Devices)
                    {
                        (d as IPreName).PreName = value;
                    }
                }
            }
        }
        protected Section section_0_;
        protected Section section_1_;
        public string Section_0
        {
            get { return section_0_ == null ? "" : section_0_.Name; }
            set
            {
                // Looks up a section by name among the main canvas children. An unknown name gives
                // null, which clears the link.
                section_0_ = FindSection(MainWindow.Instance.MainCanvas.Children, value);
                SetSection(section_0_, 0);
            }
        }
        public string Section_1
        {
            get { return section_1_ == null ? "" : section_1_.Name; }
            set
            {
                section_1_ = FindSection(MainWindow.Instance.MainCanvas.Children, value);
                SetSection(section_1_, 1);
            }
        }

        static Station()
        {
            DefaultWidth = 100;
            DefaultHeight = 80;
            ButtonCount = 4;
            PSDCount = 2;
        }

        public Station()
            : base()
        {
            propertyNames_.Add("Width");
            propertyNames_.Add("Height");
            propertyNames_.Add("Section_0");
            propertyNames_.Add("Section_1");
            Devices = new List<TrackSideDevice>();
        }

        public override void CreateDefaultGraphic()
        {
            // With any button count other than 4, the height is halved; the default 80 becomes 40.
            AddGraphic(new Rectangle()
            {
                Width = DefaultWidth,
                Height = ButtonCount == 4 ? DefaultHeight : DefaultHeight / 2,
                BackBrush = Brushes.Black
            });
            for (int i = 0; i < ButtonCount; i++)
            {
                // Buttons alternate EB and HD names, paired by i / 2, so four buttons become EB0,
                // HD0, EB1, HD1. They are added before the doors so their list index matches the
                // slot table in SetButtonPosition.
                Devices.Add(new RelayButton()
                {
                    Name = (i % 2 == 0 ? "EB" : "HD") + (i / 2),
                    PreName = Name,
                    TopLeft = TopLeft
                });
            }
            for (int i = 0; i < PSDCount; i++)
            {
                Devices.Add(new PSDoor()
                {
                    Width = Width - 10,
                    Name = "PSD" + i,
                    PreName = Name,
                    TopLeft = TopLeft
                });
            }
            SetButtonPosition();
            SetPsdPosition();
            // Positions are set before the devices build their graphics and name positions.
            foreach (var d in Devices)
            {
                d.CreateDefaultGraphic();
                d.SetDefaultNamePos();
            }
        }

        public void SetPsdPosition()
        {
            if (Devices.Count > 0)
            {
                // Doors sit 5 units in from the left, one 5 below the top and one 5 above the
                // bottom edge. Only non-button devices advance the slot.
                Vector[] positions = {
                    new Vector(5, 5),
                    new Vector(5, Height - 5)
                };
                int i = 0;
                foreach (var d in Devices)
                {
                    if (d is RelayButton)
                        continue;
                    d.TopLeft = TopLeft + positions[i];
                    ++i;
                }
            }
        }

        public void SetButtonPosition()
        {
            if (Devices.Count > 0)
            {
                // Slots are chosen by list index, clockwise from top-left. At width 100 and height
                // 80 they are (15,30), (85,30), (85,62) and (15,62) from TopLeft.
                Vector[] positions = {
                    new Vector (15, 30),
                    new Vector(Width - 15, 30),
                    new Vector(Width - 15, Height - 12 - 6),
                    new Vector(15, Height - 12 - 6)
                };

                for (int i = 0; i < Devices.Count; i++)
                {
                    if (Devices[i] is RelayButton)
                    {
                        Devices[i].TopLeft = TopLeft + positions[i];
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the rectangle's shape and moves it to where the turned one lies. Each device goes
        /// back to its place, so its own Flip turns it whichever flips first.
        /// </summary>
        internal override void Flip(Point point)
        {
            List<Point> places = Devices.ConvertAll(d => d.TopLeft);
            // Example: flipping about (1000, 600) with TopLeft (100, 50) and size 100 by 80 gives
            // (800, 470). The TopLeft setter lays out the devices again, and the loop then puts
            // back their saved places.
            TopLeft = new Point(point.X - TopLeft.X - Width, point.Y - TopLeft.Y - Height);
            for (int i = 0; i < Devices.Count; i++)
            {
                Devices[i].TopLeft = places[i];
            }
        }

        public override void AddToCanvas(Canvas canvas)
        {
            // Devices are added as separate canvas children after the station itself.
            base.AddToCanvas(canvas);
            foreach (var d in Devices)
            {
                d.AddToCanvas(canvas);
            }
        }

        public override void ReadXml(XmlReader reader)
        {
            try
            {
                string sectionName = reader.GetAttribute("Section_0");
                // Placeholders carry only the name, so Section_0 and Section_1 report it until
                // LoadDevice swaps in the real sections.
                if (sectionName != "")
                {
                    section_0_ = new Section() { Name = sectionName };
                }
                sectionName = reader.GetAttribute("Section_1");
                if (sectionName != "")
                {
                    section_1_ = new Section() { Name = sectionName };
                }
                base.ReadXml(reader);
                (graphics_[0] as Rectangle).BackBrush = Brushes.Black;
                // ZIndex -1 draws the station behind siblings that keep the default ZIndex of 0.
                SetValue(Panel.ZIndexProperty, -1);
            }
            catch(Exception e)
            {
                // A failed read is logged, and the station keeps whatever was read before the
                // failure.
                Debug.WriteLine("Station format changed: " + e.Message);
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // Written before base.WriteXml so these attributes come before anything the base
            // writes.
            writer.WriteAttributeString("Section_0", Section_0);
            writer.WriteAttributeString("Section_1", Section_1);
            base.WriteXml(writer);
        }

        private Section FindSection(UIElementCollection elements, string sectionName)
        {
            foreach (var r in elements)
            {
                if (r is Section)
                {
                    if ((r as Section).Name == sectionName)
                        return r as Section;
                }
            }
            return null;
        }

        private Section FindSection(List<GraphicElement> elements, string sectionName)
        {
            // Returns the first Section with a matching name, or null.
            return elements.Find(element => {
                if (element is Section)
                    return (element as Section).Name == sectionName;
                return false;
            }) as Section;
        }

        internal void SetSection(Section section, int i)
        {
            if (i == 0) section_0_ = section;
            else section_1_ = section;
            if (section != null)
            {
                // The station registers itself with the section, passing which of its two slots it
                // fills.
                section.AddRelayDevice(this, i);
            }
        }

        public void LoadDevice(List<GraphicElement> elements)
        {
            // Matching devices are appended to Devices in the order they appear in elements.
            List<GraphicElement> devices = elements.FindAll(element => {
                IPreName pre = element as IPreName;
                if (pre != null) return pre.PreName == Name;
                return false;
            });
            foreach (var d in devices)
            {
                Devices.Add(d as TrackSideDevice);
            }
            // Replaces the name-only placeholders from ReadXml with the matching sections in
            // elements. A name with no match clears the link.
            if (Section_0 != "") SetSection(FindSection(elements, Section_0), 0);
            if (Section_1 != "") SetSection(FindSection(elements, Section_1), 1);
        }
    }
}
