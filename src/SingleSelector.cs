/*
 * Handles single-click selection and line-end snapping on the station canvas. Each mouse move
 * tracks the nearest connectable element, and a press remembers which end of that element's line
 * is grabbed. The release hit-tests the click, attaches any pending AddingElement to the clicked
 * element, and moves the remembered line end onto the connect point of whatever element is near at
 * release time.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace 线路绘图工具
{
    class SingleSelector : ISelector
    {
        private GraphicElement clickedElement_ = null;
        private GraphicElement connectElement_ = null;
        private Line firstConnectLine_ = null;
        private int firstConnectFlag_ = -1;

        /// <summary>
        /// Static, so an element waiting to be attached is shared by every selector instance; the
        /// next mouse-up consumes it.
        /// </summary>
        static internal GraphicElement AddingElement
        {
            get;
            set;
        }

        internal GraphicElement ClickedElement
        {
            get
            {
                return clickedElement_;
            }
            // Deselects the previous element before selecting the new one, so at most one element
            // holds IsSelected through this selector. It then points the property panel at the new
            // element, or resets the panel to defaults on null.
            set
            {
                if (clickedElement_ != null)
                    clickedElement_.IsSelected = false;
                clickedElement_ = value;
                if (clickedElement_ != null)
                {
                    clickedElement_.IsSelected = true;
                    MainWindow.Instance.MyPropertyControl.Target = clickedElement_;
                }
                else
                {
                    MainWindow.Instance.SetDefaultProperty();
                }
            }
        }

        internal GraphicElement ConnectElement
        {
            set
            {
                // Both the old and the new element are invalidated so each one redraws with its
                // changed connect state. Setting the same element again does nothing.
                if (connectElement_ != value)
                {
                    if (connectElement_ != null)
                        connectElement_.InvalidateVisual();
                    if (value != null)
                        value.InvalidateVisual();
                    connectElement_ = value;
                }
            }
        }

        /// <summary>
        /// Records which end of the line is being dragged, so the mouse-up can snap that end; a
        /// press away from a line end clears it.
        /// </summary>
        public void OnMouseLeftButtonDown(MouseButtonEventArgs e, StationCanvas canvas)
        {
            firstConnectLine_ = null;
            if (connectElement_ != null)
            {
                firstConnectLine_ = connectElement_.GetConnectLine();
                firstConnectFlag_ = firstConnectLine_.ConnectFlag;
            }
        }

        public void OnMouseLeftButtonUp(MouseButtonEventArgs e, StationCanvas canvas)
        {
            // The hit test must run first, because it updates ClickedElement before
            // TryAddElementToDevice uses it as the target.
            DoHitTest(e.GetPosition(canvas), canvas);
            TryAddElementToDevice(canvas);
            if (connectElement_ != null && firstConnectLine_ != null)
            {
                Point point = connectElement_.GetConnectPoint();
                // The connect point is in the element's own coordinates, so it is translated into
                // the line element's space before the end moves.
                Point endpoint = connectElement_.TranslatePoint(point, firstConnectLine_.Element);
                firstConnectLine_.MovePointTo(firstConnectFlag_, endpoint);
            }
        }

        private void TryAddElementToDevice(StationCanvas canvas)
        {
            // AddingElement is cleared even when nothing was clicked; in that case it stays on the
            // canvas and is simply no longer pending.
            if (AddingElement != null)
            {
                if (ClickedElement != null)
                {
                    ClickedElement.AddGraphic(AddingElement);
                    canvas.Children.Remove(AddingElement);
                }
                AddingElement = null;
            }
        }

        private void DoHitTest(Point point, StationCanvas canvas)
        {
            HitTestResult result = VisualTreeHelper.HitTest(canvas, point);
            // A hit on anything that is not a GraphicElement yields null, which clears the
            // selection.
            ClickedElement = result.VisualHit as GraphicElement;
        }

        public void OnMouseMove(MouseEventArgs e, StationCanvas canvas)
        {
            ConnectElement = canvas.GetConnectElement(e.GetPosition(canvas), 10);
        }

        public void CleanSelectedGraphic(StationCanvas canvas)
        {
            ClickedElement = null;
            ConnectElement = null;
        }
    }
}
