/*
 * Adds to a drawable element an integer ID and a name drawn as small silver text at NamePoint.
 * Both are listed for property editing and are stored as XML attributes ahead of the base
 * element's content. Devices sort first by the non-digit letters of their names, then by the
 * number formed from their digits, and finally by ordinal comparison. Subclasses place the label
 * by overriding SetDefaultNamePos, which also runs again after a flip.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.Windows;
using System.Windows.Media;
using System.Globalization;

namespace 线路绘图工具
{
    public class Device : GraphicElement, IComparable
    {
        private int id_ = 0;
        public int ID
        {
            get { return id_; }
            set { id_ = value; }
        }

        protected Point namePoint_;
        public Point NamePoint
        {
            get { return namePoint_; }
            set { namePoint_ = value; InvalidateVisual(); }
        }

        protected FormattedText formattedName_;
        public override string Name
        {
            get { return name_; }
            set
            {
                name_ = value;
                // The text is rebuilt on every assignment at size 10 in silver. OnRender draws it
                // only once it exists, and a repaint is requested only after the element has
                // graphics.
                formattedName_ = new FormattedText(value, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                    new Typeface("微软雅黑"), 10, Brushes.Silver);
                if (graphics_.Count > 0)
                {
                    InvalidateVisual();
                }
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (formattedName_ != null)
            {
                dc.DrawText(formattedName_, namePoint_);
            }
        }

        public string NameID
        {
            // Objects implementing IPreName contribute FullName instead of the plain name; a name
            // "X3" with ID 7 gives "X3_7", which ToString also returns.
            get { return string.Format("{0}_{1}", this as IPreName != null ? (this as IPreName).FullName : name_, id_); }
        }

        public Device()
        {
            // Drops the entry at index 1 of the inherited right-click menu, and lists ID and
            // NamePoint so the property panel can edit them by name.
            rightButtonMenu_.Items.RemoveAt(1);
            propertyNames_.Add("ID");
            propertyNames_.Add("NamePoint");
        }

        public virtual void SetDefaultNamePos() { }

        internal override void Flip(Point point)
        {
            base.Flip(point);
            // Mirroring moves the graphics, so the label is placed again afterwards; the base
            // SetDefaultNamePos does nothing.
            SetDefaultNamePos();
        }

        public override void ReadXml(XmlReader reader)
        {
            try
            {
                id_ = int.Parse(reader.GetAttribute("ID"));
                namePoint_ = Point.Parse(reader.GetAttribute("NamePoint"));
            }
            catch (Exception e)
            {
                Debug.Print(e.Message);
            }
            // The base reads the rest of the element whatever failed above, so the reader moves on.
            base.ReadXml(reader);
            Name = Name; // reformat FormattedText
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("ID", id_.ToString());
            // Invariant culture writes the form that Point.Parse reads back.
            writer.WriteAttributeString("NamePoint", namePoint_.ToString(CultureInfo.InvariantCulture));
            base.WriteXml(writer);
        }


        public int CompareTo(object obj)
        {
            Device d = obj as Device;
            Debug.Assert(d != null);
            // Equal names give 0; unequal names never return 0. When letters and number both
            // match (for example "1A" and "A1"), the plain names decide.
            if (name_ == d.name_)
            {
                return 0;
            }
            else
            {
                string words = GetWordsFromName(Name);
                string dwords = GetWordsFromName(d.Name);
                int num = GetNumFromName(Name);
                int dnum = GetNumFromName(d.name_);
                // Example: "X12" against "X3" has matching letters "X" and 12 > 3, so X12 sorts
                // after X3 even though ordinal order would put it first.
                int comp = words.CompareTo(dwords);
                if (comp > 0)
                {
                    return 1;
                }
                else if (comp == 0 && num > dnum)
                {
                    return 1;
                }
                else if (comp == 0 && num == dnum)
                {
                    return string.CompareOrdinal(name_, d.name_);
                }
                else
                {
                    return -1;
                }
            }
        }

        private int GetNumFromName(string name)
        {
            // Digits anywhere in the name are joined, so "A1B2" yields 12; a run too long for int
            // fails TryParse and counts as 0.
            string num = "";
            foreach (char c in name.ToCharArray())
            {
                if (c >= '0' && c <= '9')
                {
                    num += c.ToString();
                }
            }

            int number = 0;
            int.TryParse(num, out number);
            return number;
        }

        private string GetWordsFromName(string name)
        {
            string w = "";
            foreach (char c in name.ToCharArray())
            {
                if (c < '0' || c > '9')
                {
                    w += c.ToString();
                }
            }
            return w;
        }

        public override string ToString()
        {
            return NameID;
        }
    }

}
