/*
 * A named mutex shared by every process of the machine, taken in the constructor and released by
 * Dispose. The name is "Global\<kind>_<name>". If it is not taken within timeout seconds, it
 * throws TimeoutException when throwOnTimeout is set, else goes on without it.
 */
using System;
using System.Threading;

namespace CommonTools
{
    public class MachineMutex : IDisposable
    {
        private Mutex _mutex;
        private bool _owned;

        public MachineMutex(string kind, string name, bool throwOnTimeout, int timeout)
        {
            _mutex = new Mutex(false, "Global\\" + kind + "_" + name);
            try
            {
                _owned = _mutex.WaitOne(TimeSpan.FromSeconds(timeout), false);
            }
            catch (AbandonedMutexException)
            {
                _owned = true;
            }
            if (!_owned && throwOnTimeout)
            {
                _mutex.Close();
                throw new TimeoutException(String.Format("Cannot take mutex \"{0}\"", name));
            }
        }

        public void Dispose()
        {
            if (_owned)
            {
                _mutex.ReleaseMutex();
                _owned = false;
            }
            _mutex.Close();
        }
    }
}
