/*
 * Declares the callback shape that carries only the BoardControl, for a leave request.
 */
namespace Tempest.Client
{
    public delegate void LeaveRequestDelegate(BoardControl board);
}
