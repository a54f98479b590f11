/*
 * Declares the callback shape for widget mouse events, passing the widget and MouseEventArgs.
 */
using System.Windows.Forms;

namespace Tempest.Client.Interface
{
    public delegate void WidgetMouseEventDelegate(Widget widget, MouseEventArgs e);
}
