/*
 * Declares the callback shape that carries only the BoardControl, for a settings press.
 */
namespace Tempest.Client
{
    public delegate void SettingsPressedDelegate(BoardControl board);
}
