/*
 * Declares the callback shape for events that carry a single message string.
 */
namespace Tempest.Client
{
    public delegate void MessageDelegate(string message);
}
