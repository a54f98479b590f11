/*
 * Declares the callback shape for events that report a single Lobby.
 */
namespace Tempest.Client
{
    public delegate void LobbyEventDelegate(Lobby lobby);
}
