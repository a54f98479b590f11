/*
 * Declares the callback shape that gives a player, a piece type and a count of received pieces.
 */
using Tempest.Messages;

namespace Tempest.Client
{
    public delegate void PlaceablePieceReceivedDelegate(int player, PieceType type, int count);
}
