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
        private readonly ChannelLayout m_channelLayout;
        private IntPtr m_decoder = IntPtr.Zero;
        private int m_channels;
        private int m_sampleRate;
        private int m_frameSize;
        private int m_bitrate;

        public OpusDecoder()
        {
            m_channelLayout = ChannelLayout.Mono;
        }

        #region プロパティ
        public new int Channels
        {
            get { return m_channels; }
            private set { m_channels = value; }
        }

        public new int SampleRate
        {
            get { return m_sampleRate; }
            private set { m_sampleRate = value; }
        }

        public new int FrameSize
        {
            get { return m_frameSize; }
            private set { m_frameSize = value; }
        }

        public new int Bitrate
        {
            get { return m_bitrate; }
            private set { m_bitrate = value; }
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
            m_decoder = OpusApi.opus_decoder_create(samplingRate, channels, out error);
            CodecResult _result = (CodecResult)error;
            if (_result != CodecResult.Success)
            {
                Debug.LogError(PrivateClass.Text21());
                return false;
            }

            Channels = frameSizeMs;
            SampleRate = samplingRate * this.Channels / 1000;
            this.FrameSize = SampleRate * channels;
            Bitrate = FrameSize * ValueSizeGetter.FloatSize();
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
            int frameSize = this.SampleRate;
            int result = OpusApi.opus_decode_float(m_decoder, data, dataLength, pcm, frameSize, 0);
            if (result <= 0)
            {
                return null;
            }

            decodedSamples = result;
            return pcm;
        }
        #endregion ~デコーダ
    }
}
