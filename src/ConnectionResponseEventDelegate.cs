/*
 * Declares the callback shape that reports a ConnectionStatusEnum value from a connection
 * response.
 */
using Tempest.Messages;

namespace Tempest.Client
{
    public delegate void ConnectionResponseEventDelegate(ConnectionStatusEnum status);
}
