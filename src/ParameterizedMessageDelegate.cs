/*
 * Declares the callback shape that carries a target string and a content string.
 */
namespace Tempest.Client
{
    public delegate void ParameterizedMessageDelegate(string target, string content);
}
