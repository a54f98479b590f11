/*
 * Declares the callback shape that pairs a BoardControl with a boolean ready flag.
 */
namespace Tempest.Client
{
    public delegate void ReadyStateChangedDelegate(BoardControl board, bool ready);
}
