/*
 * Plays a stream of decoded voice through a looping AudioClip that serves as a circular buffer.
 * SetSamplingRate, run from Start, builds the decoder, the ring buffer, the clip and the
 * AudioSource, then resets the counters. Decode turns an encoded packet into PCM, and PlayVoice
 * writes that PCM at a wrapping offset and starts the source once enough writes have been
 * buffered. Update runs each frame and counts clip wraps to track an absolute play position. It
 * pauses when playback catches up with the written data and skips ahead when playback lags too far
 * behind. PauseVoice and StopVoice work on the same counters, either re-arming buffering or
 * resetting everything.
 */
using System;
using System.IO;
using UnityEngine;
using VoiceCore;

namespace PelnoTia.VoiceChat
{
public sealed class NormerelStreamingPlayer : VoiceBehaviourBase
{
	//--------------------------------------------------------------------------
	// Inspectable Properties

    [Range(0, 50)]
    public int m_BufferCount = 10;

    [Range(100, 1000)]
    public int m_AllowLagMs = 100;

    [Range(-96, 96)]
    public int m_CurrentGainDecibel = 0;

	//--------------------------------------------------------------------------
    // Decoding Properties

    /// <summary>
    /// Decord Channels (Read Only)
    /// </summary>
    public int DecodeChannels { get; private set; }

    /// <summary>
    /// Sampling Rate (Read Only)
    /// </summary>
    public int DecodeSamplingRate { get; private set; }

    /// <summary>
    /// Bits Per Sample (Read Only)
    /// </summary>
    public int DecodeBitsPerSample { get; private set; }

    /// <summary>
    /// Compressed Bit Rate (Read Only)
    /// </summary>
    public int DecodeCompressedBitRate { get; private set; }

    /// <summary>
    /// If the streaming player was started.
    /// </summary>
    public bool isPlayerStarting { get; private set; }

    /// <summary>
    /// Indicates if the audio source is playing (Read-Only).
    /// </summary>
    public bool isPlaying
    {
        get { return m_audioSource == null ? false : m_audioSource.isPlaying; }
    }

    // Opus Codec for unity
    public CodecSettings OpusCodecProp { get; set; }

    // Audio Frame Size unit
    public FrameDuration FrameSizeMsProp { get; set; }

    public int BufferCount
    {
        get
        {
            return m_BufferCount;
        }

        private set
        {
            m_BufferCount = value;
        }
    }

    private bool m_is3DSurround = true;
    /// <summary>
    /// Read only in SetSamplingRate, so a change takes effect at the next call: true gives
    /// spatialBlend 1 (fully 3D), false gives 0 (2D).
    /// </summary>
    public bool Surround3D
    {
        get
        {
            return m_is3DSurround;
        }

        set
        {
            m_is3DSurround = value;
        }
    }

    public bool DebugModeProp { get; set; }

    //------------------------------------------------------
    // Private features

    private AudioClipBuffer m_clip;

    private OpusDecoder m_decoder = null;
    private AudioSource m_audioSource = null;
    private RingBuffer<float> m_RingBuf;

    /// <summary>
    /// Write position inside the clip, kept in [0, m_clipSamples) by the modulo in PlayVoice.
    /// </summary>
    private int m_nWriteOffset = 0;
    /// <summary>
    /// Samples written since the last reset, never wrapped; it shares the absolute scale of
    /// PlaySamplePos so the two can be compared directly.
    /// </summary>
    private long m_nTotalWriteSample = 0;
    /// <summary>
    /// Incremented by Update whenever timeSamples moves backwards, so wraps * clip length +
    /// timeSamples gives an absolute position.
    /// </summary>
    private uint m_nPlayCount = 0;        //Number of times for audio source play
    /// <summary>
    /// timeSamples seen at the previous Update; a smaller value now means the looping clip has
    /// wrapped.
    /// </summary>
    private int m_nLastPcmPos = 0;
    /// <summary>
    /// Writes still needed before PlayVoice starts the source; reloaded from m_BufferCount on the
    /// first write, on underrun and on pause.
    /// </summary>
    private int m_nBufferingCount = 0;
    private int m_nSampleLength = 0;      //Buffer size. (Unit is "Sample").
    private int m_frameSamples = 0;
    private int m_clipSamples = 0;
    private int m_nAllowLagSamples = 0;
    private int m_nDelaySamples = 0;        // First buffering

