/*
 * Declares the callback shape that pairs a BoardControl with an integer seat position.
 */
namespace Tempest.Client
{
    public delegate void SitRequestDelegate(BoardControl board, int position);   
}
