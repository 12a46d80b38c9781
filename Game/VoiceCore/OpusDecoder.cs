/*
 * Wraps a native Opus decoder handle that produces float PCM. Configure creates the handle and
 * derives a fixed frame size from the rate and frame duration. Decode then turns each packet into
 * at most one frame, written into the caller's buffer, and Reset releases the handle. Decode
 * returns null until Configure has succeeded, and again after Reset.
 */
using System;
using UnityEngine;
using Application = UnityEngine.Application;
using RuntimePlatform = UnityEngine.RuntimePlatform;
using Debug = UnityEngine.Debug;
using PelnoTia.VoiceChat.Codec.Opus;
using PelnoTia.VoiceChat;
using Private;

namespace VoiceCore
{
    // デコーダ
    class OpusDecoder : VoiceDecoderBase
    {
        /// <summary>
        /// Fixed to Mono by the constructor and returned by GetOptions whatever channel count is
        /// passed to Configure.
        /// </summary>
        private readonly ChannelLayout m_channelLayout;
        private IntPtr m_decoder = IntPtr.Zero;
        private int m_frameDurationMs;
        private int m_frameSamples;
        private int m_frameValues;
        private int m_frameBytes;

        public OpusDecoder()
        {
            m_channelLayout = ChannelLayout.Mono;
        }

        #region プロパティ
        public int FrameDurationMs
        {
            get { return m_frameDurationMs; }
            private set { m_frameDurationMs = value; }
        }

        public int FrameSamples
        {
            get { return m_frameSamples; }
            private set { m_frameSamples = value; }
        }

        public int FrameValues
        {
            get { return m_frameValues; }
            private set { m_frameValues = value; }
        }

        public int FrameBytes
        {
            get { return m_frameBytes; }
            private set { m_frameBytes = value; }
        }

        public override ChannelLayout GetOptions()
        {
            return m_channelLayout;
        }
        #endregion ~プロパティ

        #region デコーダ
        public override bool Configure(int channels, int samplingRate, int frameSize, int bitrate, int frameSizeMs)
        {
            // デコーダ生成
            int error = 0;
            // On failure the error is logged and false is returned, and none of the frame
            // properties or base format values change.
            m_decoder = OpusApi.opus_decoder_create(samplingRate, channels, out error);
            CodecResult _result = (CodecResult)error;
            if (_result != CodecResult.Success)
            {
                Debug.LogError(PrivateClass.Text21());
                return false;
            }

            FrameDurationMs = frameSizeMs;
            // Example: 16000 Hz and 40 ms give 640 samples per channel; FrameValues multiplies
            // this by channels, and FrameBytes multiplies that by the size from
            // ValueSizeGetter.FloatSize().
            FrameSamples = samplingRate * this.FrameDurationMs / 1000;
            this.FrameValues = FrameSamples * channels;
            FrameBytes = FrameValues * ValueSizeGetter.FloatSize();
            base.Channels = channels;
            base.SampleRate = samplingRate;
            base.FrameSize = frameSize;
            base.Bitrate = bitrate;
            return true;
        }

        public override void Reset()
        {
            // デコーダ破棄
            if (m_decoder != IntPtr.Zero)
            {
                // The handle is cleared after destroying it, so a second Reset or a later Decode
                // sees no handle.
                OpusApi.opus_decoder_destroy(m_decoder);
                m_decoder = IntPtr.Zero;
            }
        }

        public override float[] Decode(byte[] data, float[] pcm, out int decodedSamples)
        {
            decodedSamples = 0;
            if (m_decoder == IntPtr.Zero || data == null || data.Length == 0)
            {
                return null; // 初期化されていない
            }

            int dataLength = data.Length;
            int frameSize = this.FrameSamples;
            // FrameSamples is the per-channel capacity passed to libopus, so pcm must hold at
            // least FrameValues floats; forward error correction is off.
            int result = OpusApi.opus_decode_float(m_decoder, data, dataLength, pcm, frameSize, 0);
            // Zero decoded samples is treated as a failure, the same as a negative Opus error
            // code.
            if (result <= 0)
            {
                return null;
            }

            decodedSamples = result;
            // Returns the caller's own array, filled with decodedSamples samples per channel.
            return pcm;
        }
        #endregion ~デコーダ
    }
}
