/*
 * Declares the callback shape that passes a Lobby, matching LobbyEventDelegate's parameters.
 */
namespace Tempest.Client
{
    public delegate void LobbyUpdatedDelegate(Lobby lobby);   
}
