/*
 * Wraps one AudioClip so callers can read and write its sample data without null checks and
 * release it through IDisposable. Create builds a new non-streaming clip, while NormerelMicrophone
 * assigns a microphone clip through the Clip setter. Dispose destroys the clip once and marks the
 * wrapper released.
 */
using System;
using UnityEngine;

namespace VoiceCore
{
    /// <summary>
    /// サウンド
    /// </summary>
	public class AudioClipBuffer : IDisposable
    {
        /// <summary>
        /// 再生クリップ
        /// </summary>
        private AudioClip clip = null;

        /// <summary>
        /// 解放済みフラグ
        /// </summary>
        private bool released = false;

        // ==========================================================
        // 公開 関数
        // ==========================================================
        /// <summary>
        /// 再生クリップ
        /// </summary>
        public AudioClip Clip
        {
            get { return clip; }
            protected internal set { clip = value; }
        }

        /// <summary>
        /// Both report 0 when no clip is held, which includes after Dispose.
        /// </summary>
        public int Channels { get { return (clip != null) ? clip.channels : 0; } }    ///< チャンネル数
        public int Samples { get { return (clip != null) ? clip.samples : 0; } }     ///< サンプル数

        /// <summary>
        /// Returns false when there is no clip; otherwise it returns the result of GetData, which
        /// fills data starting at offsetSamples.
        /// </summary>
        public bool ReadData(float[] data, int offsetSamples)
        {
            if (clip == null)
            {
                return false;
            }
            return clip.GetData(data, offsetSamples);
        }

        public bool WriteData(float[] data, int offsetSamples)
        {
            if (clip == null)
            {
                return false;
            }
            return clip.SetData(data, offsetSamples);
        }

        /// <summary>
        /// instance生成
        /// </summary>
        public static AudioClipBuffer Create(int lengthSamples, int channels, int frequency)
        {
            AudioClipBuffer buffer = new AudioClipBuffer();
            // The final false creates a non-streaming clip.
            buffer.Clip = AudioClip.Create(Private.PrivateClass.Text00(), lengthSamples, channels, frequency, false);

            // nullチェック
            if (buffer.Clip == null)
            {
                return null;
            }

            return buffer;
        }

        public void Dispose()
        {
            // マネージドリソースの解放
            // アンマネージドリソースの解放
            Release(true);

            // ファイナライザの抑制
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does its work only once, and any later call returns at once. Release(false) only marks
        /// the wrapper released and leaves the clip in place.
        /// </summary>
        public virtual void Release(bool disposing)
        {
            // すでに解放済みならば終了
            if (this.released == true)
            {
                return;
            }

            // リソース開放フラグがtrueならば
            if (disposing == true)
            {
                // マネージドリソースの解放
                // The clip's sample memory is the engine's, so the clip is destroyed, not only dropped.
                UnityEngine.Object.Destroy(this.clip);
                // Clearing the field makes Channels and Samples report 0 and makes ReadData and
                // WriteData return false.
                this.clip = null;
            }

            // 解放済みフラグを設定
            this.released = true;
        }
    }
}
