/*
 * Keeps a fixed set of equally sized arrays and hands them out in rotation, so callers reuse
 * storage instead of allocating for each frame. NextBuffer advances a shared position and wraps to
 * the first array after the last one; GetBuffer reads any array by index. Dispose drops the
 * arrays, after which both getters throw NullReferenceException.
 */
using System;
using UnityEngine;

namespace VoiceCore
{
    /// <summary>
    /// リングバッファに見せかけてダブルバッファ化
    /// </summary>
    public class RingBuffer<T> : IDisposable
    {
        /// <summary>
        /// バッファ要素の配列
        /// </summary>
        private T[][] buffers;
        /// <summary>
        /// 要素１つあたりのサイズ
        /// </summary>
        private readonly int innerLength;
        /// <summary>
        /// バッファしている配列の個数
        /// </summary>
        private readonly int bufferCount;
        /// <summary>
        /// 参照位置
        /// </summary>
        private int current;
        /// <summary>
        /// 破棄済みかどうか
        /// </summary>
        private bool disposed;

        /// <summary>
        /// size = 要素のサイズ
        /// count = バッファ数
        /// </summary>
        public RingBuffer(int size, int count)
        {
            try
            {
                buffers = new T[count][];
                for (int j = 0; j < count; j++)
                {
                    buffers[j] = new T[size];
                }
            }
            catch (Exception e) { Debug.LogError(Private.PrivateClass.Text25() + e.Message); throw e; }
            finally { innerLength = size; bufferCount = count; current = -1; }
        }

        /// <summary>
        /// 指定したインデックスの配列を取得
        /// </summary>
        public T[] GetBuffer(int position)
        {
            return buffers[position];
        }

        /// <summary>
        /// 取得する配列を参照
        /// </summary>
        public T[] NextBuffer()
        {
            // With count 10, current runs -1, 0, 1 ... 9 and then back to 0, so the first call
            // returns array 0. A count of 0 makes this throw DivideByZeroException.
            current = ++current % bufferCount;
            return buffers[current];
        }

        /// <summary>
        /// 要素数（配列のサイズ）
        /// </summary>
        public int InnerLength { get { return innerLength; } }

        /// <summary>
        /// 配列の個数
        /// </summary>
        public int BufferCount { get { return bufferCount; } }

        /// <summary>
        /// 取得配列のインデックス位置
        /// </summary>
        public int CurrentIndex { get { return current; } private set { current = value; } }

        public void Dispose()
        {
            Release(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Release(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls do nothing.
            if (disposed) { return; }
            
            if (disposing)
            {
                // 要素解放
                buffers = null;
                // CurrentIndex reads 0 after disposal rather than the -1 start value.
                current = 0;
            }
            disposed = true;
        }
    }
}
