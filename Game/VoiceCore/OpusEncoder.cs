/*
 * Wraps a native Opus encoder whose reported channel layout is always mono. Configure must run
 * first. It creates the encoder, sends the bitrate, application, signal, bandwidth and complexity
 * settings, allocates ten reusable output buffers, and derives per-frame sample and byte counts.
 * Encode then compresses one frame of FrameSamples per-channel samples into the next buffer and
 * returns it with its length. Reset destroys the native encoder, after which Encode returns null
 * until Configure runs again.
 */
using System;
using PelnoTia.VoiceChat;
using PelnoTia.VoiceChat.Codec.Opus;
using UnityEngine;

namespace VoiceCore
{
    internal class OpusEncoder : VoiceEncoderBase
    {
        /// <summary>
        /// 圧縮されたデータを格納するための256バイト以上の配列
        /// </summary>
        private const int MaxEncodedBytes = 3238;

        /// <summary>
        /// ポインタ
        /// </summary>
        private IntPtr encoder = IntPtr.Zero;
        private int frameDurationMs;
        private int frameSamples;
        private int frameValues;
        private int frameBytes;

        /// <summary>
        /// 圧縮されたデータ。
        /// </summary>
        private RingBuffer<byte> encodedBuffer;

        private int captureSamplingRate;
        private int captureFrameSamples;
        private int captureFrameValues;
        private int application;
        private int bandwidth;
        private readonly ChannelLayout channelLayout;

        public OpusEncoder()
        {
            channelLayout = ChannelLayout.Mono;

            // Configure replaces Bandwidth with its argument.
            Application = (int)ApplicationMode.Voip;
            Bandwidth = (int)BandwidthKind.NarrowBand;
        }

        public int FrameDurationMs { get { return frameDurationMs; } private set { frameDurationMs = value; } }
        public int FrameSamples { get { return frameSamples; } private set { frameSamples = value; } }
        public int FrameValues { get { return frameValues; } private set { frameValues = value; } }
        public int FrameBytes { get { return frameBytes; } private set { frameBytes = value; } }
        public int CaptureSamplingRate { get { return captureSamplingRate; } private set { captureSamplingRate = value; } }
        public int CaptureFrameSamples { get { return captureFrameSamples; } private set { captureFrameSamples = value; } }
        public int CaptureFrameValues { get { return captureFrameValues; } private set { captureFrameValues = value; } }
        public int Application { get { return application; } private set { application = value; } }
        public int Bandwidth { get { return bandwidth; } private set { bandwidth = value; } }

        #region Base Functions

        public override ChannelLayout GetOptions() { return channelLayout; }

        /// <summary>
        /// エンコーダーを作成し、設定します。
        /// </summary>
        public override bool Configure(int channelCount, int rate, int frameLength, int targetBitrate, int bandwidthKind, int frameDuration, int captureSamplingRate)
        {
            int error = 0;

            // エンコーダーの作成
            encoder = OpusApi.opus_encoder_create(rate, channelCount, (int)ApplicationMode.Voip, out error);
            CodecResult result = (CodecResult)error;
            if (result != CodecResult.Success)
            {
                Debug.LogError(Private.PrivateClass.Text22() + result.ToString() + Private.PrivateClass.Text23());
                return false;
            }

            // エンコーダーの設定
            OpusApi.opus_encoder_ctl(encoder, OpusControl.SetBitrateRequest, targetBitrate);
            // Application is sent here as a setting, while the create call above always passes
            // ApplicationMode.Voip.
            OpusApi.opus_encoder_ctl(encoder, OpusControl.SetApplicationRequest, Application);
            OpusApi.opus_encoder_ctl(encoder, OpusControl.SetSignalRequest, (int)SignalKind.VoiceSignal);
            Bandwidth = bandwidthKind;
            OpusApi.opus_encoder_ctl(encoder, OpusControl.SetBandwidthRequest, Bandwidth);
            // Complexity 1 sits at the low end of Opus's 0 to 10 range, trading quality for
            // encoding time.
            OpusApi.opus_encoder_ctl(encoder, OpusControl.SetComplexityRequest, 1);

            // エンコーダー用バッファの確保
            encodedBuffer = new RingBuffer<byte>(MaxEncodedBytes, 10);
            if (encodedBuffer == null)
            {
                Debug.LogError(Private.PrivateClass.Text24());
                return false;
            }

            // 要素の保存
            FrameDurationMs = frameDuration;
            // Example: rate 48000 and 20 ms give 960 samples per channel. With one channel,
            // FrameValues is 960 and FrameBytes is 960 * 4 = 3840.
            FrameSamples = rate * FrameDurationMs / 1000;
            FrameValues = FrameSamples * channelCount;
            FrameBytes = FrameValues * ValueSizeGetter.FloatSize();

            // 他
            base.Channels = channelCount;
            base.SampleRate = rate;
            // frameLength is stored only on the base class; Encode uses FrameSamples, derived from
            // rate and duration, instead.
            base.FrameSize = frameLength;
            base.Bitrate = targetBitrate;
            CaptureSamplingRate = captureSamplingRate;
            // This is the per-channel frame length at the capture rate, e.g. 16000 * 20 / 1000 =
            // 320.
            CaptureFrameSamples = captureSamplingRate * FrameDurationMs / 1000;
            CaptureFrameValues = CaptureFrameSamples * channelCount;

            return true;
        }

        /// <summary>
        /// エンコーダーを破棄します。
        /// </summary>
        public override void Reset()
        {
            OpusApi.opus_encoder_destroy(encoder);
            // Zeroing the handle makes Encode return null with length 0 until Configure creates a
            // new encoder.
            encoder = IntPtr.Zero;
        }

        /// <summary>
        /// float形式のデータを圧縮します。
        /// </summary>
        public override Byte[] Encode(float[] pcm, out int length)
        {
            length = 0;
            if (encoder == IntPtr.Zero) { return null; }

            // The frame length passed to Opus is the per-channel sample count FrameSamples, so pcm
            // must hold at least that many values times the channel count.
            Byte[] buffer = encodedBuffer.NextBuffer();

            // MaxEncodedBytes equals each ring buffer's length, so Opus is told it may write no
            // further than the buffer's end.
            int encoded = OpusApi.opus_encode_float(encoder, pcm, FrameSamples, buffer, MaxEncodedBytes);
            // Negative Opus error codes and results of 0 or 1 byte are both treated as nothing to
            // send, so length stays 0. The ring position has already advanced in either case.
            if (encoded <= 1) { return null; }

            length = encoded;
            return buffer;
        }

        #endregion
    }
}
