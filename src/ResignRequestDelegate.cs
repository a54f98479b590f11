/*
 * Declares the callback shape that carries only the BoardControl, for a resign request.
 */
namespace Tempest.Client
{
    public delegate void ResignRequestDelegate(BoardControl board);
}