	//--------------------------------------------------------------------------
    // Private methods

    public NormerelStreamingPlayer()
    {
    	isPlayerStarting = false;
    }

    public void Awake()
    {
    }

    public void Start()
    {
        // OpusCodecProp and FrameSizeMsProp must be set before Start, because SetSamplingRate
        // reads both.
        SetSamplingRate(OpusCodecProp.SampleRate);
    }

    /// <summary>
    /// Rebuilds the whole playback chain for a new rate. At the first failing step it logs and
    /// returns false, and isPlayerStarting is not set.
    /// </summary>
    public bool SetSamplingRate(int settingSamplingRate)
    {
        if (m_RingBuf != null)
        {
            m_RingBuf.Dispose();
            m_RingBuf = null;
        }

        if (m_clip != null)
        {
            m_clip.Dispose();
            m_clip = null;
        }

        //----------------------
        // Opus codec init
        if (null != m_decoder)
        {
            m_decoder.Reset();
            m_decoder = null;
        }

    	if (null != m_audioSource)
        {
            m_audioSource = null;
        }

		// Set from codec settings
		Channels = OpusCodecProp.Channels;
		SampleRate = settingSamplingRate;
		FrameSize = OpusCodecProp.BitDepth;
		Bitrate = OpusCodecProp.Bitrate;
        // Frame length in samples, reading the FrameDuration value as milliseconds: 48000 Hz with
        // a value of 20 gives 960.
        m_frameSamples = settingSamplingRate * (int)FrameSizeMsProp / 1000;

        m_nAllowLagSamples = m_AllowLagMs * settingSamplingRate / 1000;
        // Target gap between written data and playback: BufferCount frames plus one, e.g. 10 * 960
        // + 960 = 10560 samples.
        m_nDelaySamples = (BufferCount * m_frameSamples) + m_frameSamples;

        //----------------------
        // Decorder init
        DecodeChannels = OpusCodecProp.Channels;
        DecodeSamplingRate = settingSamplingRate;
        DecodeBitsPerSample = OpusCodecProp.BitDepth;
        DecodeCompressedBitRate = OpusCodecProp.Bitrate;

        m_decoder = new OpusDecoder();

        if (null == m_decoder)
        {
            Debug.LogError(Private.PrivateClass.Text09());
            return false;
        }

        bool success = m_decoder.Configure(DecodeChannels, DecodeSamplingRate, DecodeBitsPerSample, DecodeCompressedBitRate, (int)FrameSizeMsProp);
        if (success == false)
        {
            Debug.LogError(Private.PrivateClass.Text10());
            return false;
        }
        //----------------------
        // Opus codec end

        m_RingBuf = new RingBuffer<float>(m_decoder.FrameValues, 10);

        if (null == m_RingBuf)
        {
            Debug.LogError(Private.PrivateClass.Text11());
            return false;
        }

        // Sized from three seconds of samples times the channel count, e.g. 48000 * 3 * 1 = 144000
        // for mono.
        m_nSampleLength = SampleRate * 3 * Channels;
        m_clip = AudioClipBuffer.Create(m_nSampleLength, Channels, SampleRate);
        if (m_clip == null)
        {
            Debug.LogError(Private.PrivateClass.Text12());
            return false;
        }
        // Wrap length used by every offset and position calculation; it is read back from the
        // created clip rather than taken from m_nSampleLength.
        m_clipSamples = m_clip.Samples;

        // Check AudioSource existence.
        m_audioSource = GetComponent<AudioSource>();
        if (m_audioSource == null)
        {
            // The component is added when missing and then fetched again.
            gameObject.AddComponent<AudioSource>();
            m_audioSource = GetComponent<AudioSource>();
            if (m_audioSource == null)
            {
                Debug.LogError(Private.PrivateClass.Text13());
                return false;
            }
        }

        m_audioSource.clip = m_clip.Clip;
        m_audioSource.Stop();
        // Looping lets PlayVoice keep writing ahead of the read position. Stop keeps the source
        // silent until buffering finishes.
        m_audioSource.loop = true;
        m_audioSource.spatialBlend = (m_is3DSurround == false) ? 0.0f : 1.0f;

        //Store buffering status.
        isPlayerStarting = true;

        // Counters restart at zero so that positions from an earlier rate do not carry over.
        m_nWriteOffset = 0;
        m_nTotalWriteSample = 0;
        m_nBufferingCount = 0;
        m_nLastPcmPos = 0;
        m_nPlayCount = 0;
        return true;
    }

