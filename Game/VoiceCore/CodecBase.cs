/*
 * Base for codecs, holding the stream format (channels, sample rate, buffer size, maximum packet
 * size) and virtual encode operations. The defaults report not ready and fail every encode with a
 * zero length, so real work happens only in an override. The format setters are open only to
 * derived types and to this assembly.
 */
using VoiceCore;

namespace VoiceCore
{
    public class CodecBase
    {
        private int m_channels;
        private int m_sampleRate;
        private int m_bufferSize;
        private int m_maxPacketSize;

        #region プロパティ
        public int Channels
        {
            get { return m_channels; }
            protected internal set { m_channels = value; }
        }

        public int SampleRate
        {
            get { return m_sampleRate; }
            protected internal set { m_sampleRate = value; }
        }

        public int BufferSize
        {
            get { return m_bufferSize; }
            protected internal set { m_bufferSize = value; }
        }

        public int MaxPacketSize
        {
            get { return m_maxPacketSize; }
            protected internal set { m_maxPacketSize = value; }
        }
        #endregion ~プロパティ

        #region エンコード
        public virtual bool IsReady()
        {
            return false;
        }
        public virtual void Reset()
        {
        }
        public virtual bool Encode(float[] pcm, int sampleCount, byte[] output, int outputSize, out int encodedLength)
        {
            encodedLength = 0;
            return false;
        }

        public virtual bool Encode(byte[] pcm, uint length, byte[] output, int outputSize, out int encodedLength)
        {
            encodedLength = 0;
            return false;
        }
        #endregion ~エンコード
    }
}
