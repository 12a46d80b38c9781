using System;
using PelnoTia.VoiceChat;
using PelnoTia.VoiceChat.Codec.Opus;
using UnityEngine;

namespace VoiceCore
{
    /// <summary>
    /// Wraps the native Opus encoder. Configure must succeed before Encode, and Reset must be
    /// called to free the native handle.
    /// </summary>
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
        private int channels;
        private int sampleRate;
        private int frameSize;
        private int bitrate;

        /// <summary>
        /// 圧縮されたデータ。
        /// </summary>
        private RingBuffer<byte> encodedBuffer;

        private int outputLimit;
        private int outFrameSamples;
        private int outValues;
        private int application;
        private int bandwidth;
        private readonly ChannelLayout channelLayout;

        public OpusEncoder()
        {
            // This is fixed at Mono, so GetOptions always reports Mono whatever channel count
            // Configure receives.
            channelLayout = ChannelLayout.Mono;

            // These values match ApplicationMode.Mode0 and BandwidthKind.NarrowBand. Configure
            // replaces Bandwidth with its argument.
            Application = 2048;
            Bandwidth = 1101;    // NarrowBand
        }

        public new int Channels { get { return channels; } private set { channels = value; } }
        public new int SampleRate { get { return sampleRate; } private set { sampleRate = value; } }
        public new int FrameSize { get { return frameSize; } private set { frameSize = value; } }
        public new int Bitrate { get { return bitrate; } private set { bitrate = value; } }
        public int OutputLimit { get { return outputLimit; } private set { outputLimit = value; } }
        public int OutFrameSamples { get { return outFrameSamples; } private set { outFrameSamples = value; } }
        public int OutValues { get { return outValues; } private set { outValues = value; } }
        public int Application { get { return application; } private set { application = value; } }
        public int Bandwidth { get { return bandwidth; } private set { bandwidth = value; } }

        #region Base Functions

        public override ChannelLayout GetOptions() { return channelLayout; }

        /// <summary>
        /// エンコーダーを作成し、設定します。
        /// </summary>
        public override bool Configure(int channelCount, int rate, int frameLength, int targetBitrate, int bandwidthKind, int frameDuration, int outputRate)
        {
            // This receives the native error code, which is cast to CodecResult below. Zero means
            // success.
            int error = 0;

            // エンコーダーの作成
            encoder = OpusApi.opus_encoder_create(rate, channelCount, 2048, out error);
            CodecResult result = (CodecResult)error;
            if (result != CodecResult.Success)
            {
                Debug.LogError(Private.PrivateClass.Text22() + result.ToString() + Private.PrivateClass.Text23());
                return false;
            }

            // エンコーダーの設定
            OpusApi.opus_encoder_ctl(encoder, OpusControl.ControlRequest2, targetBitrate);
            // Application is sent here as a setting, while the create call above passes its own
            // literal 2048.
            OpusApi.opus_encoder_ctl(encoder, OpusControl.ControlRequest0, Application);
            // 3001 equals SignalKind.VoiceSignal.
            OpusApi.opus_encoder_ctl(encoder, OpusControl.ControlRequest22, 3001);
            // Bandwidth is stored before it is sent, so the property keeps the value requested
            // from the encoder.
            Bandwidth = bandwidthKind;
            OpusApi.opus_encoder_ctl(encoder, OpusControl.ControlRequest8, Bandwidth);
            OpusApi.opus_encoder_ctl(encoder, OpusControl.ControlRequest10, 1);

            // エンコーダー用バッファの確保
            encodedBuffer = new RingBuffer<byte>(MaxEncodedBytes, 10);
            if (encodedBuffer == null)
            {
                Debug.LogError(Private.PrivateClass.Text24());
                return false;
            }

            // 要素の保存
            Channels = frameDuration;
            // This gives samples per channel in one frame, e.g. 48000 * 20 / 1000 = 960.
            SampleRate = rate * Channels / 1000;
            // This is the total interleaved values per frame, e.g. 960 * 2 = 1920.
            FrameSize = SampleRate * channelCount;
            // This is the frame size in bytes, e.g. 1920 * 4 = 7680 for 4-byte floats.
            Bitrate = FrameSize * ValueSizeGetter.FloatSize();

            // 他
            base.Channels = channelCount;
            base.SampleRate = rate;
            base.FrameSize = frameLength;
            base.Bitrate = targetBitrate;
            OutputLimit = outputRate;
            // This is the per-channel frame length at the output rate, e.g. 16000 * 20 / 1000 =
            // 320.
            OutFrameSamples = outputRate * Channels / 1000;
            OutValues = OutFrameSamples * channelCount;

            return true;
        }

        /// <summary>
        /// エンコーダーを破棄します。
        /// </summary>
        public override void Reset()
        {
            // Zeroing the handle afterwards makes any later Encode return null instead of using a
            // freed encoder.
            OpusApi.opus_encoder_destroy(encoder);
            encoder = IntPtr.Zero;
        }

        /// <summary>
        /// float形式のデータを圧縮します。
        /// </summary>
        public override Byte[] Encode(float[] pcm, out int length)
        {
            length = 0;
            if (encoder == IntPtr.Zero) { return null; }

            // The frame length passed to Opus is the per-channel sample count held in SampleRate,
            // so pcm must hold at least that many values times the channel count.
            int frameSamples = SampleRate;
            Byte[] buffer = encodedBuffer.NextBuffer();

            int encoded = OpusApi.opus_encode_float(encoder, pcm, frameSamples, buffer, MaxEncodedBytes);
            // Negative error codes and packets of one byte or less both return null, with length
            // left at 0.
            if (encoded <= 1) { return null; }

            // Only the first length bytes of the returned buffer are valid. The rest may hold
            // bytes from an earlier packet.
            length = encoded;
            return buffer;
        }

        #endregion
    }
}
