/*
 * Declares the callback shape that carries salt and random byte arrays.
 */
namespace Tempest.Client
{
    public delegate void AuthenticationEventDelegate(byte[] salt, byte[] random);
}
