/*
 * Declares the callback shape for events that report a single Board.
 */
namespace Tempest.Client
{
    public delegate void BoardEventDelegate(Board board);
}
