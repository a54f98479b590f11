/*
 * Declares the callback shape that carries a sender string and a message string.
 */
namespace Tempest.Client
{
    public delegate void PrivateMessageEventDelegate(string sender, string message);   
}
