/*
 * Starts coroutines on a MonoBehaviour and remembers each one by its list index, so callers can
 * stop one by id or all at once through Dispose.
 */
namespace Earth.Util
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class CoroutineRunner : System.IDisposable
    {
        private MonoBehaviour executer;
        private List<IEnumerator> coroutineList;

        public CoroutineRunner()
            : this(null)
        { }

        public CoroutineRunner(MonoBehaviour executer)
        {
            // A null executer falls back to the CoroutineMng singleton instance.
            this.executer = (executer == null) ? SingletonMonoBehaviour<CoroutineMng>.instance : executer;
            coroutineList = new List<IEnumerator>();
        }


        public Coroutine Request(IEnumerator coroutine)
        {
            this.coroutineList.Add(coroutine);
            return this.executer.StartCoroutine(coroutine);
        }

        public Coroutine Request(IEnumerator coroutine, out int id)
        {
            // The id is the index the coroutine is about to get. Entries are never removed, only
            // nulled, so ids stay valid until Dispose.
            id = coroutineList.Count;
            return this.Request(coroutine);
        }

        public void RequestStop(int id)
        {
            // Out-of-range ids, including the -1 used as "no coroutine", are ignored, as are ids
            // already stopped.
            if (id < 0 || id >= coroutineList.Count)
            {
                return;
            }

            var coroutine = this.coroutineList[id];
            if (coroutine == null)
            {
                return;
            }

            this.coroutineList[id] = null;
            this.executer.StopCoroutine(coroutine);
        }
        

        public void Dispose()
        {
            for (int index = 0; index < coroutineList.Count; ++index)
            {
                if (coroutineList[index] == null)
                {
                    continue;
                }

                this.executer.StopCoroutine(coroutineList[index]);
            }

            coroutineList.Clear();
            // The list is set to null, so the runner must not receive Request or RequestStop after
            // Dispose.
            coroutineList = null;
        }
    }
}
