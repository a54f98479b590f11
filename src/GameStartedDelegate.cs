/*
 * Declares the callback shape that delivers a GameStarted message to subscribers.
 */
using Tempest.Messages;

namespace Tempest.Client
{
    public delegate void GameStartedDelegate(GameStarted message);
}
