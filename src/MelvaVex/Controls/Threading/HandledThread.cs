/*
 * Runs an action on a dedicated thread and keeps a shared, lock-guarded list of started threads,
 * so KillAllThreads can abort them together. Uncaught exceptions go to a replaceable static
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace MelvaVex.Controls.Threading
{
	/// <summary>
	/// Usage: new HandledThread(() => { method();}).Start();
	/// </summary>
	public class HandledThread
	{
		/// <summary>
		/// The default rethrows, and since it runs on a new thread, the exception surfaces there
		/// rather than in the worker.
		/// </summary>
		public static Action<Exception> GlobalExceptionHandler =
			(e) => { throw e; };
		private static List<Thread> aliveThreads = new List<Thread>();

		private Thread _thread;
		
		public HandledThread(Action threadAction)
		{
            _thread = new Thread(() =>
            {
                try
                {
                    threadAction.Invoke();
                }
                //swallow, because this is thrown by Abort method
                catch (ThreadAbortException) { }
                catch (Exception e)
                {
                    new Thread(() => GlobalExceptionHandler(e)).Start();
                }
                finally
                {
                    lock (aliveThreads)
                        aliveThreads.Remove(_thread);
                }
            });
		}

		public static void KillAllThreads()
		{
			Thread[] threads;
			// Takes a snapshot under the lock, then aborts outside it, because each aborted
			// worker's finally block takes the same lock to remove itself.
			lock (aliveThreads)
				threads = aliveThreads.ToArray();
			foreach (var thread in threads)
			{
				thread.Abort();
			}
			lock (aliveThreads)
				aliveThreads.Clear();
		}

		public void Start()
		{
			// The thread is registered before it starts, so the worker's finally block cannot run
			// Remove before this Add.
			lock (aliveThreads)
				aliveThreads.Add(_thread);
			_thread.Start();
		}
		public void Abort()
		{
			_thread.Abort();
			lock (aliveThreads)
				aliveThreads.Remove(_thread);
		}
		public void Join()
		{
			_thread.Join();
		}
		public void Join(int milliseconds)
		{
			_thread.Join(milliseconds);
		}
	}
}
