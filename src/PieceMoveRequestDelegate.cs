/*
 * Declares the callback shape that pairs a BoardControl with a PieceMoveRequest message.
 */
using Tempest.Messages;

namespace Tempest.Client
{
    public delegate void PieceMoveRequestDelegate(BoardControl board, PieceMoveRequest request);
}
