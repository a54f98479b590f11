/*
 * Declares the callback shape that delivers a GameStatus message to subscribers.
 */
using Tempest.Messages;

namespace Tempest.Client
{
    public delegate void GameStatusDelegate(GameStatus message);
}
