/*
 * A small square device drawn as one rectangle that can sit above or below its anchor. Its fore
 * colour lives in the rectangle's fill, while the back colour is only stored and saved; both must
 * be keys of Graphic.ColorDict. Menu actions toggle the up/down layout or shift the button
 * sideways by a fixed step. Reading XML restores the settings and, after the base has read its
 * part, reapplies the border pen and fore colour to the first graphic.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;

namespace 线路绘图工具
{
    public class SmallButton : Device
    {
        /// <summary>
        /// Shared by all buttons; supplies both default colour names and the initial rectangle
        /// fill.
        /// </summary>
        private static Brush DefaultBrush_ = Brushes.DarkGreen;
        private static Pen DefaultPen_ = new Pen(Brushes.Gray, 1.0);
        public bool IsUp { get; set; }
        public int TypeID { get; set; }
        public bool IsToggle { get; set; }
        private string backColor_ = "DarkGreen";
        public string ForeColor
        {
            get
            {
                // Reads the fill of graphics_[0] back as a colour name, so the value always
                // follows the drawn rectangle.
                return Graphic.GetBrushName((graphics_[0] as Rectangle).BackBrush);
            }
            set
            {
                if (Graphic.ColorDict.ContainsKey(value))
                {
                    // Before any graphic exists, a valid colour passes the check but is not
                    // applied anywhere.
                    if (graphics_.Count > 0)
                    {
                        (graphics_[0] as Rectangle).BackBrush = Graphic.ColorDict[value];
                        InvalidateVisual();
                    }
                }
                else
                {
                    MessageBox.Show("Invalid forecolor");
                }
            }
        }
        public string BackColor
        {
            get
            {
                return backColor_;
            }
            set
            {
                if (Graphic.ColorDict.ContainsKey(value))
                {
                    // Only validated and kept for WriteXml; nothing in this class draws with it.
                    backColor_ = value;
                }
                else
                {
                    MessageBox.Show("Invalid backcolor");
                }
            }
        }
        public SmallButton()
            : base()
        {
            ForeColor = Graphic.GetBrushName(DefaultBrush_);
            BackColor = Graphic.GetBrushName(DefaultBrush_);
            AddMenuItem("Swap up/down", MenuSwapUpDown_Click);
            AddMenuItem("Offset left", MenuOffsetLeft_Click);
            AddMenuItem("Offset right", MenuOffsetRight_Click);
            TypeID = 1;
            propertyNames_.Add("TypeID");
            propertyNames_.Add("IsToggle");
            propertyNames_.Add("ForeColor");
            propertyNames_.Add("BackColor");
        }

        private void MenuSwapUpDown_Click(object sender, RoutedEventArgs e)
        {
            IsUp = !IsUp;
            SwapUpDown();
            SetDefaultNamePos();
            InvalidateVisual();
        }

        private void MenuOffsetLeft_Click(object sender, RoutedEventArgs e)
        {
            // This offset and the opposite one use equal and opposite vectors, so applying one
            // after the other returns the button to where it started.
            TopLeft += new Vector(Signal.Margin - Circle.DefaultRadius * 2, 0);
        }

        private void MenuOffsetRight_Click(object sender, RoutedEventArgs e)
        {
            TopLeft += new Vector(-Signal.Margin + Circle.DefaultRadius * 2, 0);
        }

        public override void CreateDefaultGraphic()
        {
            // A square of side twice Circle.DefaultRadius, centred horizontally on the anchor and
            // laid out for the up position. When IsUp is false, SwapUpDown then mirrors it.
            AddGraphic(new Rectangle()
            {
                Width = Circle.DefaultRadius * 2,
                Height = Circle.DefaultRadius * 2,
                Left = -Circle.DefaultRadius,
                Top = -Circle.DefaultRadius * 2 + Signal.Margin,
                BackBrush = DefaultBrush_,
                BorderPen = DefaultPen_
            });
            if (!IsUp)
            {
                SwapUpDown();
            }
        }

        public override void SetDefaultNamePos()
        {
            // The name is centred horizontally on the anchor and kept 2 units clear of the square:
            // above it when up, below it otherwise.
            namePoint_ = new Point(-formattedName_.Width / 2, IsUp ?
                Signal.Margin - 2 - formattedName_.Height - Circle.DefaultRadius * 2 :
                -Signal.Margin + 2 + Circle.DefaultRadius * 2);
        }

        internal override void Flip(Point point)
        {
            // IsUp swaps first, so the base flip places the name on the new side.
            IsUp = !IsUp;
            base.Flip(point);
        }

        public override void WriteXml(XmlWriter writer)
        {
            // Own attributes are written before base.WriteXml, which keeps them ahead of any
            // content the base writes.
            writer.WriteAttributeString("IsUp", IsUp.ToString());
            writer.WriteAttributeString("TypeID", TypeID.ToString());
            writer.WriteAttributeString("IsToggle", IsToggle.ToString());
            writer.WriteAttributeString("ForeColor", ForeColor);
            writer.WriteAttributeString("BackColor", backColor_);
            base.WriteXml(writer);
        }

        public override void ReadXml(XmlReader reader)
        {
            string foreColor = "DarkGreen";
            // Attributes are parsed in order, and a missing or malformed one stops the rest while
            // keeping values already read. If the failure comes before the ForeColor read,
            // foreColor stays DarkGreen.
            try
            {
                IsUp = bool.Parse(reader.GetAttribute("IsUp"));
                TypeID = int.Parse(reader.GetAttribute("TypeID"));
                IsToggle = bool.Parse(reader.GetAttribute("IsToggle"));
                foreColor = reader.GetAttribute("ForeColor");
                backColor_ = reader.GetAttribute("BackColor");
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            base.ReadXml(reader);
            Rectangle r = graphics_[0] as Rectangle;
            // A missing ForeColor attribute gives null, which skips this step and leaves the fill
            // from the base read. backColor_ is taken without validation.
            if (r != null && foreColor != null)
            {
                r.BorderPen = DefaultPen_;
                ForeColor = foreColor;
            }
        }
    }
}
