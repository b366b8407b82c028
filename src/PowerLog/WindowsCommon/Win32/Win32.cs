// The namespace that 010's tune-load-error dialogs import; the first commit holds none of its types and the
// dialogs use none.
namespace WindowsCommon.Win32
{
}
