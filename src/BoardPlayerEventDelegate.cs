/*
 * Declares the callback shape for events that report a player as an integer.
 */
namespace Tempest.Client
{
    public delegate void BoardPlayerEventDelegate(int player);
}
