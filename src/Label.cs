/*
 * Renders a piece of text as a graphic inside an element, with editable text, font size, font
 * family and a named foreground color. These values and the text's position are stored as XML
 * attributes. The text is held in a FormattedText that the setters change in place, and the owning
 * element is asked to repaint after each change.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using System.Xml;
using System.Globalization;

namespace 线路绘图工具
{
    public class Label : Graphic
    {
        private FormattedText formattedText_;
        public string Text
        {
            get { return formattedText_.Text; }
            set
            {
                // Rebuilt with the current font and size; the brush given here is replaced on
                // every render.
                formattedText_ = new FormattedText(value, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(fontName_), size_, Brushes.Silver);
                if (element_ != null)
                {
                    element_.InvalidateVisual();
                }
            }
        }

        private int size_ = 10;
        public int Size
        {
            get { return size_; }
            set 
            { 
                // Zero or negative sizes are ignored; like FontName and ForeColor, this setter
                // repaints through element_ and so needs an owning element.
                if (value > 0)
                {
                    size_ = value;
                    formattedText_.SetFontSize(size_);
                    element_.InvalidateVisual();
                }
            }
        }

        private string fontName_ = "微软雅黑";
        public string FontName
        {
            get { return fontName_; }
            set 
            {
                fontName_ = value;
                formattedText_.SetFontFamily(value);
                element_.InvalidateVisual();
            }
        }


        private Brush foregroundBrush_ = Brushes.Silver;
        public string ForeColor
        {
            get { return GetBrushName(foregroundBrush_); }
            set 
            {
                // Names missing from ColorDict_ leave the color unchanged.
                if (ColorDict_.ContainsKey(value))
                {
                    foregroundBrush_ = ColorDict_[value];
                    element_.InvalidateVisual();
                }
            }
        }

        Point point_ = new Point();
        public double Left
        {
            set
            {
                point_.X = value;
            }
        }

        public double Top
        {
            set
            {
                point_.Y = value;
            }
        }

        public Label()
        {
            // Text is set first so formattedText_ exists before any other setter touches it.
            Text = "NULL";
            propertyNames_.Add("Text");
            propertyNames_.Add("Size");
            propertyNames_.Add("FontName");
            propertyNames_.Add("ForeColor");
        }


        public override void OnRender(DrawingContext dc)
        {
            // Selection overrides the stored color with yellow.
            formattedText_.SetForegroundBrush(IsSelected ? Brushes.Yellow : foregroundBrush_);
            dc.DrawText(formattedText_, point_);
        }

        public override void Offset(double x, double y)
        {
            point_.Offset(x, y);
        }

        // The text stays upright, so a mirror turns its box: the point moves by the text's size.
        public override void SwapLeftRight()
        {
            point_.X = -point_.X - formattedText_.Width;
        }

        public override void SwapUpDown()
        {
            // Example: Y = 5 with a text height of 14 becomes -19, so the box spans -19 to -5, the
            // mirror of 5 to 19.
            point_.Y = -point_.Y - formattedText_.Height;
        }

        public override void ReadXml(XmlReader reader)
        {
            try
            {
                // Text goes first because the following setters modify the FormattedText it
                // creates. A missing or bad attribute stops the remaining ones, and Skip still
                // moves the reader past the element.
                Text = reader.GetAttribute("Text");
                FontName = reader.GetAttribute("FontName");
                Size = int.Parse(reader.GetAttribute("Size"));
                ForeColor = reader.GetAttribute("ForeColor");
                point_ = Point.Parse(reader.GetAttribute("TextPoint"));
            }
            catch (Exception)
            {
            }
            reader.Skip();
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Text", Text);
            writer.WriteAttributeString("FontName", FontName);
            writer.WriteAttributeString("Size", Size.ToString());
            writer.WriteAttributeString("ForeColor", ForeColor);
            // Invariant culture writes the form that Point.Parse reads back.
            writer.WriteAttributeString("TextPoint", point_.ToString(CultureInfo.InvariantCulture));
        }

    }
}
