/*
 * Stand-in for EasyHook's IEntryPoint: the marker interface of the class that an injected library
 * offers. RemoteHooking.Inject looks for it, constructs it with (context, pass-through arguments) and
 * runs its Run method with the same arguments on a thread of its own.
 */
namespace EasyHook
{
    /// <summary>
    /// Marks the entry point of an injected library.
    /// </summary>
    public interface IEntryPoint
    {
    }
}
