/*
 * Declares the callback shape that reports a PieceStackButton, such as a paint request.
 */
namespace Tempest.Client.Interface
{
    public delegate void PieceStackDelegate(PieceStackButton button);
}
