/*
 * Declares the callback shape that carries only the BoardControl, for a stand request.
 */
namespace Tempest.Client
{
    public delegate void StandRequestDelegate(BoardControl board);
}