    /// <summary>
    /// Absolute playback position in samples: wraps times clip length plus the in-clip offset, e.g.
    /// 2 * 144000 + 12000 = 300000. The setter splits a value back into those two parts and records
    /// the offset as last seen, so Update does not count the jump as a wrap.
    /// </summary>
    public int PlaySamplePos
    {
        get
        {
            return (m_audioSource.clip != null) ? ((int)m_nPlayCount * m_clipSamples) + m_audioSource.timeSamples : 0;
        }

        set
        {
            int pos = value % m_clipSamples;

            if (pos < 0)
            {
                pos = m_clipSamples;
            }

            m_audioSource.timeSamples = pos;
            m_nPlayCount = (uint)(value / m_clipSamples);
            m_nLastPcmPos = m_audioSource.timeSamples;
        }
    }

    /// <summary>
    /// Number of frames rotated by streaming buffer
    /// </summary>
    /// <returns></returns>
    public int GetCountOfTotalFrameSample()
    {
        // Frames that fit in one pass of the clip, e.g. 144000 / 960 = 150. SetSamplingRate must
        // have run first, because m_frameSamples starts at zero.
        return m_clipSamples / m_frameSamples;
    }

    // Tracks the playback position and keeps it within the buffered range.
    public void Update()
    {
        if (m_audioSource != null)
        {
        	if (m_audioSource.isPlaying)
            {
                // The looping clip has wrapped since the previous frame.
                if (m_audioSource.timeSamples < m_nLastPcmPos)
                {
                    m_nPlayCount++;
                }

                m_nLastPcmPos = m_audioSource.timeSamples;

                int playbackPos = PlaySamplePos;

                // Underrun: playback has come within one frame of the newest written sample, e.g.
                // past 99040 when 100000 are written and a frame is 960. The code pauses, moves to
                // the write end and reloads the buffering count, so PlayVoice collects BufferCount
                // more writes before resuming.
                if (playbackPos > (m_nTotalWriteSample - m_frameSamples))
                {
                    //Stop copy to avoid noise.
                    m_audioSource.Pause();
                    playbackPos = (int)m_nTotalWriteSample;
                    PlaySamplePos = playbackPos;
                    m_nBufferingCount = m_BufferCount;                  //Change Buffering status on doing copy.
                }

                // Skipped when the underrun branch has just paused the source.
                if (m_audioSource.isPlaying)
                {
                    // Playback is too far behind when it trails the newest sample by more than the
                    // delay plus the allowed lag, e.g. 100000 - 10560 - 4800 = 84640. A position
                    // of 80000 then jumps to 100000 - 10560 = 89440, which drops the backlog.
                    long nNearLimitSamples = m_nTotalWriteSample - m_nDelaySamples - m_nAllowLagSamples;

                    if (playbackPos < nNearLimitSamples)
                    {
                        playbackPos = (int)m_nTotalWriteSample - m_nDelaySamples;
                        PlaySamplePos = playbackPos;
                    }
                }
            }
        }
    }

    // Releases the audio clip, the ring buffer and the decoder.
    void OnDestroy()
    {
        if (m_audioSource != null)
        {
            if (m_audioSource.clip != null)
            {
                // Destroys the clip that SetSamplingRate assigned to the source.
                GameObject.Destroy(m_audioSource.clip);
            }
        }
        if (m_RingBuf != null)
        {
            m_RingBuf.Dispose();
            m_RingBuf = null;
        }
        if (null != m_decoder)
        {
            m_decoder.Reset();
            m_decoder = null;
        }
    }

	//--------------------------------------------------------------------------
    // Public methods

