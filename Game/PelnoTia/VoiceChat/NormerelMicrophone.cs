/*
 * Captures microphone audio into a looping clip, cuts it into fixed-size frames, optionally gates
 * them with a level-based voice detector, resamples when the device rate differs from the codec
 * rate, then encodes each frame and hands it to onSendRPC with a five-element header. StartCapture
 * builds the encoder, ring buffers and clip from OpusCodecProp and FrameSizeMsProp, so those must
 * be set before it runs. Update polls the recording position each frame and feeds every whole
 * frame since the last read through VAD and DoProcessed. StopCapture releases the clip, buffer and
 * encoder, and Update then does nothing until StartCapture runs again.
 */
using UnityEngine;
using System;
using VoiceCore;

namespace PelnoTia.VoiceChat
{
    ////////////////////////////////////////////////////////////////
	/// <summary>
	/// NormerelEgine独自のマイクデバイスクラス<BR/>
	/// このクラスで行えること：<BR/>
	///   ・マイクデバイスの取得<BR/>
	///   ・マイク録音のON/OFF<BR/>
	///   ・マイクからの信号を、Opusコーデックでエンコードし送信する。<BR/>
	/// 本クラスを利用する場合、マイクからの音声入力を前提としています。
	/// </summary>
	////////////////////////////////////////////////////////////////
	public sealed class NormerelMicrophone : VoiceBehaviourBase
	{
		// オプション用コールバック
		public BeginEncodeHandler onBeginEncode = (channels, samplingRate) => { return true; };
		/// <summary>
		/// The default handlers return true or do nothing, so encoding and sending go ahead
		/// unchanged when no caller assigns one; a begin or pre-encode handler that returns false
		/// drops the current frame before it is encoded.
		/// </summary>
		public PreEncodeHandler onPreEncode = (voice, channels, samplingRate) => { return true; };
		public EndEncodeHandler onEndEncode = () => { return; };
		public SendRpcHandler onSendRPC = (debugMode, header, voice) => { return; };
		public delegate bool BeginEncodeHandler(int channels, int samplingRate);
		public delegate bool PreEncodeHandler(float[] voice, int channels, int samplingRate);
		public delegate void EndEncodeHandler();
		public delegate void SendRpcHandler(bool debugMode, object[] header, byte[] voice);
        /// <summary>
        /// Sent as the first header element of every packet.
        /// </summary>
        public uint Version { get; set; }

		
		// Encoder
		private OpusEncoder m_encoder;
		
		private readonly string m_defDeviceName;
		private string m_deviceName;
		private AudioClipBuffer m_audioClip;

		// Capture にはリングバッファを使用する
		private RingBuffer<float> m_RingBuf;
		/// <summary>
		/// Created only when the device rate differs from SampleRate; its slots receive resampled
		/// frames of the encoder's FrameValues size.
		/// </summary>
		private RingBuffer<float> m_ConvertRingBuf;
		// デバイスによって取得できる周波数帯域
		private Int32 m_minFreq;
		/// <summary>
		/// When both are 0, StartCapture skips clamping and captures at the requested rate.
		/// </summary>
		private Int32 m_maxFreq;
		// キャプチャする周波数帯域
		private Int32 m_captureSamplingRate;
		// (Channel x Frame Size)
		private Int32 m_captureFrameSizeWithChannel;
		// Frame Size (Only one channel)
		private Int32 m_frameSize;
		// 前回処理を開始したオーディオバッファの位置（サンプル単位）   
		private Int32 m_oldOffsetPos;	// Only one channel
		/// <summary>
		/// Incremented before each send, so the first packet carries 1; neither StartCapture nor
		/// StopCapture resets it, so numbering continues across restarts.
		/// </summary>
		private UInt64 m_indexOfSequence;
		private Int32 m_detectCountMax;
		/// <summary>
		/// Run of consecutive below-threshold samples seen by VAD, carried from frame to frame; its
		/// limit m_detectCountMax stays 0 until SetDetectCountMax is called.
		/// </summary>
		private Int32 m_detectCount;
		private Boolean m_isVoiceDetected;
		/// <summary>
		/// Set by StopCapture and cleared by StartCapture; while it is set, IsCapture asks the
		/// device on every read instead of caching a true result.
		/// </summary>
		private Boolean m_bStopCapture;
		/// <summary>
		/// Cached once the device is seen recording and kept true until StopCapture or StartCapture
		/// clears it, so later IsCapture reads skip the device query.
		/// </summary>
		private Boolean m_bIsCapture;
		/// <summary>
		/// キャプチャするデバイスを変更する
		/// </summary>
		/// <param name="name">キャプチャに使用するデバイスの名前</param>
		public void ChangeInputDeviceName(String name)
		{
			StopCapture();// 停止させておかないとStartCapture()しても新しいデバイスを使わない
			m_deviceName = name;
			StartCapture();
		}
		/// <summary>
		/// キャプチャ中ならtrue
		/// </summary>
		public Boolean IsCapture
		{
			get
			{
				if (!m_bIsCapture)
				{
					if (!m_bStopCapture)
					{
						m_bIsCapture = Microphone.IsRecording(m_deviceName);
						return m_bIsCapture;
					}
					else
					{
						return Microphone.IsRecording(m_deviceName);
					}
				}
				else
				{
					return true;
				}
			}
		}

