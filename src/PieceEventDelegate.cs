/*
 * Declares the callback shape for piece events, the signature the capture and placement handlers
 * use.
 */
namespace Tempest.Client
{
    public delegate void PieceEventDelegate(Piece piece);
}