    /// <summary>
    /// Decode(opus)
    /// </summary>
    /// <param name="voice">Encoded voice data</param>
    /// <returns>The decoded data / return null if the decoding error</returns>
    public float[] Decode(byte[] voice)
    {
        if (m_decoder == null || m_RingBuf == null)
        {
            return null;
        }

        // The decoder writes into an array taken from the ring buffer, and that array, not the
        // decoder's return value, is what this method returns.
        float[] pcm = m_RingBuf.NextBuffer();
        int decodedLength = 0;
        float[] decoded = m_decoder.Decode(voice, pcm, out decodedLength);
        // A null result and zero decoded samples both count as failure.
        if (decoded == null || decodedLength == 0)
        {
            Debug.LogError(Private.PrivateClass.Text14());
            return null;
        }

        return pcm;
    }

    /// <summary>
    /// Play voice by playback parameter
    /// </summary>
    /// <param name="voice">voice</param>
    /// <returns></returns>
    public bool PlayVoice(float[] voice)
    {
        if (m_audioSource == null)
        {
            return false;
        }

        // The first write since a reset starts a new round of buffering.
        if (m_nTotalWriteSample == 0)
        {
            m_nBufferingCount = m_BufferCount;
        }

        // Change gain
        if(0 != m_CurrentGainDecibel)
        {
            // Converts decibels to linear amplitude, 10^(dB/20): +6 gives about 2.0 and -20 gives
            // 0.1. The caller's array is scaled in place.
            float ratio = Mathf.Pow(10,
                           m_CurrentGainDecibel / 20.0f);
            SetGain(voice, ratio);
        }
        m_clip.WriteData(voice, m_nWriteOffset);

        // Advances by the block length and wraps at the clip length, e.g. 143500 + 960 becomes 460
        // in a 144000-sample clip. The running total is never wrapped.
        m_nWriteOffset += voice.Length;
        m_nWriteOffset %= m_clipSamples;
        m_nTotalWriteSample += voice.Length;

        //Play audio source if buffering is done.
        if (!m_audioSource.isPlaying)
        {
            // Each write made while stopped or paused counts toward buffering.
            m_nBufferingCount--;

            if (m_nBufferingCount <= 0)
            {
                m_audioSource.Play();
            }
        }

        return true;
    }

    /// <summary>
    /// puase voice
    /// </summary>
    public void PauseVoice()
    {
        // Rewinds the source to the position last seen by Update and re-arms buffering, so
        // PlayVoice needs BufferCount more writes before play resumes. Nothing happens when the
        // source is not playing.
        if (m_audioSource.isPlaying)
        {
            //Stop playing audio source
            m_audioSource.Pause();
            // Rebuilds the absolute position from the wrap count and the last offset, then splits
            // it again into offset and wrap count.
            int nowPlayPos = ((int)m_nPlayCount * m_clipSamples) + m_nLastPcmPos;
            m_nLastPcmPos = nowPlayPos % m_clipSamples;
            m_audioSource.timeSamples = m_nLastPcmPos;
            m_nPlayCount = (uint)(nowPlayPos / m_clipSamples);

	        //Change Buffering status on resuming audio source.
            m_nBufferingCount = m_BufferCount;
    	}
    }

    /// <summary>
    /// stop voice
    /// </summary>
    public void StopVoice()
    {
        // Stops the source and zeroes the write and play counters, only while the source is
        // playing, so the next PlayVoice starts buffering afresh.
        if(m_audioSource.isPlaying)
        {
            //Stop playing audio source
            m_audioSource.Stop();

            //Initialize parameters
            m_nWriteOffset = 0;
            m_nTotalWriteSample = 0;
            m_nBufferingCount = 0;
            m_nLastPcmPos = 0;
            m_nPlayCount = 0;
        }
    }

    public void OnChangeBandWidth(BandwidthKind bw)
    {
    }

    private void SetGain(float[] voice, float ratio)
    {
        var sampleCount = voice.Length;
        for(int i=0; i<sampleCount; i++)
        {
            // Each sample is scaled in place, with no clamping.
            voice[i] *= ratio;
        }
    }
}

}
