/*
 * Stand-in for EasyHook's LocalHook: Create keeps the hook handler for the target address instead of
 * patching code; the host's part, acting as the code that calls the target, asks GetInstalled for the
 * hook its call would reach (the latest one installed there whose thread ACL takes the thread) and
 * calls it with the call's arguments through Call. Dispose removes the hook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EasyHook
{
    /// <summary>
    /// A hook of one unmanaged function.
    /// </summary>
    public class LocalHook : IDisposable
    {
        /// <summary>
        /// The hooks in place, by target address, in the order installed.
        /// </summary>
        private static readonly Dictionary<IntPtr, List<LocalHook>> Installed = new Dictionary<IntPtr, List<LocalHook>>();

        private LocalHook(IntPtr targetProc, Delegate newProc, object callback)
        {
            TargetProc = targetProc;
            HookProc = newProc;
            Callback = callback;
            ThreadACL = new HookAccessControl();
        }

        /// <summary>
        /// Address of the hooked function.
        /// </summary>
        public IntPtr TargetProc { get; }

        /// <summary>
        /// The handler that runs instead of the hooked function.
        /// </summary>
        public Delegate HookProc { get; }

        /// <summary>
        /// The object passed to Create.
        /// </summary>
        public object Callback { get; }

        /// <summary>
        /// Which threads the hook intercepts.
        /// </summary>
        public HookAccessControl ThreadACL { get; }

        /// <summary>
        /// Installs newProc in place of the function at targetProc.
        /// </summary>
        public static LocalHook Create(IntPtr targetProc, Delegate newProc, object callback)
        {
            var hook = new LocalHook(targetProc, newProc, callback);
            lock (Installed)
            {
                if (!Installed.TryGetValue(targetProc, out var hooks))
                    Installed[targetProc] = hooks = new List<LocalHook>();
                hooks.Add(hook);
            }
            return hook;
        }

        /// <summary>
        /// Stand-in only: the hook that a call to targetProc from the calling thread reaches (the
        /// latest installed there whose thread ACL intercepts this thread), or null when the call
        /// goes to the original code.
        /// </summary>
        public static LocalHook GetInstalled(IntPtr targetProc)
        {
            lock (Installed)
            {
                return Installed.TryGetValue(targetProc, out var hooks)
                    ? hooks.LastOrDefault(hook => hook.ThreadACL.Intercepts(Environment.CurrentManagedThreadId))
                    : null;
            }
        }

        /// <summary>
        /// Stand-in only: calls the handler with the hooked call's arguments, each given as the
        /// machine word the caller passes (Mono hands an IntPtr on to a pointer parameter), and
        /// returns its result.
        /// </summary>
        public object Call(params IntPtr[] arguments)
        {
            try
            {
                return HookProc.DynamicInvoke(arguments.Cast<object>().ToArray());
            }
            catch (TargetInvocationException exception)
            {
                throw exception.InnerException;
            }
        }

        /// <summary>
        /// Removes the hook.
        /// </summary>
        public void Dispose()
        {
            lock (Installed)
            {
                if (Installed.TryGetValue(TargetProc, out var hooks))
                    hooks.Remove(this);
            }
        }
    }
}
