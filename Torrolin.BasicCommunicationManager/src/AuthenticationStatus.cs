/*
 * Declares an enum whose only values are OK and ERR.
 */
namespace Torrolin.BasicCommunicationManager
{
    public enum AuthenticationStatus
    {
        OK,
        ERR,
    }
}
