/*
 * Holds the shared codec parameters (mono, 16-bit, 32000 bit/s) and the current Opus bandwidth,
 * maps each bandwidth to its sampling rate and back, and announces bandwidth changes.
 * NormerelVoiceBase creates one instance, hands it to its microphone and player, and adds their
 * handlers to OnBandWidthChanged; assigning a different BandWidth then calls them in order. Both
 * constructors first install a shared no-op handler, so the delegate is never null right after
 * construction and later handlers chain onto it.
 */
using System.Collections.Generic;
using System.Linq;
using PelnoTia.VoiceChat;
using PelnoTia.VoiceChat.Codec.Opus;
using Private;

namespace VoiceCore
{
    public class CodecSettings
    {
        public delegate void BandWidthChanged(BandwidthKind bandWidth);

        private int m_channels;
        private int m_bitDepth;
        private int m_bitrate;
        private BandwidthKind m_bandWidth;
        /// <summary>
        /// The keys are five bands with distinct rates, so a lookup in either direction finds at
        /// most one entry.
        /// </summary>
        private readonly Dictionary<BandwidthKind, int> m_sampleRates;
        public CodecSettings.BandWidthChanged OnBandWidthChanged;
        /// <summary>
        /// A single static no-op delegate shared by all instances, created by whichever constructor
        /// runs first.
        /// </summary>
        private static CodecSettings.BandWidthChanged s_defaultHandler;

        #region コンストラクタ
        public CodecSettings() // コンストラクタ
        {
            // モノラル
            m_channels = 1;
            // ビット深度
            m_bitDepth = 16;
            // ビットレート
            m_bitrate = 32000;
            m_bandWidth = BandwidthKind.FullBand;
            // 帯域に対するサンプリングレートの辞書
            Dictionary<BandwidthKind, int> sampleRates = new Dictionary<BandwidthKind, int>();
            sampleRates.Add(BandwidthKind.FullBand, 48000);
            sampleRates.Add(BandwidthKind.SuperWideBand, 24000);
            sampleRates.Add(BandwidthKind.WideBand, 16000);
            sampleRates.Add(BandwidthKind.MediumBand, 12000);
            sampleRates.Add(BandwidthKind.NarrowBand, 8000);
            this.m_sampleRates = sampleRates;
            // 帯域変更時のコールバック関数を確保
            if (s_defaultHandler == null)
            {
                s_defaultHandler = new BandWidthChanged(IgnoreBandWidthChange);
            }
            OnBandWidthChanged = s_defaultHandler;
            // デフォルトの帯域を設定
            m_bandWidth = BandwidthKind.FullBand;
        }

        /// <summary>
        /// Identical to the parameterless constructor except that the band comes from nBand; no
        /// change event fires for this initial value.
        /// </summary>
        public CodecSettings(BandwidthKind nBand)
        {
            // モノラル
            m_channels = 1;
            // ビット深度
            m_bitDepth = 16;
            // ビットレート
            m_bitrate = 32000;
            m_bandWidth = BandwidthKind.FullBand;
            // 帯域に対するサンプリングレートの辞書
            Dictionary<BandwidthKind, int> sampleRates = new Dictionary<BandwidthKind, int>();
            sampleRates.Add(BandwidthKind.FullBand, 48000);
            sampleRates.Add(BandwidthKind.SuperWideBand, 24000);
            sampleRates.Add(BandwidthKind.WideBand, 16000);
            sampleRates.Add(BandwidthKind.MediumBand, 12000);
            sampleRates.Add(BandwidthKind.NarrowBand, 8000);
            this.m_sampleRates = sampleRates;
            // 帯域変更時のコールバック関数を確保
            if (s_defaultHandler == null)
            {
                s_defaultHandler = new BandWidthChanged(IgnoreBandWidthChange);
            }
            OnBandWidthChanged = s_defaultHandler;
            // 帯域を設定
            m_bandWidth = nBand;
        }
        #endregion ~コンストラクタ

        #region プロパティ
        public int Channels
        {
            get { return m_channels; }
        }

        public int BitDepth
        {
            get { return m_bitDepth; }
        }

        public int Bitrate
        {
            get { return m_bitrate; }
        }

        public BandwidthKind BandWidth
        {
            get { return m_bandWidth; }
            set
            {
                // Assigning the current band again is ignored and calls no handler.
                if (m_bandWidth != value)
                {
                    m_bandWidth = value;
                    OnBandWidthChanged(m_bandWidth);
                }
            }
        }

        public int SampleRate
        {
            // Derived from the current band on every read; WideBand gives 16000.
            get { return SampleRateOf(m_bandWidth); }
        }
        #endregion ~プロパティ

        #region サンプリングレート変換
        public int SampleRateOf(BandwidthKind nBand)
        {
            // A value outside the five dictionary keys throws KeyNotFoundException.
            return m_sampleRates[nBand];
        }

        public BandwidthKind BandWidthOf(int nSamplingRate)
        {
            if (m_sampleRates.ContainsValue(nSamplingRate))
            {
                // An exact rate match returns its band directly.
                return m_sampleRates.FirstOrDefault(kvp => kvp.Value == nSamplingRate).Key;
            }
            // Other rates round down to the highest band whose rate does not exceed them: 44100
            // gives SuperWideBand, 22050 gives WideBand, and anything under 12000, including zero
            // or negative values, gives NarrowBand.
            if (48000 <= nSamplingRate)
            {
                return BandwidthKind.FullBand;
            }
            if (24000 <= nSamplingRate)
            {
                return BandwidthKind.SuperWideBand;
            }
            if (16000 <= nSamplingRate)
            {
                return BandwidthKind.WideBand;
            }
            if (12000 <= nSamplingRate)
            {
                return BandwidthKind.MediumBand;
            }
            return BandwidthKind.NarrowBand;
        }
        #endregion ~サンプリングレート変換

        #region コールバック処理
        private static void IgnoreBandWidthChange(BandwidthKind nBand)
        {
        }
        #endregion ~コールバック処理
    }
}
