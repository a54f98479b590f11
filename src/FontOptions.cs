/*
 * Holds a font, a separate font style and a colour as plain settable properties, with no defaults
 * or checks.
 */
namespace Tempest.Client
{
    using System.Drawing;

    public class FontOptions
    {
        public Font Font { get; set; }
        public FontStyle FontSettings { get; set; }
        public Color Color { get; set; }
    }
}
