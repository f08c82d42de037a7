/*
 * Builds drawing primitives from their XML type names, and whole elements from the tool currently
 * chosen. The chosen tool lives in the static CurrentDeviceType, so placing an element is a single
 * CreateElement(point) call; the overload taking a type swaps the tool in for one call and
 * restores it. Each new element is positioned and shifted left if it is drawn right to left. It
 * then gets its default graphics, and devices also get a label position, with signals getting a
 * graphic reset; the canvas is marked as changed afterwards.
 */
using System.Windows;

namespace 线路绘图工具
{
    public class GraphicFactory
    {
        /// <summary>
        /// MOUSE and MUTI_SELECTION have no case in CreateElement, so it returns null for them.
        /// </summary>
        public enum DeviceType
        {
            MOUSE,
            
            MUTI_SELECTION,
            SECTION_L_TO_R,
            SECTION_R_TO_L,
            SWITCH_LT,
            SWITCH_LB,
            SWITCH_RT,
            SWITCH_RB,
            
            SIGNAL_L1L,
            SIGNAL_L1H,
            SIGNAL_L2L,
            SIGNAL_L2H,
            SIGNAL_R1L,
            SIGNAL_R1H,
            SIGNAL_R2L,
            SIGNAL_R2H,

            EX_LINE_L_TO_R,
            EX_LINE_R_TO_L,
            BUTTON,
            SMALL_BUTTON,
            LABEL,

            STATION,
            BALISE,
            AXLE,
            
            ARROW,
            RELAY_BTN
        }
        /// <summary>
        /// Private constructor: everything is reached through static members.
        /// </summary>
        private GraphicFactory() { }

        public static DeviceType CurrentDeviceType
        {
            set;
            get;
        }

        public static Graphic CreateGraphic(string type)
        {
            Graphic graphic = null;
            // Unknown names leave graphic null, so callers receive null.
            switch (type)
            {
                case "Line":
                    graphic = new Line();
                    break;
                case "Circle":
                    graphic = new Circle();
                    break;
                case "Rectangle":
                    graphic = new Rectangle();
                    break;
                case "Label":
                    graphic = new Label();
                    break;
                case "Arrow":
                    graphic = new Arrow();
                    break;
            }
            return graphic;
        }

        public static GraphicElement CreateElement(Point point)
        {
            GraphicElement r = null;

            switch (CurrentDeviceType)
            {
                // Both section directions build the same Section; the right-to-left case differs
                // only by the shift in HandleRightToLeftElement.
                case DeviceType.SECTION_L_TO_R:
                    r = new Section();
                    break;
                case DeviceType.SECTION_R_TO_L:
                    r = new Section();
                    break;
                case DeviceType.SWITCH_LT:
                    // Switch variants map to flags: LT sets IsLeft and IsUp, LB only IsLeft, RT
                    // only IsUp, and RB neither.
                    r = new RailSwitch() { IsLeft = true, IsUp = true };
                    break;
                case DeviceType.SWITCH_LB:
                    r = new RailSwitch(){ IsLeft = true };
                    break;
                case DeviceType.SWITCH_RT:
                    r = new RailSwitch() { IsUp = true };
                    break;
                case DeviceType.SWITCH_RB:
                    r = new RailSwitch();
                    break;

                case DeviceType.SIGNAL_L1L:
                    // Left-hand signals set both IsUp and IsLeft; right-hand ones keep the
                    // defaults of each class.
                    r = new Signal_1L() { IsUp = true, IsLeft = true }; 
                    break;
                case DeviceType.SIGNAL_R1L:
                    r = new Signal_1L();
                    break;
                case DeviceType.SIGNAL_L1H:
                    r = new Signal_1H() { IsUp = true, IsLeft = true };
                    break;
                case DeviceType.SIGNAL_R1H:
                    r = new Signal_1H();
                    break;
                case DeviceType.SIGNAL_L2L:
                    r = new Signal_2L() { IsUp = true, IsLeft = true };
                    break;
                case DeviceType.SIGNAL_R2L:
                    r = new Signal_2L();
                    break;
                case DeviceType.SIGNAL_L2H:
                    r = new Signal_2H() { IsUp = true, IsLeft = true };
                    break;
                case DeviceType.SIGNAL_R2H:
                    r = new Signal_2H();
                    break;

                case DeviceType.EX_LINE_L_TO_R:
                    r = new GraphicElement();
                    // Plain elements get a single graphic whose Element is set to the owning
                    // element.
                    r.AddGraphic(new Line() { Element = r }, -1);
                    break;
                case DeviceType.EX_LINE_R_TO_L:
                    r = new GraphicElement();
                    r.AddGraphic(new Line() { Element = r }, -1);
                    break;
                case DeviceType.BUTTON:
                    r = new CommandButton();
                    break;
                case DeviceType.SMALL_BUTTON:
                    r = new SmallButton();
                    break;
                case DeviceType.LABEL:
                    r = new GraphicElement();
                    r.AddGraphic(new Label() { Element = r }, -1);
                    break;
                case DeviceType.STATION:
                    r = new Station();
                    break;
                case DeviceType.BALISE:
                    r = new Balise();
                    break;
                case DeviceType.AXLE:
                    r = new Axle();
                    break;
                case DeviceType.ARROW:
                    r = new GraphicElement();
                    r.AddGraphic(new Arrow() { Element = r }, -1);
                    break;
                case DeviceType.RELAY_BTN:
                    r = new RelayButton();
                    break;

            }
            if (r != null)
            {
                SetElementPos(r, point);
                HandleRightToLeftElement(r);
                // HandleDevice runs last, once the default graphics exist.
                r.CreateDefaultGraphic();
                HandleDevice(r);
            }
            // Set even when r is null, for example in MOUSE mode.
            StationCanvas.IsChanged = true;
            return r;
        }

        private static void HandleDevice(GraphicElement element)
        {
            if (element is Device)
            {
                Device d = element as Device;
                d.SetDefaultNamePos();
                if (d is Signal)
                {
                    Signal s = d as Signal;
                    s.ResetDefaultGraphic();
                }
            }
        }

        private static void  HandleRightToLeftElement(GraphicElement element)
        {
            if (CurrentDeviceType == DeviceType.SECTION_R_TO_L || CurrentDeviceType == DeviceType.EX_LINE_R_TO_L)
            {
                // The clicked point becomes the right end: if LineLength were 60, a click at (200,
                // 50) would put TopLeft at (140, 50).
                element.TopLeft = new Point(element.TopLeft.X - Line.LineLength, element.TopLeft.Y);
            }
        }

        private static void  SetElementPos(GraphicElement element, Point point)
        {
            element.TopLeft = point;
        }

        public static GraphicElement CreateElement(DeviceType type, Point point)
        {
            DeviceType old = CurrentDeviceType;
            // Temporarily switches the tool so CreateElement(point) sees the requested type; the
            // previous tool is put back before returning.
            CurrentDeviceType = type;
            GraphicElement element = CreateElement(point);
            CurrentDeviceType = old;
            return element;
        }
    }
}
