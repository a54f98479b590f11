/*
 * Declares the callback shape that carries a BoardControl and a boolean draw flag.
 */
namespace Tempest.Client
{
    public delegate void DrawRequestDelegate(BoardControl board, bool draw);
}
