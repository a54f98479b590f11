/*
 * Lists the directions in which a Dock can arrange its widgets.
 */
namespace Tempest.Client.Interface
{
    public enum DockLayout
    {
        LeftToRight,
        RightToLeft,
        TopToBottom,
        BottomToTop
    }
}
