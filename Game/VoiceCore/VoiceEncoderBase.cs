/*
 * Abstract encoder contract that parallels the decoder one, except that Configure also takes a
 * bandwidth value and a separate capture sampling rate.
 */
namespace VoiceCore
{
    ///<summary>
    ///音声エンコーダの基底クラス
    ///</summary>
    internal abstract class VoiceEncoderBase
    {
        private int channels;
        private int sampleRate;
        private int frameSize;
        private int bitrate;
        public abstract ChannelLayout GetOptions();
        public int Channels { get { return channels; } protected internal set { channels = value; } }
        public int SampleRate { get { return sampleRate; } protected internal set { sampleRate = value; } }
        public int FrameSize { get { return frameSize; } protected internal set { frameSize = value; } }
        public int Bitrate { get { return bitrate; } protected internal set { bitrate = value; } }
        /// <summary>
        /// NormerelMicrophone calls its encoder's Configure with arguments in this same order and
        /// passes the clamped device rate last.
        /// </summary>
        public abstract bool Configure(int channels, int sampleRate, int frameSize, int bitrate, int bandWidth, int frameDurationMs, int captureSamplingRate);
        /// <summary>
        /// NormerelMicrophone treats a null result or a length of 0 as no packet and copies only
        /// length bytes from the returned array.
        /// </summary>
        public abstract byte[] Encode(float[] samples, out int length);
        public abstract void Reset();
    }

}