        public CodecSettings OpusCodecProp { get; set; }
        public FrameDuration FrameSizeMsProp { get; set; }
		public Boolean VoiceActivityDetectorProp { get; set; }
        public int TalkingThreshold { get; set; }
		public Boolean DebugModeProp { get; set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public NormerelMicrophone()
		{
			// 初期化
			m_deviceName = m_defDeviceName;
		}
		/// <summary>
		/// キャプチャを開始する<BR/>
		/// </summary>
		public Boolean StartCapture()
		{
			// Refusing while IsCapture is true means a second call without StopCapture leaves the
			// running capture as it is.
			if (!isDeviceExist() || IsCapture) {
				// デバイスが見つからない、またはキャプチャ中のため開始できません
				return false;
			}
			// パラメータを保存する

            Channels = OpusCodecProp.Channels;
            SampleRate = OpusCodecProp.SampleRate;
            // FrameSize receives the codec's BitDepth value.
            FrameSize = OpusCodecProp.BitDepth;
            Bitrate = OpusCodecProp.Bitrate;
			// Starts as the codec rate and is clamped to the device range below; for example, a
			// request of 48000 with device caps of 8000 to 44100 gives 44100, which later switches
			// resampling on.
			m_captureSamplingRate = SampleRate;
			m_bIsCapture = false;
			m_bStopCapture = false;
			Int32 bandWidth = (Int32) OpusCodecProp.BandWidth;
			
            Microphone.GetDeviceCaps(m_deviceName, out m_minFreq, out m_maxFreq);

			if (m_minFreq != 0 || m_maxFreq != 0)
			{
				m_captureSamplingRate = Mathf.Clamp(m_captureSamplingRate, m_minFreq, m_maxFreq);
			}
			
            m_encoder = new OpusEncoder();
			if (m_encoder == null)
			{
                Debug.LogError(Private.PrivateClass.Text01());
				return false;
			}
			// The encoder receives both the codec rate and the capture rate, and the
			// CaptureFrameValues, FrameValues and CaptureFrameSamples values read below depend on
			// this call.
			Boolean ret = m_encoder.Configure(Channels, SampleRate, FrameSize, Bitrate, bandWidth, (Int32) FrameSizeMsProp, m_captureSamplingRate);
			if (!ret)
			{
				Debug.LogError( Private.PrivateClass.Text02() );
				return false;
			}

			// Each ring slot is sized to the encoder's CaptureFrameValues and rotates through 10 slots, so
			// a buffer handed out by NextBuffer is reused ten calls later.
			Int32 numBuffSamples = m_encoder.CaptureFrameValues;
			m_RingBuf = new RingBuffer<float>(numBuffSamples, 10);
			
            if (m_RingBuf == null)
			{
				return false;
			}

            if (SampleRate != m_captureSamplingRate)
			{
				int numConvertSamples = m_encoder.FrameValues;
				m_ConvertRingBuf = new RingBuffer<float>(numConvertSamples, 10);
			}

			// Frame length in per-channel samples; Update compares it with Microphone.GetPosition,
			// which also counts per channel.
			m_frameSize = m_encoder.CaptureFrameSamples;
			m_oldOffsetPos = 0;

			m_audioClip = new AudioClipBuffer();
			if( m_audioClip == null )
			{
                Debug.LogError(Private.PrivateClass.Text03());
                return false;
			}
			// Looping five-second clip, so its length is 5 times the capture rate in per-channel
			// samples, for example 240000 at 48000 Hz; Update handles the write position wrapping
			// back to 0.
			m_audioClip.Clip = Microphone.Start( m_deviceName, true, 5, m_captureSamplingRate );
			
            if (m_audioClip.Clip == null)
			{
                Debug.LogError(Private.PrivateClass.Text04());
				return false;
			}
			
            // The clip can come back with a different channel count than requested; recording is
            // stopped, and the encoder, ring buffer, optional convert buffer and frame size are
            // rebuilt for the clip's channels before recording restarts.
            if(Channels != m_audioClip.Channels)
			{
				Debug.Log( Private.PrivateClass.Text05() );
				Microphone.End( m_deviceName );
				Channels = m_audioClip.Channels;
				
                m_encoder.Reset();
				m_RingBuf.Dispose();

				ret = m_encoder.Configure( Channels, SampleRate, FrameSize, Bitrate, bandWidth, (Int32) FrameSizeMsProp, m_captureSamplingRate );
				if (!ret)
				{
                    Debug.LogError(Private.PrivateClass.Text02());
					return false;
				}
				
                numBuffSamples = m_encoder.CaptureFrameValues;
				m_RingBuf = new RingBuffer<float>(numBuffSamples, 10);
				
                if (m_RingBuf == null)
				{
					return false;
				}
							
                if( SampleRate != m_captureSamplingRate )
				{
					Int32 numConvertSamples = m_encoder.FrameValues;
					m_ConvertRingBuf = new RingBuffer<float>( numConvertSamples, 10 );
				}
				
                m_frameSize = m_encoder.CaptureFrameSamples;

				m_audioClip.Clip = Microphone.Start( m_deviceName, true, 5, m_captureSamplingRate );
				
                if (m_audioClip.Clip == null)
				{
                    Debug.LogError(Private.PrivateClass.Text04());
					return false;
				}
                return true;
            }
            else
            {
                Debug.Log(Private.PrivateClass.Text06());
            }

			return true;
		}
		/// <summary>
		/// キャプチャを停止する<BR/>
		/// </summary>
		public void StopCapture()
		{
			// The device is stopped only while it is recording, but the clip, buffer and encoder
			// are released either way, so a call while idle only clears state.
			if (IsCapture)
			{
				Microphone.End(m_deviceName);
			}
			
            if (m_audioClip != null)
			{
				m_audioClip.Dispose();
			}
			
            if (m_RingBuf != null)
			{
				m_RingBuf.Dispose();
			}
			
            if (m_encoder != null)
			{
				m_encoder.Reset();
			}
			
            m_RingBuf = null;
			m_audioClip = null;
			m_encoder = null;
			m_bIsCapture = false;
			// Turns off IsCapture's caching so the next StartCapture checks the device directly.
			m_bStopCapture = true;
            Debug.Log( Private.PrivateClass.Text07() );
		}
		/// <summary>
		/// Captureデバイスが取得できたらtrue
		/// </summary>
		private Boolean isDeviceExist()
		{
			return (Microphone.devices.Length > 0);
		}
		/// <summary>
		/// 音声処理を行う
		/// </summary>
		private Boolean DoProcessed(float[] voice)
		{
			// Rejects empty frames and calls made after StopCapture has cleared the encoder or
			// clip.
			if (voice.Length == 0 || m_encoder == null || m_audioClip == null)
			{
				Debug.LogError( Private.PrivateClass.Text08() );
				return false;
			}
			
            if (!onBeginEncode(Channels, m_captureSamplingRate))
			{
				return false;
			}
			
            // Resamples into the next convert-ring slot; if Resample returns null, the original
            // capture-rate frame is encoded instead.
            if(SampleRate != m_captureSamplingRate)
			{
                float[] dstSamples = m_ConvertRingBuf.NextBuffer();
				float[] resampled = AudioResampler.Resample( voice, m_captureSamplingRate, dstSamples, SampleRate );
				if (resampled != null)
				{
					voice = resampled;
				}
			}

            if (!onPreEncode(voice, Channels, SampleRate))
			{
				return false;
			}

			Int32 encodedLength = 0;
			Byte[] encoded = m_encoder.Encode( voice, out encodedLength );
			if (encoded == null || encodedLength == 0)
			{
				return false;
			}
			
            onEndEncode();

			// Only the first encodedLength bytes are copied, so the sent packet has exactly the
			// encoded size even when the encoder's array is longer.
			Byte[] packet = new Byte[ encodedLength ];
			Buffer.BlockCopy( encoded, 0, packet, 0, encodedLength );
			
			m_indexOfSequence++;
			Int64 timeStamp = UnixTime.ToUnixTime( DateTime.Now );

			// Header order is Version, sequence, Unix timestamp, SampleRate, Channels; SampleRate
			// is the codec rate, not the capture rate, because any resampling has already
			// happened.
			object[] args = new object[5];
			args[0] = Version;
			args[1] = m_indexOfSequence;
			args[2] = timeStamp;
			args[3] = SampleRate;
			args[4] = Channels;

			onSendRPC(DebugModeProp, args, packet);

			return true;
		}
		
        /// <summary>
        /// ネットワークの帯域を変更したときに呼ばれるコールバック
        /// </summary>
        public void OnChangeBandWidth(BandwidthKind bw)
        {

        }

        public void Awake()
        {
        }

        // Use this for initialization
        public void Start()
        {
        }

		/// <summary>
		/// Update is called once per frame<BR/>
		/// 現在のバッファの取得位置を監視し、前回の処理から独自設定のFrameSizeより多いバッファが格納
		/// されていたら音声信号の処理を行う
		/// </summary>
		public void Update()
		{
			if (!IsCapture || m_encoder == null || m_audioClip == null)
			{
				return;
			}
			
            // Rebuilds a missing ring buffer from the encoder's frame size with 10 slots.
            if (m_RingBuf == null)
			{
				int numBuffSamples = m_encoder.CaptureFrameValues;
				m_RingBuf = new RingBuffer<float>(numBuffSamples, 10);
				
                if (m_RingBuf == null)
				{
					return;
				}
			}
			
			Int32 offSetPos = Microphone.GetPosition( m_deviceName );
			// Linear case, where the position is at least one frame ahead without wrapping.
			// Example with a frame of 960: old 0 and position 2000 read frames at 0 and 960 and
			// leave old at 1920.
			if (offSetPos >= m_oldOffsetPos + m_frameSize)
			{
				// Offsetが進んでいた場合
				while (offSetPos >= m_oldOffsetPos + m_frameSize)
				{
                    // Each frame gets the next of 10 ring slots, so a slot passed to DoProcessed
                    // is overwritten ten frames later.
                    float[] data = m_RingBuf.NextBuffer();
					if ( m_audioClip.ReadData( data, m_oldOffsetPos ) )
					{
						if (VoiceActivityDetectorProp)
						{
							if (VAD(data))
							{
								DoProcessed( data );
							}
						}
						else
						{
							DoProcessed(data);
						}
					}
					// Advances even when ReadData fails, so a failed read skips that frame instead
					// of stalling the loop.
					m_oldOffsetPos += m_frameSize;
				}
			}
			else if (m_oldOffsetPos > offSetPos)
			{
                Int32 ClipSize = m_audioClip.Samples;
				Int32 sampleCount = ClipSize - m_oldOffsetPos + offSetPos;
				while (sampleCount >= m_frameSize)
				{
					float[] data = m_RingBuf.NextBuffer();
					if ( m_audioClip.ReadData( data, m_oldOffsetPos ) )
					{
						Int32 oldPos = m_oldOffsetPos + m_frameSize;
						if (oldPos >= ClipSize)
						{
							oldPos -= ClipSize;
						}
						Int32 remain = offSetPos - oldPos;
						
                        if (VoiceActivityDetectorProp)
						{
							if (VAD(data))
							{
								DoProcessed( data );
							}
						}
						else
						{
							DoProcessed(data);
						}
						
                        m_oldOffsetPos = oldPos;
						sampleCount = remain;
					}
					else
					{
						// After a failed read the position still advances one frame and wraps at
						// the clip end; the pending count is then measured directly, and it is
						// negative while old is still ahead of the position, which ends the loop.
						m_oldOffsetPos += m_frameSize;
						if (m_oldOffsetPos >= ClipSize)
						{
							m_oldOffsetPos -= ClipSize;
						}
						sampleCount = offSetPos - m_oldOffsetPos;
					}
				}
			}
		}
		/// <summary>
		/// 音声区間を検出する
		/// </summary>
		private Boolean VAD(float[] voice)
		{
			for (Int32 i = 0; i < voice.Length; i++)
			{
				// Each sample is turned into decibels as 20 times log10 of its value and compared
				// with TalkingThreshold; for example, a sample of 0.1 gives -20.
				float value = Mathf.Log10(voice[i]) * 20.0f;
				if (value > TalkingThreshold)
				{
					m_detectCount = 0;
					m_isVoiceDetected = true;
				}
				else
				{
					m_detectCount++;
				}
			}
			
            // Detection turns off only after more quiet samples in a row than m_detectCountMax, so
            // frames keep passing for a while after the level falls below the threshold; one loud
            // sample resets the run.
            if (m_detectCount > m_detectCountMax)
			{
				m_isVoiceDetected = false;
			}
			
            return m_isVoiceDetected;
		}
		/// <summary>
		/// 無音と判定するまでのサンプル数を設定する
		/// </summary>
		public void SetDetectCountMax(Int32 samplingRate, Int32 channels, Int32 bufferCount)
		{
            Int32 msSec = (Int32) FrameSizeMsProp;
			// Turns a number of frames into a sample count; for example, 20 ms frames, bufferCount
			// 5, 48000 Hz and 2 channels give 20*5*48000*2/1000 = 9600.
			m_detectCountMax = msSec * bufferCount * samplingRate * channels / 1000;
		}
	}
}
