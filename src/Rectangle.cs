/*
 * A Graphic that wraps a WPF Rect, defaulting to 14×14 at the origin. It draws with a yellow
 * border while selected, mirrors about either axis, and is saved as one invariant-culture Rect
 * attribute.
 */
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Globalization;

namespace 线路绘图工具
{
	public class Rectangle : Graphic
	{
		public double Left
		{
			get { return rect_.Left; }
			// Setting Left or Top moves the rectangle and keeps its size; for example, Left 5 set
			// to −7 offsets it by −12.
			set { rect_.Offset(value - rect_.Left, 0); }
		}
		public double Top
		{
			get { return rect_.Top; }
			set { rect_.Offset(0, value - rect_.Top); }
		}
		public double Width
		{
			get { return rect_.Width; }
			set { rect_.Width = value; }
		}
		public double Height
		{
			get { return rect_.Height; }
			set { rect_.Height = value; }
		}

        public Brush BackBrush { get; set; }
        public Pen BorderPen { get; set; }

        private Rect rect_ = new Rect(new Size(14, 14));
        private static Pen DefaultPen_ = new Pen(Brushes.Silver, 1);
        private static Pen SelectPen_ = new Pen(Brushes.Yellow, 1);

        public Rectangle()
        {
            BackBrush = null;
            BorderPen = DefaultPen_;
        }

        public override void OnRender(DrawingContext dc)
        {
			dc.DrawRectangle(BackBrush, IsSelected ? SelectPen_ : BorderPen, rect_);
        }

        /// <summary>
        /// This overload fills with the given brush and always uses BorderPen, with no selection
        /// highlight.
        /// </summary>
        public void OnRender(DrawingContext dc, Brush brush)
        {
            dc.DrawRectangle(brush, BorderPen, rect_);
        }

		public override void Offset(double x, double y)
		{
			rect_.Offset(x, y);
		}

		public override void SwapUpDown()
		{
			// This mirrors about the x axis, keeping the rectangle's extent; for example, Y 2 with
			// Height 14 becomes −16, spanning −16 to −2.
			rect_.Y = -rect_.Y - rect_.Height;
		}

		public override void SwapLeftRight()
		{
			rect_.X = -rect_.X - rect_.Width;
		}

        public override void ReadXml(XmlReader reader)
        {
            // Only the Rect is stored, so the brush and pen are not restored here. Skip moves the
            // reader past this element.
            rect_ = Rect.Parse(reader.GetAttribute("Rect"));
            reader.Skip();
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Rect", rect_.ToString(CultureInfo.InvariantCulture));
        }
	}
}
