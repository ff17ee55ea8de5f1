/*
 * Keeps a fixed set of auto-reset signal slots that callers wait on singly or as a group, blocking
 * or asynchronously. Each slot holds a signaled flag and a completion source shared by its
 * waiters, and a lock on the instance guards them all. The gate semaphore counts signaled slots. A
 * waiter takes a permit before consuming a slot, and Set adds a permit only when a slot turns from
 * unsignaled to signaled.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Starcounter.Database.Data
{
    public class AutoResetEventArraySlim
    {
        private struct Element
        {
            public bool Signaled;
            /// <summary>
            /// The first waiter on an unsignaled slot creates this, and later waiters share it
            /// until Set completes and clears it.
            /// </summary>
            public TaskCompletionSource<int> OnSignaled;
        }

        private Element[] _elements;
        private SemaphoreSlim _gate;

        public AutoResetEventArraySlim(int size)
        {
            _elements = new Element[size];
            // Starts at zero because every slot starts unsignaled.
            _gate = new SemaphoreSlim(0);
        }

        /// <summary>
        /// Runs while holding a gate permit. It returns null after consuming a signaled slot, and
        /// otherwise a task that the next Set of that slot completes.
        /// </summary>
        private Task ResetOneGated(int index)
        {
            lock (this)
            {
                var element = _elements[index];
                if (element.Signaled)
                {
                    element.Signaled = false;
                    _elements[index] = element;
                    return null;
                }

                if (element.OnSignaled == null)
                {
                    element.OnSignaled = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
                    _elements[index] = element;
                }

                return element.OnSignaled.Task;
            }
        }

        public void WaitOne(int index)
        {
            while (true)
            {
                _gate.Wait();

                var signal = ResetOneGated(index);
                if (signal == null)
                {
                    return;
                }

                // Hands the permit back so others can proceed. After the task fires, the loop
                // takes a permit again, because a WaitAny caller may consume the slot first.
                _gate.Release();
                signal.Wait();
            }
        }

        public async Task WaitOneAsync(int index)
        {
            while (true)
            {
                await _gate.WaitAsync().ConfigureAwait(false);

                var signal = ResetOneGated(index);
                if (signal == null)
                {
                    return;
                }

                _gate.Release();
                await signal.ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The scan starts at index 0, so the lowest signaled slot wins; with slots 1 and 3
        /// signaled it clears and returns 1.
        /// </summary>
        private int ResetAnyGated()
        {
            lock (this)
            {
                var length = this._elements.Length;
                for (var i = 0; i < length; i++)
                {
                    var element = _elements[i];
                    if (element.Signaled)
                    {
                        element.Signaled = false;
                        _elements[i] = element;
                        return i;
                    }
                }
                throw new InvalidOperationException();
            }
        }

        public int WaitAny()
        {
            _gate.Wait();
            return ResetAnyGated();
        }

        public Task<int> WaitAnyAsync()
        {
            return WaitAnyAsync(-1, CancellationToken.None);
        }

        public async Task<int> WaitAnyAsync(int timeout, CancellationToken ct)
        {
            // A timeout of -1 waits forever, and a false result means the timeout elapsed.
            var timedout = !await _gate.WaitAsync(millisecondsTimeout: timeout, cancellationToken: ct).ConfigureAwait(false);
            if (timedout) throw new TimeoutException();
            
            return ResetAnyGated();
        }

        /// <summary>
        /// Setting an already signaled slot does not release the gate again, so the gate count
        /// stays the number of signaled slots.
        /// </summary>
        public void Set(int index)
        {
            TaskCompletionSource<int> onSignaled = null;
            bool wasSignaled;
            lock (this)
            {
                var element = _elements[index];
                wasSignaled = element.Signaled;
                element.Signaled = true;
                onSignaled = element.OnSignaled;
                element.OnSignaled = null;
                _elements[index] = element;
                onSignaled?.SetResult(0);
            }

            if (!wasSignaled)
                _gate.Release();
        }
    }
}
