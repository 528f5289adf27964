using System;
using System.Collections.Generic;
using System.Threading;

namespace InsMan.Cmn
{
    // ジョブキューイング型
    public class WorkerThread : IDisposable
    {
        private Queue<Action> jobs = new Queue<Action>();
        private volatile bool running = true;
        private ManualResetEvent ev = new ManualResetEvent(false);

        public WorkerThread()
        {
            // One pool thread runs Execute for the object's lifetime, so jobs run one at a time in
            // the order Add queued them.
            ThreadPool.QueueUserWorkItem(new WaitCallback(Execute));
        }

        private void Execute(object o)
        {
            // Blocks while the event is reset; Add and Dispose set it to wake the loop.
            while (ev.WaitOne())
            {
                if (!this.running)
                {
                    break;
                }

                Action job = null;
                lock (this.jobs)
                {
                    if (0 < jobs.Count)
                    {
                        // 終わるまでキューに残す（JobExistsで送信待ちに数える）
                        job = jobs.Peek();
                    }
                    else
                    {
                        // Resetting under the same lock that Add uses to enqueue and Set means a
                        // job added right after this check still wakes the loop.
                        ev.Reset();
                    }
                }

                if (job != null)
                {
                    try
                    {
                        job();
                    }
                    catch (Exception)
                    {
                        // 失敗したジョブで残りのジョブを止めない
                    }
                    lock (this.jobs)
                    {
                        // Removes the job peeked above, since only this thread takes items off the
                        // queue.
                        jobs.Dequeue();
                    }
                }
            }
            // 止まったスレッドが待機ハンドルを閉じる
            ev.Close();
        }

        public void Add(Action job)
        {
            lock (this.jobs)
            {
                this.jobs.Enqueue(job);
                ev.Set();
            }
        }

        public bool JobExists()
        {
            return 0 < jobs.Count;
        }

        public void Dispose()
        {
            // Cleared before the event is set, so the woken loop exits even if jobs remain queued.
            this.running = false;
            this.ev.Set();
        }
    }
}
