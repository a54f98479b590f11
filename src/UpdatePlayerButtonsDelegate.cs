/*
 * Declares the callback shape that passes a PlayerSitRequest message plus an isMe flag.
 */
using Tempest.Messages;

namespace Tempest.Client
{
    public delegate void UpdatePlayerButtonsDelegate(PlayerSitRequest message, bool isMe);
}
