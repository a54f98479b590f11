/*
 * Lays out widgets in a centred row or column inside the dock's bounds and passes the host
 * control's mouse events to them. One insertion-ordered list sets the mouse dispatch order, the
 * paint order and the hit-test order. PerformLayout writes absolute X and Y values taken from the
 * dock's own bounds, so it must run again after the dock moves or resizes, or after widgets
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace Tempest.Client.Interface {
    public class Dock : Widget {
        public int Padding { get; set; }
        public DockLayout Layout { get; set; }

        private List<Widget> widgets = new List<Widget>();
        private Control container;

        /// <summary>
        /// Hooks the container's mouse events. Layout starts as LeftToRight and Padding starts as
        /// 0.
        /// </summary>
        public Dock(Control container) {
            this.container = container;
            this.container.MouseMove += new MouseEventHandler(container_MouseMove);
            this.container.MouseDown += new MouseEventHandler(container_MouseDown);
            this.container.MouseUp += new MouseEventHandler(container_MouseUp);
            this.Layout = DockLayout.LeftToRight;
        }

        /// <summary>
        /// Widgets see the event in list order, and the first one whose handler returns true
        /// consumes it. The down and up handlers below follow the same rule.
        /// </summary>
        private void container_MouseMove(object sender, MouseEventArgs e) {
            foreach (Widget widget in this.widgets) {
                if (widget.ProcessMouseMove(sender, e)) {
                    break;
                }
            }
        }

        private void container_MouseDown(object sender, MouseEventArgs e) {
            foreach (Widget widget in this.widgets) {
                if (widget.ProcessMouseDown(sender, e)) {
                    break;
                }
            }
        }

        private void container_MouseUp(object sender, MouseEventArgs e) {
            foreach (Widget widget in this.widgets) {
                if (widget.ProcessMouseUp(sender, e)) {
                    break;
                }
            }
        }

        public void Add(Widget widget) {
            this.widgets.Add(widget);
        }

        public void Remove(Widget widget) {
            this.widgets.Remove(widget);
        }

        public void Clear() {
            this.widgets.Clear();
        }

        public void PerformLayout() {
            int totalLength = 0;
            foreach (Widget widget in widgets) {
                totalLength += (Layout == DockLayout.LeftToRight || Layout == DockLayout.RightToLeft) ? widget.Width : widget.Height;
            }
            // Padding goes only between neighbours. Three widgets of width 20 with Padding 10 give
            // a total of 60 + 20 = 80.
            totalLength += Padding * (widgets.Count - 1);

            int maxThickness = (Layout == DockLayout.LeftToRight || Layout == DockLayout.RightToLeft) ? this.Width : this.Height;
            // This offset centres the run on the main axis. With Width 100 and a run of 80, center
            // is 10. A run longer than the dock gives a negative offset.
            int center = (maxThickness - totalLength) / 2;

            int current = center;
            // Reversed layouts count back from the far edge. For RightToLeft with Width 100 and
            // center 10, current starts at 90 and the first widget of width 20 lands at X+70,
            // mirroring LeftToRight.
            if (Layout == DockLayout.RightToLeft) {
                current = this.Width - center;
            } else if (Layout == DockLayout.BottomToTop) {
                current = this.Height - center;
            }
            if (Layout == DockLayout.LeftToRight || Layout == DockLayout.RightToLeft) {
                foreach (Widget widget in widgets) {
                    // Each widget is centred across the cross axis on its own, so widgets of
                    // different heights share one centre line.
                    int yCenter = (this.Height - widget.Height) / 2;
                    widget.Y = this.Y + yCenter;
                    if (Layout == DockLayout.LeftToRight) {
                        widget.X = this.X + current;
                        current += widget.Width + Padding;
                    } else {
                        widget.X = this.X + current - widget.Width;
                        current -= widget.Width + Padding;
                    }
                }
            } else {
                foreach (Widget widget in widgets) {
                    int xCenter = (this.Width - widget.Width) / 2;
                    widget.X = this.X + xCenter;
                    if (Layout == DockLayout.TopToBottom) {
                        widget.Y = this.Y + current;
                        current += widget.Height + Padding;
                    } else {
                        widget.Y = this.Y + current - widget.Height;
                        current -= widget.Height + Padding;
                    }
                }
            }
        }

        /// <summary>
        /// Widgets paint after the dock and in list order, so later ones draw over earlier ones.
        /// </summary>
        public override void Paint(Graphics g) {
            base.Paint(g);
            foreach (Widget widget in this.widgets) {
                widget.Paint(g);
            }
        }

        /// <summary>
        /// Returns the first widget in list order whose laid-out rectangle contains the point, or
        /// null if none does.
        /// </summary>
        public Widget Get(int x, int y) {
            foreach (Widget widget in this.widgets) {
                if (new Rectangle(widget.X, widget.Y, widget.Width, widget.Height).Contains(x, y)) {
                    return widget;
                }
            }
            return null;
        }
    }
}
