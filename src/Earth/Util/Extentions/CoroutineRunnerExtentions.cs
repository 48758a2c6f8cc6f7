/*
 * Null-tolerant wrappers around CoroutineRunner, so a field cleared on unload can still be called.
 * With a null runner, DoExec returns null and sets id to -1. RequestStop later ignores that id
 * through its bounds check.
 */
namespace Earth.Util.Extentions
{
    using UnityEngine;
    using System.Collections;

    public static class CoroutineRunnerExtentions
    {
        public static YieldInstruction DoExec(this CoroutineRunner self, IEnumerator coroutine)
        {
            if (self == null)
            {
                return null;
            }

            return self.Request(coroutine);
        }

        public static YieldInstruction DoExec(this CoroutineRunner self, IEnumerator coroutine, out int id)
        {
            id = -1;
            if (self == null)
            {
                return null;
            }

            return self.Request(coroutine, out id);
        }

        public static void DoRequestStop(this CoroutineRunner self, int id)
        {
            if (self == null)
            {
                return;
            }

            self.RequestStop(id);
        }

        public static void DoFinalize(this CoroutineRunner self)
        {
            if (self == null)
            {
                return;
            }

            self.Dispose();
        }
    }
}
