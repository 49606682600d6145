/*
 * Stand-in for the keyboard hook library's GlobalHooker: it asks a listener to hook the keys of
 * the whole display rather than of one application.
 */
namespace MouseKeyboardActivityMonitor.WinApi
{
    public class GlobalHooker
    {
    }
}
