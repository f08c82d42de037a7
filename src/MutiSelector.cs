/*
 * Handles the multi-selection tool: a left-button drag with nothing selected draws a translucent
 * rubber band, and releasing selects every top-level element the band touches. With a selection
 * present, pressing on the band starts a group drag that moves the band and all selected elements
 * together. Pressing elsewhere drops the selection and starts a new band. The press, move and
 * release handlers share startPoint_, the band, the selected list and the bMutiMove_ drag flag, so
 * they depend on arriving in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Input;

namespace 线路绘图工具
{
    class MutiSelector : ISelector
    {
        private bool bMutiMove_ = false;
        private Vector connectOffset_ = new Vector();
        private Point startPoint_;
        private System.Windows.Shapes.Rectangle selectRectangle_;
        private List<GraphicElement> selectedElements_ = new List<GraphicElement>();

        internal List<GraphicElement> SelectedElements
        {
            get { return selectedElements_; }
        }
        

        public void OnMouseLeftButtonDown(MouseButtonEventArgs e, StationCanvas canvas)
        {
            startPoint_ = e.GetPosition(canvas);
            if (selectedElements_.Count == 0)
            {
                SetSelectRect(canvas);
            }
            else
            {
                StartMoveMutiSelectedGraphic(e, canvas);
            }
        }

        public void OnMouseLeftButtonUp(MouseButtonEventArgs e, StationCanvas canvas)
        {
            if (bMutiMove_)
            {
                if (connectOffset_.X != 0 && connectOffset_.Y != 0)
                {
                    MoveSelectedGraphicsToPoint(connectOffset_);
                    connectOffset_.X = connectOffset_.Y = 0;
                }
            }
            else
            {
                SelectMutiGraphics(e, canvas);
            }

            // The drag flag is cleared on every release, so each drag needs a fresh press on the
            // band.
            bMutiMove_ = false;
        }

        public void OnMouseMove(MouseEventArgs e, StationCanvas canvas)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (selectedElements_.Count == 0)
                {
                    DrawMutiSelectRect(e, canvas);
                }
                else if (bMutiMove_)
                {
                    Point cur = e.GetPosition(canvas);
                    Vector offset = cur - startPoint_;
                    // move select rect
                    Canvas.SetLeft(selectRectangle_, Canvas.GetLeft(selectRectangle_) + offset.X);
                    Canvas.SetTop(selectRectangle_, Canvas.GetTop(selectRectangle_) + offset.Y);

                    MoveSelectedGraphicsToPoint(offset);
                    // startPoint_ follows the cursor, so each move applies only the step since the
                    // last one: going from (100, 100) to (105, 98) moves everything by (5, -2),
                    // and the next step starts at (105, 98).
                    startPoint_ = cur;
                }
            }
        }

        public void MoveSelectedGraphicsToPoint(Vector offset)
        {
            foreach (GraphicElement element in selectedElements_)
            {
                element.TopLeft += offset;
            }
        }

        private void SetSelectRect(StationCanvas canvas)
        {
            selectRectangle_ = new System.Windows.Shapes.Rectangle();
            // Dashes of 5 with gaps of 2; the band starts with no size and only gets bounds while
            // the mouse moves.
            selectRectangle_.StrokeDashArray.Add(5);
            selectRectangle_.StrokeDashArray.Add(2);
            selectRectangle_.Stroke = Brushes.White;
            selectRectangle_.Fill = Brushes.White;
            selectRectangle_.Opacity = 0.5;
            selectRectangle_.StrokeThickness = 1;
            canvas.Children.Add(selectRectangle_);
        }

        private void StartMoveMutiSelectedGraphic(MouseButtonEventArgs e, StationCanvas canvas)
        {
            // Starting a drag needs the press to land on the selection rectangle; a press anywhere
            // else clears the selection and begins a new rubber band.
            HitTestResult r = VisualTreeHelper.HitTest(canvas, e.GetPosition(canvas));
            if (r.VisualHit as System.Windows.Shapes.Rectangle != selectRectangle_)
            {
                canvas.Children.Remove(selectRectangle_);
                // The old band is emptied and a new empty one is added, ready for the next
                // rubber-band drag.
                selectRectangle_.Width = selectRectangle_.Height = 0;
                CleanSelectedGraphic(canvas);
                SetSelectRect(canvas);
            }
            else
            {
                bMutiMove_ = true;
            }
        }

        public void CleanSelectedGraphic(StationCanvas canvas)
        {
            foreach (GraphicElement element in selectedElements_)
            {
                element.IsSelected = false;
            }
            selectedElements_.Clear();
            canvas.Children.Remove(selectRectangle_);
        }

        private void DrawMutiSelectRect(MouseEventArgs e, StationCanvas canvas)
        {
            Point cur = e.GetPosition(canvas);
            // The smaller coordinates become the top-left so dragging in any direction works: a
            // start of (50, 50) and a cursor at (20, 80) give left 20, top 50, width 30 and height
            // 30.
            Canvas.SetLeft(selectRectangle_, Math.Min(startPoint_.X, cur.X));
            Canvas.SetTop(selectRectangle_, Math.Min(startPoint_.Y, cur.Y));
            selectRectangle_.Width = Math.Abs(cur.X - startPoint_.X);
            selectRectangle_.Height = Math.Abs(cur.Y - startPoint_.Y);
        }

        private void SelectMutiGraphics(MouseButtonEventArgs e, StationCanvas canvas)
        {
            VisualTreeHelper.HitTest(canvas,
                null,
                new HitTestResultCallback(
                    delegate(HitTestResult graphic)
                    {
                        GraphicElement element = graphic.VisualHit as GraphicElement;
                        // Only direct children of the canvas count, which leaves out the band
                        // itself and any nested visuals; Continue lets the test report every hit
                        // in the area.
                        if (element != null && canvas.Children.Contains(element))
                        {
                            AddSelectedGraphic(element);
                        }
                        return HitTestResultBehavior.Continue;
                    }),
                new GeometryHitTestParameters(
                    new RectangleGeometry(new Rect(Canvas.GetLeft(selectRectangle_),
                                                   Canvas.GetTop(selectRectangle_),
                                                   selectRectangle_.Width, selectRectangle_.Height)
                    )));

            // An empty result removes the band, so the next press starts a fresh one.
            if (selectedElements_.Count == 0)
            {
                canvas.Children.Remove(selectRectangle_);
            }
        }

        public void AddSelectedGraphic(GraphicElement g)
        {
            g.IsSelected = true;
            selectedElements_.Add(g);
        }
    }
}
