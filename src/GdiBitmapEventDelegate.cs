/*
 * Declares the callback shape for events that report a single GdiBitmap.
 */
namespace Tempest.Client
{
    public delegate void GdiBitmapEventDelegate(GdiBitmap bitmap);
}
