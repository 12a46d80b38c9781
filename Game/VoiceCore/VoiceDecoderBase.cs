/*
 * Abstract decoder contract: the settings live in four properties, Configure sets a decoder up,
 * Reset clears it, and Decode turns one encoded packet into samples.
 */
using UnityEngine;

namespace VoiceCore
{
    ///<summary>
    ///音声デコーダの基底クラス
    ///</summary>
    internal abstract class VoiceDecoderBase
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
        /// Unlike the encoder contract, it takes no bandwidth or capture rate.
        /// </summary>
        public abstract bool Configure(int channels, int sampleRate, int frameSize, int bitrate, int frameDurationMs);
        public abstract void Reset();
        /// <summary>
        /// Receives an output array from the caller and returns an array plus a separate count
        /// through length, apart from the array's own size.
        /// </summary>
        public abstract float[] Decode(byte[] encoded, float[] output, out int length);
    }


}
