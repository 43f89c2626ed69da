/*
 * Declares an internal enum with two states, Opened and Closed.
 */
namespace MeltaZa.Utils
{
    enum MppApplicationState
    {
        Opened,
        Closed
    }
}
