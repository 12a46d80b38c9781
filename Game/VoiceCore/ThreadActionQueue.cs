using System;
using System.Threading;
using System.Collections.Generic;

namespace VoiceCore
{
    /// <summary>
    /// 登録された関数を別スレッドで順に実行するキュー
    /// </summary>
    public class ThreadActionQueue : IDisposable
    {
        private bool disposed = false;
        private Thread workerThread;
        /// <summary>
        /// 複数スレッドから呼び出したいため
        /// </summary>
        private Queue<KeyValuePair<Action,Action>> queue = new Queue<KeyValuePair<Action, Action>>();
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ThreadActionQueue()
        {
            StartThread();
        }
        /// <summary>
        /// スレッドを開始する
        /// </summary>
        private void StartThread()
        {
            workerThread = new Thread(Run);
            workerThread.Start();
        }
        /// <summary>
        /// スレッドから呼び出す関数
        /// </summary>
        private void Run()
        {
            while (!disposed)
            {
                // Null here means the queue was empty on this pass; a nullable pair is used
                // because KeyValuePair is a struct and has no empty value of its own.
                KeyValuePair<Action, Action>? item = null;
                lock(queue)
                {
                    if (queue.Count > 0)
                    {
                        item = queue.Dequeue();
                    }
                }
                if (item != null)
                {
                    if (item.Value.Key != null)
                    {
                        // The action runs outside the lock, so other threads can keep enqueuing
                        // while a long action executes.
                        item.Value.Key();
                    }
                    // The callback always runs after its action, on the same worker thread.
                    if (item.Value.Value != null)
                    {
                        item.Value.Value();
                    }
                }
                // With an empty queue this loop never blocks; Sleep(0) only yields the time slice,
                // so the thread keeps spinning until Dispose stops it.
                Thread.Sleep(0);
            }
        }
        /// <summary>
        /// 関数をキューに登録する
        /// </summary>
        public void Enqueue(Action action, Action callback = null)
        {
            // Enqueue locks the same queue object that Run locks, which is what lets several
            // threads call it at once.
            lock (queue)
            {
                queue.Enqueue(new KeyValuePair<Action, Action>(action, callback));
            }
        }
        /// <summary>
        /// Dispose 利用完了時に呼ぶ。
        /// </summary>
        public void Dispose()
        {
            // マネージドリソースの解放
            // アンマネージドリソースの解放
            Dispose(true);

            // ファイナライザの抑制
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // すでに解放済みならば終了
            if (this.disposed)
            {
                return;
            }
            // リソース開放フラグがtrueならば
            if (disposing)
            {
                // マネージドリソースの解放
                // The worker is stopped under the queue's lock and waited for before the queue is
                // set to null, so no Run pass can reach it; a later Enqueue fails on it. Called
                // from the worker's own action, it ends after that action without being waited for.
                lock (this.queue)
                {
                    this.queue.Clear();
                    this.disposed = true;
                }
                if (Thread.CurrentThread != this.workerThread)
                {
                    this.workerThread.Join();
                }
                this.queue = null;
                this.workerThread = null;
            }

            // 解放済みフラグを設定
            this.disposed = disposing;
        }
    }
}
