/*
 * Each value is a distinct power of two, so buttons can be combined with bitwise OR.
 */
namespace WindowsCommon
{
    public enum MouseButtons
    {
        LEFT    = 1,
        RIGHT   = 2,
        MIDDLE  = 4
    }
}
