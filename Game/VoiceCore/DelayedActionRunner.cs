/*
 * Runs queued actions one at a time after a delay, using coroutines started on the owner. Enqueue
 * only stores an action; each Start call launches one coroutine that waits Interval seconds and
 * then removes and runs exactly one action, so Start must be called once per queued action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VoiceCore
{
    /// <summary>
    /// 一定時間待ってから登録された関数を実行する
    /// </summary>
    public class DelayedActionRunner
    {
        private readonly PelnoTia.MonoBehaviour owner;
        /// <summary>
        /// 待ち時間[秒]
        /// </summary>
        private float interval;
        private Queue<Action> actions;
        private bool isRunning;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DelayedActionRunner(PelnoTia.MonoBehaviour owner, float interval = 1f)
        {
            this.owner = owner;
            this.interval = interval;
            // 500 is only the initial capacity, and the queue grows past it.
            actions = new Queue<Action>(500);
        }

        /// <summary>
        /// 待ち時間[秒]
        /// </summary>
        public float Interval
        {
            get { return interval; }
            set { interval = value; }
        }

        public bool IsRunning
        {
            get { return isRunning; }
        }

        /// <summary>
        /// 関数をキューに登録する
        /// </summary>
        public void Enqueue(Action action)
        {
            actions.Enqueue(action);
        }

        /// <summary>
        /// コルーチンを開始する
        /// </summary>
        public void Start()
        {
            owner.StartCoroutine(RunActions());
        }

        private IEnumerator RunActions()
        {
            isRunning = true;
            yield return new WaitForSeconds(interval);
            // Dequeue on an empty queue throws InvalidOperationException, so an action must
            // already be queued by the time the wait ends.
            Action currentAction = actions.Dequeue();
            if (currentAction != null)
            {
                currentAction();
            }
            isRunning = false;
        }
    }
}
