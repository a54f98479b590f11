/*
 * Declares the callback shape that pairs a BoardControl with a PlaceRequest message.
 */
using Tempest.Messages;

namespace Tempest.Client
{
    public delegate void PiecePlaceRequestDelegate(BoardControl board, PlaceRequest request);
}
