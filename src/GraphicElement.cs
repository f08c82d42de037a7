/*
 * A WPF element placed on a Canvas that draws a list of Graphic shapes in its own local
 * coordinates and turns them with a RotateTransform about RotatePoint. It writes its attributes
 * and child graphics to XML and reads them back, creating each graphic through GraphicFactory from
 * its stored class name. It also provides a right-click menu, hit tests against Line endpoints,
 * merging of another element's graphics, and mirroring. The static CurrentStationID stamps the
 * station of each new element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Globalization;

namespace 线路绘图工具
{
    public class GraphicElement : UIElement, IXmlSerializable, ISetProperty
    {
        /// <summary>
        /// The initializer reads CurrentStationID at construction, so changing the static value
        /// later leaves existing elements as they are.
        /// </summary>
        protected int stationID_ = CurrentStationID;
        protected Point rotatePoint_;
        protected string name_;
        protected List<Graphic> graphics_ = new List<Graphic>();
        protected List<string> propertyNames_ = new List<string>();
        protected ContextMenu rightButtonMenu_ = new ContextMenu();
        private bool isSelected_ = false;
        public static int CurrentStationID { get; set; }

        public GraphicElement()
        {
            // Name is virtual, so a derived override runs here before the derived constructor body
            // has run.
            Name = "NULL";
            propertyNames_.Add("StationID");
            propertyNames_.Add("Name");
            propertyNames_.Add("TopLeft");
            propertyNames_.Add("RotatePoint");
            propertyNames_.Add("Angle");
            // -----右键菜单
            AddMenuItem("Delete", MenuDelete_Click);
            AddMenuItem("To device", MenuToDevice_Click);
        }

        public virtual string Name
        {
            get
            {
                return name_;
            }
            set
            {
                name_ = value;
            }
        }

        public int StationID
        {
            get
            {
                return stationID_;
            }
            set
            {
                stationID_ = value;
            }
        }

        public virtual Point TopLeft
        {
            get
            {
                // Canvas.Left and Canvas.Top default to NaN, so this returns (NaN, NaN) until it
                // has been set.
                return new Point(Canvas.GetLeft(this), Canvas.GetTop(this));
            }
            set
            {
                Canvas.SetLeft(this, value.X);
                Canvas.SetTop(this, value.Y);
            }
        }

        public Point RotatePoint
        {
            get
            {
                return rotatePoint_;
            }
            set
            {
                rotatePoint_ = value;
            }
        }

        public double Angle
        {
            get
            {
                // Only a RotateTransform is reported. Any other RenderTransform reads as 0.
                RotateTransform transform = RenderTransform as RotateTransform;
                return transform == null ? 0 : transform.Angle;
            }
            set
            {
                // The transform captures the current pivot. Changing RotatePoint afterwards has no
                // effect until Angle is assigned again.
                RenderTransform = new RotateTransform(value, rotatePoint_.X, rotatePoint_.Y);
            }
        }

        public List<string> PropertyNames
        {
            get
            {
                return propertyNames_;
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected_;
            }
            set
            {
                isSelected_ = value;
                // Redraws so that Line graphics pick up the selected pen.
                InvalidateVisual();
            }
        }

        public ContextMenu RightButtonMenu
        {
            get
            {
                return rightButtonMenu_;
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            foreach (var graphic in graphics_)
            {
                graphic.OnRender(dc);
            }
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Expects the element's own attributes, then a child Graphics element holding Graphic
        /// entries. If reading fails partway, the error is printed and the graphics read so far are
        /// kept.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            try
            {
                stationID_ = int.Parse(reader.GetAttribute("StationID"));
                Name = reader.GetAttribute("Name");
                TopLeft = Point.Parse(reader.GetAttribute("TopLeft"));
                rotatePoint_ = Point.Parse(reader.GetAttribute("RotatePoint"));
                // Angle is set after rotatePoint_ so that the new transform uses the loaded pivot.
                // Unlike the points, Angle is read with the current culture.
                Angle = double.Parse(reader.GetAttribute("Angle"));
                reader.Read();
                reader.ReadStartElement("Graphics");
                while (reader.IsStartElement("Graphic"))
                {
                    string type = reader.GetAttribute("Type");
                    // Type holds the runtime class name that WriteXml stores.
                    Graphic graphic = GraphicFactory.CreateGraphic(type);
                    // The owner is set before ReadXml so that setters which invalidate have an
                    // element to redraw.
                    graphic.Element = this;
                    graphic.ReadXml(reader);
                    graphics_.Add(graphic);
                }
                reader.ReadEndElement();
            }
            catch (Exception e)
            {
                Debug.Print("GraphicElements format changed:" + e.Message);
            }
            reader.Skip();
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("StationID", stationID_.ToString());
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("TopLeft", TopLeft.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("RotatePoint", rotatePoint_.ToString(CultureInfo.InvariantCulture));
            // Angle is written with the current culture, which matches how ReadXml parses it.
            writer.WriteAttributeString("Angle", Angle.ToString());

            writer.WriteStartElement("Graphics");
            foreach (var graphic in graphics_)
            {
                writer.WriteStartElement("Graphic");
                // The class name written here is what GraphicFactory receives when the XML is read
                // back.
                writer.WriteAttributeString("Type", graphic.GetType().Name);
                graphic.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public virtual void CreateDefaultGraphic()
        { }

        public virtual void AddToCanvas(Canvas canvas)
        {
            canvas.Children.Add(this);
        }

        /// <summary>
        /// Opens the menu on every right-button release over the element.
        /// </summary>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            rightButtonMenu_.IsOpen = true;
        }

        public MenuItem AddMenuItem(string header, RoutedEventHandler handler)
        {
            MenuItem menu = new MenuItem() { Header = header };
            menu.Click += handler;
            rightButtonMenu_.Items.Add(menu);
            return menu;
        }

        private void MenuDelete_Click(object sender, RoutedEventArgs e)
        {
            (this.VisualParent as Canvas).Children.Remove(this);
            MainWindow.Instance.SetDefaultProperty();
        }

        private void MenuToDevice_Click(object sender, RoutedEventArgs e)
        {
            SingleSelector.AddingElement = this;
        }

        /// <summary>
        /// Moves another element's graphics into this one. The offset between their top-left
        /// corners puts them in local coordinates, and they are then rotated by the other element's
        /// angle about its pivot. The graphics are moved rather than copied, so the source keeps
        /// references to the same objects.
        /// </summary>
        internal virtual void AddGraphic(GraphicElement addingElement)
        {
            double offset_x = addingElement.TopLeft.X - TopLeft.X;
            double offset_y = addingElement.TopLeft.Y - TopLeft.Y;
            foreach (var graphic in addingElement.graphics_)
            {
                graphic.Offset(offset_x, offset_y);
                // The pivot is shifted by the same offset so that it lies in this element's
                // coordinates. Example: other TopLeft (150,80), this (100,50), other pivot (10,0)
                // gives offset (50,30) and pivot (60,30).
                graphic.Rotate(new Point(offset_x + addingElement.rotatePoint_.X, offset_y + addingElement.rotatePoint_.Y), addingElement.Angle);
                graphic.Element = this;
                graphics_.Add(graphic);
            }
        }

        /// <summary>
        /// A negative index appends. An index greater than Count makes List.Insert throw.
        /// </summary>
        internal void AddGraphic(Graphic graphic, int index = -1)
        {
            graphic.Element = this;
            if (index < 0)
                graphics_.Add(graphic);
            else
            {
                graphics_.Insert(index, graphic);
            }
            InvalidateVisual();
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // The cursor is changed on the main window, and OnMouseLeave sets it back to Arrow.
            Application.Current.MainWindow.Cursor = Cursors.Hand;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            Application.Current.MainWindow.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Translates the point from Canvas space into local space, so the parent must be a Canvas.
        /// Each Line tested records its matched endpoint, and the loop stops at the first match, so
        /// lines after it keep their earlier ConnectFlag.
        /// </summary>
        internal bool IsConnectToPoint(Point canvasPoint, double precision)
        {
            Point localPoint = (this.VisualParent as Canvas).TranslatePoint(canvasPoint, this);
            foreach (var graphic in graphics_)
            {
                if (graphic is Line)
                {
                    Line line = graphic as Line;
                    if (line.IsConnectToPoint(localPoint, precision))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        internal Point GetConnectPoint()
        {
            Line line = GetConnectLine();
            // Returns (0,0) when no line has a connection, which looks the same as a real endpoint
            // at the origin.
            return line == null ? new Point() : line.GetConnectPoint();
        }

        /// <summary>
        /// Depends on the ConnectFlag values left by the last IsConnectToPoint call and returns the
        /// first line whose flag is set.
        /// </summary>
        internal Line GetConnectLine()
        {
            foreach (var graphic in graphics_)
            {
                if (graphic is Line)
                {
                    Line line = graphic as Line;
                    if (line.ConnectFlag >= 0)
                    {
                        return line;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Adds one PropertyTranslator for each property name of each graphic, in list order. The
        /// element's own propertyNames_ are not added.
        /// </summary>
        internal void GetProperties(ObservableCollection<PropertyTranslator> collection)
        {
            for (int i = 0; i < graphics_.Count; ++i)
            {
                var pNames = graphics_[i].PropertyNames;
                for (int j = 0; j < pNames.Count; ++j)
                {
                    collection.Add(new PropertyTranslator(graphics_[i], pNames[j]));
                }
            }
        }

        /// <summary>
        /// Mirrors only the graphics and does not redraw. Flip calls both mirror methods and then
        /// invalidates.
        /// </summary>
        public void SwapUpDown()
        {
            foreach (var graphic in graphics_)
            {
                graphic.SwapUpDown();
            }
        }

        public void SwapLeftRight()
        {
            foreach (var graphic in graphics_)
            {
                graphic.SwapLeftRight();
            }
        }

        /// <summary>
        /// Turns the element 180° about point / 2: its origin goes to point - TopLeft and every
        /// graphic is mirrored through the local origin, which on both axes equals a 180° turn.
        /// The pivot of the render transform is mirrored too.
        /// </summary>
        internal virtual void Flip(Point point)
        {
            // Example: point (400,300) and TopLeft (100,50) give a new TopLeft of (300,250).
            TopLeft = new Point(point.X - TopLeft.X, point.Y - TopLeft.Y);
            SwapLeftRight();
            SwapUpDown();
            rotatePoint_ = new Point(-rotatePoint_.X, -rotatePoint_.Y);
            // Assigning Angle to itself rebuilds the RotateTransform with the mirrored pivot,
            // which it would not otherwise use.
            Angle = Angle;
            this.InvalidateVisual();
        }
    }
}
