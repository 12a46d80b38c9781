/*
 * Receives encoded voice packets for a networked object, decodes them through the attached
 * NormerelStreamingPlayer and plays them; on the owning client it also wires the
 * NormerelMicrophone's encode callbacks and capture. Awake finds both components, shares one
 * CodecSettings with them and copies the inspector settings across, and UpdateChatState switches
 * capture on or off whenever local ownership changes. Incoming packets enter through
 * PlaybackVoiceData and are either decoded and played at once or, when m_bUseScheduler is set,
 * queued for a worker thread. That thread (SchedulerProc) decodes into m_decodeQueue, which Update
 * drains on the main thread via Schedule. Unreliable packets carry a sequence index, and gaps in
 * it are filled with silent frames tracked by m_requireIndex.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using VoiceCore;
using Debug = UnityEngine.Debug;
using PelnoTia;
using PelnoTia.VoiceChat;
using Private;

namespace PelnoTia.VoiceChat
{
    public class NormerelVoiceBase : MonoBehaviour
    {
        /// <summary>
        /// A received packet exactly as it arrived, kept for the scheduler thread; Parameters has
        /// the same five-element layout that PlaybackVoiceData checks.
        /// </summary>
        private struct VoiceRequest
        {
            public object[] Parameters;
            public byte[] Voice;
            public bool Unreliable;
        }
        /// <summary>
        /// Decoded samples waiting in m_decodeQueue for the main thread, together with the format
        /// they were decoded at.
        /// </summary>
        private struct DecodedVoice
        {
            public float[] Samples;
            public int Channels;
            public int SamplingRate;
        }

        /// <summary>
        /// Read by the constructor before serialized inspector values are applied, and read again
        /// in Awake, where assigning it to the codec notifies the microphone and player if the
        /// value differs.
        /// </summary>
        public BandwidthKind m_bandWidth = BandwidthKind.WideBand;

        /// <summary>
        /// Cast to int and used as milliseconds when sizing the silent filler frame; it is also
        /// passed to both the microphone and the player.
        /// </summary>
        public FrameDuration m_FrameSizeMs = FrameDuration.FrameSize40ms;
        public bool m_Surround3D = false;
        public bool m_VoiceActivityDetector = false;
        public int m_TalkingThreshold = -30;
        public bool m_UnreliableMode = false;
        public bool m_DebugMode = false;
        protected NormerelMicrophone m_microphone = null;
        protected NormerelStreamingPlayer m_player = null;
        protected DateTime m_lastRecievedTime;
        protected IntervalTimer m_timer;
        /// <summary>
        /// Next sequence index expected on the unreliable path; zero means no packet has been
        /// accepted yet, so gap filling is skipped.
        /// </summary>
        protected ulong m_requireIndex = 0;

        /// <summary>
        /// Equals 4096; the microphone sends it, and it is compared for exact equality against the
        /// first RPC parameter of every received packet.
        /// </summary>
        private const uint version = (4 << 10);
        private readonly CodecSettings m_opusCodec;
        /// <summary>
        /// Zero-filled frame played once per missing packet; it is allocated on the first gap from
        /// that packet's sampling rate and then kept at that length.
        /// </summary>
        private float[] m_missingDecodeFrame;
        /// <summary>
        /// Chooses between two modes: decoding on a worker thread with playback in Update, or
        /// decoding and playing directly inside PlaybackVoiceData.
        /// </summary>
        private readonly bool m_bUseScheduler;

        /// <summary>
        /// Filled by PlaybackVoiceData and drained by SchedulerProc; every access locks the queue
        /// object itself, and m_decodeQueue is locked the same way between the worker and Update.
        /// </summary>
        Queue<VoiceRequest> m_voiceQueue = new Queue<VoiceRequest>();
        Queue<DecodedVoice> m_decodeQueue = new Queue<DecodedVoice>();
        private Thread m_scheduler;
        /// <summary>
        /// Reference amplitude for ConvertLinearToDb: an RMS of 0.1 maps to 0 dB.
        /// </summary>
        private float m_fReferance = 0.1f;
        /// <summary>
        /// Time.realtimeSinceStartup of the last packet that reached the lag check in
        /// PlaybackVoiceData; it is used to measure the gap before the next packet.
        /// </summary>
        private float m_fLastRecvTime = 0;
        /// <summary>
        /// Created per component so that the OpusApi constructor extends PATH before any native
        /// Opus call is made.
        /// </summary>
        private readonly PelnoTia.VoiceChat.Codec.Opus.OpusApi m_opusApi = new PelnoTia.VoiceChat.Codec.Opus.OpusApi();

        public NormerelVoiceBase()
        {
            // Starting as non-local means the first UpdateChatState call that sees local ownership
            // registers the encode handlers. The codec is built from the field-initialized
            // m_bandWidth, not yet from the inspector value.
            isLocalPlayer = false;
            // 初期帯域設定の生成と適用
            m_opusCodec = new CodecSettings(m_bandWidth);
        }

        // カスタム情報
        protected Hashtable customProperties { get; set; }

        protected bool isLocalPlayer { get; private set; }

        public bool isLocal
        {
            get
            {
                // False when no view is attached, so such an object behaves as a remote receiver.
                return !(normerelView == null) ? normerelView.isMine : false;
            }
        }

        // ローカルへの参照の更新
        public void UpdateChatState()
        {
            // Awake leaves m_microphone null when the microphone component is missing; nothing is
            // wired in that case.
            if (m_microphone == null)
            {
                return;
            }

            bool isLP = isLocal;
            // This only acts when ownership changes, so handlers are added or removed once per
            // transition and never doubled.
            if (isLocalPlayer != isLP)
            {
                isLocalPlayer = isLP;

                if (isLocalPlayer)
                {
                    m_microphone.onBeginEncode += OnBeginEncode;
                    m_microphone.onPreEncode += OnPreEncode;
                    m_microphone.onEndEncode += OnEndEncode;
                    
                    // If capture cannot start, the subscriptions are undone. isLocalPlayer stays
                    // true, so no retry happens until ownership changes again.
                    if(!m_microphone.StartCapture())
                    {
                        m_microphone.onBeginEncode -= OnBeginEncode;
                        m_microphone.onPreEncode -= OnPreEncode;
                        m_microphone.onEndEncode -= OnEndEncode;
                        m_microphone.StopCapture();
                    }
                }
                else
                {
                    m_microphone.onBeginEncode -= OnBeginEncode;
                    m_microphone.onPreEncode -= OnPreEncode;
                    m_microphone.onEndEncode -= OnEndEncode;
                    m_microphone.StopCapture();
                }
            }
        }

        // エンコードの各処理
        public virtual bool OnBeginEncode(int channels, int samplingRate)
        {
            // The default answer is local ownership at the moment of the call.
            return isLocal;
        }
        public virtual bool OnPreEncode(float[] voice, int channels, int samplingRate)
        {
            return true;
        }
        public virtual void OnEndEncode()
        {
        }

        // デコードの各処理
        public virtual bool OnBeginDecode(int channels, int samplingRate)
        {
            // Returning false stops the direct decode path before any decoding, though OnEndDecode
            // is still called on that path.
            return true;
        }
        /// <summary>
        /// Sees the decoded samples before playback; returning false drops the frame.
        /// </summary>
        public virtual bool OnPreDecode(float[] decodeVoice, int channels, int samplingRate)
        {
            return true;
        }
        public virtual void OnEndDecode()
        {
        }

        // RPC関数を呼ぶ場所はここだけ
        public virtual void OnSendVoice(bool debugMode, object[] header, byte[] voice)
        {
        }

        // プレイヤーを利用できるか？
        public bool isDecoderStarting
        {
            get
            {
                return !(m_player == null) ? m_player.isPlayerStarting : false;
            }
        }

        /// <summary>
        /// Only an exact match is accepted; both receive paths silently drop packets carrying any
        /// other version.
        /// </summary>
        protected internal bool IsValidVersion(uint cmpVersion)
        {
            if (version != cmpVersion)
            {
                return false;
            }
            return true;
        }

        // UDP送信のチェック
        protected internal bool IsUDP()
        {
            return m_UnreliableMode;
        }

        /// <summary>
        /// error is set to -1 only when no player exists. A null result with error 0 means either
        /// the player could not switch to the packet's rate or its Decode returned null.
        /// </summary>
        protected internal float[] VoiceDecoder(ulong index, int channels, int samplingRate, long sendEpochTime, byte[] voice, out int error)
        {
            error = 0;
            if (m_player == null)
            {
                error = -1;
                return null;
            }

            // サンプリングレート取得
            int playerSampling = m_player.DecodeSamplingRate;
            // A change of sampling rate between packets reconfigures the player before decoding.
            if (playerSampling != samplingRate)
            {
                bool bStartPlayer = m_player.SetSamplingRate(samplingRate);
                if (bStartPlayer == false)
                {
                    return null;
                }
            }

            return m_player.Decode(voice);
        }

        protected internal bool PlayVoice(float[] voice)
        {
            if (m_player == null)
            {
                return false;
            }
            return m_player.PlayVoice(voice);
        }

        /// <summary>
        /// Decodes and plays immediately. It returns false for a failed decode or an OnPreDecode
        /// veto, but returns true even when PlayVoice fails, which is only logged.
        /// </summary>
        private bool PlaybackVoice_ForReliable(
            ulong indexOfSequence, int channels, int samplingRate, long sendEpochTime, byte[] voice)
        {
            // デコーダ取得
            int error = 0;
            float[] dVoice = VoiceDecoder(indexOfSequence, channels, samplingRate, sendEpochTime, voice, out error);
            if (dVoice == null && error == -1)
            {
                // エリアルを取得できていない
                Debug.LogError(PrivateClass.Text16());
                return false;
            }
            if (dVoice == null)
            {
                // The packet failed to decode (Decode logged it): skip it.
                return false;
            }

            // デコード後処理
            if (!OnPreDecode(dVoice, channels, samplingRate))
            {
                return false;
            }

            // エリアルに再生
            bool bRet = PlayVoice(dVoice);
            if (!bRet)
            {
                // エリアルに再生できなかった
                Debug.LogError(PrivateClass.Text17());
            }
            return true;
        }

        /// <summary>
        /// Called from the scheduler paths: decodes the packet and queues the result for Update
        /// instead of playing it.
        /// </summary>
        private bool PlaybackVoice_ForDecode(ulong indexOfSequence, int channels, int samplingRate, long sendEpochTime, byte[] voice)
        {
            // デコーダ取得
            int error = 0;
            float[] dVoice = VoiceDecoder(indexOfSequence, channels, samplingRate, sendEpochTime, voice, out error);
            if (dVoice == null && error == -1)
            {
                // エリアルを取得できていない
                Debug.LogError(PrivateClass.Text16());
                return false;
            }
            if (dVoice == null)
            {
                // The packet failed to decode or the player could not switch rate: skip it.
                return false;
            }

            // デコードデータをキューに積む
            lock (m_decodeQueue)
            {
                // Copied into a fresh array so the queued frame does not share storage with the
                // array returned by the player's Decode. BlockCopy counts bytes, so 640 samples
                // are 2560 bytes.
                float[] decodeVoice = new float[dVoice.Length];
                Buffer.BlockCopy(dVoice, 0, decodeVoice, 0, dVoice.Length * Marshal.SizeOf(typeof(float)));
                m_decodeQueue.Enqueue(new DecodedVoice { Samples = decodeVoice, Channels = channels, SamplingRate = samplingRate });
            }
            return true;
        }

        // 欠落パケットの補完処理
        private bool ScheduledPlaybackVoice_ForUnreliable(
            ulong indexOfSequence, int channels, int samplingRate, long sendEpochTime, byte[] voice)
        {
            // 欠落パケットがないか見てみる
            if (m_requireIndex != 0 && m_requireIndex != indexOfSequence)
            {
                // 欠落データの作成
                if (m_missingDecodeFrame == null)
                {
                    // Gives the length in samples of one frame: at 16000 Hz with a frame value of
                    // 40 this is 16000 × 40 / 1000 = 640.
                    int fsms = (int)m_FrameSizeMs;
                    int length = (samplingRate * fsms) / 1000;
                    m_missingDecodeFrame = new float[length];
                }

                // An index below the expected one is late or repeated; it is dropped and
                // m_requireIndex is left unchanged.
                if(m_requireIndex > indexOfSequence)
                {
                    // 受信インデックス番号が逆転
                    return false;
                }

                // 欠落分を再生
                int missingCount = (int)(indexOfSequence - m_requireIndex);
                // Example: with 5 expected and 8 received, three silent frames stand in for 5, 6
                // and 7. The count is capped at the player's GetCountOfTotalFrameSample, so a long
                // gap cannot add more filler than that.
                if (m_player.GetCountOfTotalFrameSample() < missingCount)
                {
                    missingCount = m_player.GetCountOfTotalFrameSample();
                }

                // Silent frames go straight to the player from this thread, while the packet
                // itself goes through the decode queue below. The expected index then moves past
                // this packet even if its decode fails.
                for (int i = 0; i < missingCount; i++)
                {
                    // エリアルに再生
                    bool bRet = PlayVoice(m_missingDecodeFrame);
                    if (!bRet)
                    {
                        // エリアルに再生できなかった
                        Debug.LogError(PrivateClass.Text17());
                    }
                }
            }

            // リクエストインデックスを次に再生すべきインデックスへ変更
            m_requireIndex = indexOfSequence + 1;

            // デコードキューへのデータ保存
            return PlaybackVoice_ForDecode(indexOfSequence, channels, samplingRate, sendEpochTime, voice);
        }

        // 欠落パケットの補完処理
        private bool PlaybackVoice_ForUnreliable(
            ulong indexOfSequence, int channels, int samplingRate, long sendEpochTime, byte[] voice)
        {
            // 欠落パケットがないか見てみる
            if (m_requireIndex != 0 && m_requireIndex != indexOfSequence)
            {
                // 欠落データの作成
                if (m_missingDecodeFrame == null)
                {
                    // Gap handling matches ScheduledPlaybackVoice_ForUnreliable, except that the
                    // packet is then decoded and played at once through PlaybackVoice_ForReliable.
                    int fsms = (int)m_FrameSizeMs;
                    int length = (samplingRate * fsms) / 1000;
                    m_missingDecodeFrame = new float[length];
                }

                if (m_requireIndex > indexOfSequence)
                {
                    // 受信インデックス番号が逆転
                    return false;
                }

                // 欠落分を再生
                int missingCount = (int)(indexOfSequence - m_requireIndex);
                if (m_player.GetCountOfTotalFrameSample() < missingCount)
                {
                    missingCount = m_player.GetCountOfTotalFrameSample();
                }

                for (int i = 0; i < missingCount; ++i)
                {
                    // エリアルに再生
                    bool bRet = PlayVoice(m_missingDecodeFrame);
                    if (!bRet)
                    {
                        // エリアルに再生できなかった
                        Debug.LogError(PrivateClass.Text17());
                    }
                }
            }

            // リクエストインデックスを次に再生すべきインデックスへ変更
            m_requireIndex = indexOfSequence + 1;

            // デコード・再生
            return PlaybackVoice_ForReliable(indexOfSequence, channels, samplingRate, sendEpochTime, voice);
        }

        #region 受信データの取得
        /// <summary>
        /// Entry point for a received voice RPC. parameters must hold exactly five boxed values, in
        /// this order and of these types: uint version, ulong sequence index, long send epoch time,
        /// int sampling rate, int channels. Unboxing any of them as a different type throws
        /// InvalidCastException.
        /// </summary>
        public void PlaybackVoiceData(object[] parameters, byte[] voice, bool unreliable = false)
        {
            // 他クライアントのみ受信
            if (isLocal && !m_DebugMode)
            {
                // The owner normally ignores its own voice; m_DebugMode lets it hear itself.
                return;
            }

            // プレイヤーが有効か調べる
            // （プレイヤー側のパラメータ設定の関係上遅延補正が効かないのでプレイヤー有効化前は無視）
            if (!isDecoderStarting)
            {
                return;
            }

            // パラメータが足りない場合もここでは弾く
            if ((parameters.Length == 0) || (parameters.Length != 5))
            {
                return;
            }

            // 圧縮した音声がなかった場合はすぐに戻す
            if (voice == null || voice.Length == 0)
            {
                return;
            }

            // 受信から現在までの経過時間が一定以上の場合には音声を破棄
            float timelag = (Time.realtimeSinceStartup - m_fLastRecvTime) * 1000.0f;
            // Example: with m_AllowLagMs at 200 and 350 ms since the last packet, this packet is
            // discarded while the player is running. Both branches set the expected index to this
            // packet's index plus one. Resetting the receive time means only the first packet
            // after a gap is dropped.
            if (m_player.isPlaying && (m_player.m_AllowLagMs < timelag))
            {
                ulong indexOfSequence = (ulong)parameters[1];
                m_requireIndex = (indexOfSequence != m_requireIndex) ? (indexOfSequence + 1) : m_requireIndex + 1;
                m_fLastRecvTime = Time.realtimeSinceStartup;
                return;
            }

            // The finally block records the receive time on every exit, including early returns
            // and exceptions. The timer update below is reached only when the packet was queued,
            // or decoded through without a veto.
            try
            {
                // RPC引数情報の取り出し
                if (m_bUseScheduler)
                {
                    // The scheduler thread does the unboxing, version check and decoding later;
                    // nothing here looks inside the packet.
                    SetVoiceQueue(parameters, voice, unreliable);
                    m_fLastRecvTime = Time.realtimeSinceStartup;
                }
                else
                {
                    uint receivedVersion = (uint)parameters[0];
                    ulong indexOfSequence = (ulong)parameters[1];
                    long sendEpochTime = (long)parameters[2];
                    int samplingRate = (int)parameters[3];
                    int channels = (int)parameters[4];
                    if (!IsValidVersion(receivedVersion))
                    {
                        return;
                    }
                    // Every exit after OnBeginDecode calls OnEndDecode exactly once, whether
                    // decoding succeeds or not.
                    if (!OnBeginDecode(channels, samplingRate))
                    {
                        OnEndDecode();
                        return;
                    }
                    if (unreliable)
                    {
                        // RPC (Unreliable/Rx)
                        if (!PlaybackVoice_ForUnreliable(indexOfSequence, channels, samplingRate, sendEpochTime, voice))
                        {
                            OnEndDecode();
                            return;
                        }
                    }
                    else
                    {
                        // RPC (Reliable/Rx)
                        if (!PlaybackVoice_ForReliable(indexOfSequence, channels, samplingRate, sendEpochTime, voice))
                        {
                            OnEndDecode();
                            return;
                        }
                    }
                    OnEndDecode();
                }
            }
            finally
            {
                m_fLastRecvTime = Time.realtimeSinceStartup;
            }

            // 音声受信記録の最終取得時刻を保存
            m_lastRecievedTime = DateTime.Now;
            // Each accepted packet hands the current time to the timer and enables it; OnTimer is
            // registered as its callback.
            m_timer.SetStartTime(m_lastRecievedTime);
            m_timer.SetEnabled(true);
        }
        #endregion

        #region ボイスのポーズ
        // 一時停止
        public void PauseVoice()
        {
            if (m_player != null)
            {
                m_player.PauseVoice();
            }
        }
        // 停止
        public void StopVoice()
        {
            if (m_player != null)
            {
                m_player.StopVoice();
            }
        }
        #endregion

        #region Timerコールバック
        public virtual void OnTimer(object param)
        {

        }
        #endregion ~Timerコールバック

        // Linearの値をdBに変換する。
        public bool ConvertLinearToDb(float[] voice, ref float fVolume)
        {
            // An empty buffer returns false and leaves fVolume unchanged.
            if (voice.Length == 0)
            {
                return false;
            }

            // Linear値の算出
            float total = 0.0f;
            int count;
            for (count = 0; count < voice.Length; ++count)
            {
                total += voice[count] * voice[count];
            }

            // Linear値の平均値
            float rms = Mathf.Sqrt(total / voice.Length);

            // dB変換
            fVolume = 20.0f * Mathf.Log10(rms / m_fReferance);
            // Example: an RMS of 0.01 gives 20 × log10(0.01 / 0.1) = -20 dB. Pure silence gives
            // log10(0), which is negative infinity, and this floor turns it into -160.
            if (fVolume < -160)
            {
                fVolume = -160;
            }
            return true;
        }
        public float CalcReferance(float value, float from_1, float to_1, float from_2, float to_2)
        {
            // Linearly remaps value from the range from_1..to_1 onto from_2..to_2 without
            // clamping: 0.5 from 0..1 onto -60..0 gives -30. When from_1 equals to_1 the float
            // division yields infinity or NaN.
            return ((value - from_1) / (to_1 - from_1)) * (to_2 - from_2) + from_2;
        }

        #region 遅延なし時のスケジューラ処理
        // スケジューラの処理
        public void SchedulerProc()
        {
            // Runs on the thread created in Start and has no exit; when the queue is empty it
            // yields and polls again.
            for (; ; )
            {
                object[] parameters = null;
                byte[] voice = null;
                bool unreliable = false;
                lock (m_voiceQueue)
                {
                    // データの数を把握
                    if (m_voiceQueue.Count == 0)
                    {
                        Thread.Sleep(0);
                        continue;
                    }

                    // データの取得
                    VoiceRequest request = m_voiceQueue.Dequeue();
                    parameters = request.Parameters;
                    voice = request.Voice;
                    unreliable = request.Unreliable;
                }

                // Unlike the direct path, OnBeginDecode and OnEndDecode are not called here;
                // Schedule calls them on the main thread when the frame is played.
                if (parameters != null && voice != null)
                {
                    // RPC引数情報の取り出し
                    uint receivedVersion = (uint)parameters[0];
                    ulong indexOfSequence = (ulong)parameters[1];
                    long sendEpochTime = (long)parameters[2];
                    int samplingRate = (int)parameters[3];
                    int channels = (int)parameters[4];

                    if (!IsValidVersion(receivedVersion))
                    {
                        continue;
                    }

                    if (unreliable)
                    {
                        // 欠落分のバッファ処理
                        if (!ScheduledPlaybackVoice_ForUnreliable(indexOfSequence, channels, samplingRate, sendEpochTime, voice))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // デコード
                        if (!PlaybackVoice_ForDecode(indexOfSequence, channels, samplingRate, sendEpochTime, voice))
                        {
                            continue;
                        }
                    }
                }
            }
        }

        private void SetVoiceQueue(object[] parameters, byte[] voice, bool unreliable)
        {
            lock (m_voiceQueue)
            {
                m_voiceQueue.Enqueue(new VoiceRequest { Parameters = parameters, Voice = voice, Unreliable = unreliable });
            }
        }

        /// <summary>
        /// Drains the whole queue under a single lock and returns an empty array, not null, when
        /// nothing is waiting.
        /// </summary>
        private DecodedVoice[] GetVoiceData()
        {
            DecodedVoice[] datas = null;
            lock (m_decodeQueue)
            {
                int count = m_decodeQueue.Count;
                datas = new DecodedVoice[count];
                for (int index = 0; index < count; ++index)
                {
                    datas[index] = m_decodeQueue.Dequeue();
                }
            }

            return datas;
        }

        private void Schedule()
        {
            DecodedVoice[] voiceDatas = GetVoiceData();
            if (voiceDatas == null)
            {
                return;
            }

            // A false from OnBeginDecode or OnPreDecode skips that frame; OnEndDecode follows only
            // frames that reached PlayVoice.
            for (int index = 0; index < voiceDatas.Length; ++index)
            {
                if (!OnBeginDecode(voiceDatas[index].Channels, voiceDatas[index].SamplingRate))
                {
                    continue;
                }
                if (!OnPreDecode(voiceDatas[index].Samples, voiceDatas[index].Channels, voiceDatas[index].SamplingRate))
                {
                    continue;
                }

                bool bRet = PlayVoice(voiceDatas[index].Samples);
                if (!bRet)
                {
                    // エリアルに再生できなかった
                    Debug.LogError(PrivateClass.Text17());
                }
                OnEndDecode();
            }
          }
        #endregion

        #region MonoBehaviourコールバック
        public virtual void Awake()
        {
            // Each failed lookup logs an error and returns early, leaving the remaining wiring and
            // settings undone.
            if (m_opusApi == null)
            {
                Debug.LogError(PrivateClass.Text18());
                return;
            }

            m_microphone = GetComponent<NormerelMicrophone>();
            if (m_microphone == null)
            {
                Debug.LogError(PrivateClass.Text19());
                return;
            }
            m_player = GetComponent<NormerelStreamingPlayer>();
            if (m_player == null)
            {
                Debug.LogError(PrivateClass.Text20());
                return;
            }

            // Both components share this one CodecSettings instance, so each of them sees a
            // bandwidth change.
            m_microphone.OpusCodecProp = this.m_opusCodec;
            m_player.OpusCodecProp = this.m_opusCodec;

            m_microphone.onSendRPC += OnSendVoice;
            m_opusCodec.OnBandWidthChanged += m_microphone.OnChangeBandWidth;
            m_opusCodec.OnBandWidthChanged += m_player.OnChangeBandWidth;
            // Handlers are added first so that both components are told if the inspector band
            // differs from the one the constructor used; an equal value fires nothing.
            m_opusCodec.BandWidth = m_bandWidth;

            m_microphone.enabled = true;
            m_microphone.Version = version;
            m_microphone.FrameSizeMsProp = m_FrameSizeMs;
            m_microphone.VoiceActivityDetectorProp = this.m_VoiceActivityDetector;
            m_microphone.TalkingThreshold = this.m_TalkingThreshold;
            m_microphone.DebugModeProp = this.m_DebugMode;
            // The count is sized from the codec's current rate and channels, which depend on the
            // band set just above, and from the player's buffer count.
            m_microphone.SetDetectCountMax(m_opusCodec.SampleRate, m_opusCodec.Channels, m_player.BufferCount);

            // プレイヤー
            m_player.enabled = true;
            m_player.Surround3D = m_Surround3D;
            m_player.FrameSizeMsProp = m_FrameSizeMs;
            m_player.DebugModeProp = m_DebugMode;
        }

        public virtual void Start()
        {
            // タイマー生成
            m_timer = new IntervalTimer(DateTime.Now, 3000, false, null);
            // OnTimer is virtual, so subclasses receive the timer's callbacks by overriding it.
            m_timer.callback += OnTimer;

            if (m_bUseScheduler)
            {
                // Only scheduler mode starts the worker thread that feeds m_decodeQueue.
                m_scheduler = new Thread(SchedulerProc);
                m_scheduler.Start();
            }
        }

        public virtual void Update()
        {
            if(m_bUseScheduler)
            {
                // Plays, on the main thread, everything the worker has decoded since the previous
                // frame.
                Schedule();
            }
        }

        public virtual void OnDestroy()
        {
            // Only the owner ever subscribed to the microphone's encode events, so only the owner
            // unsubscribes and stops capture.
            if (isLocalPlayer)
            {
                if (m_microphone != null)
                {
                    m_microphone.onBeginEncode -= OnBeginEncode;
                    m_microphone.onPreEncode -= OnPreEncode;
                    m_microphone.onEndEncode -= OnEndEncode;
                    m_microphone.StopCapture();
                }
            }
        }
        #endregion ~MonoBehaviourコールバック
    }
}
