/*
 * Stand-in for EasyHook's HookAccessControl (LocalHook.ThreadACL): an exclusive ACL names the threads
 * the hook lets through; every other thread is intercepted. Thread id 0 names the thread that sets
 * the ACL.
 */
using System;
using System.Linq;

namespace EasyHook
{
    /// <summary>
    /// The threads a hook intercepts.
    /// </summary>
    public class HookAccessControl
    {
        /// <summary>
        /// Threads let through; null until an ACL is set, when no thread is intercepted.
        /// </summary>
        private int[] _excluded;

        /// <summary>
        /// Intercept every thread except those listed (0: the calling thread).
        /// </summary>
        public void SetExclusiveACL(int[] threadIds)
        {
            _excluded = threadIds.Select(id => id == 0 ? Environment.CurrentManagedThreadId : id).ToArray();
        }

        /// <summary>
        /// Whether the hook intercepts the given managed thread.
        /// </summary>
        internal bool Intercepts(int threadId)
        {
            return _excluded != null && !_excluded.Contains(threadId);
        }
    }
}
