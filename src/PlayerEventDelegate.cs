/*
 * Declares the callback shape for events that report a single Player object.
 */
namespace Tempest.Client
{
    public delegate void PlayerEventDelegate(Player player);
}
