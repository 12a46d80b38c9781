/*
 * Base component that holds four audio parameters, with public getters and setters limited to
 * subclasses and the same assembly; NormerelMicrophone fills them in StartCapture and reads them
 * when encoding and building packet headers.
 */
namespace VoiceCore
{
    /// <summary>
    /// MonoBehaviourの代わり
    /// </summary>
    public abstract class VoiceBehaviourBase : PelnoTia.MonoBehaviour
    {
        private int channels;
        private int sampleRate;
        /// <summary>
        /// Holds whatever a subclass stores; NormerelMicrophone writes the codec's BitDepth here.
        /// </summary>
        private int frameSize;
        private int bitrate;
        /// <summary>チャンネル数</summary>
        public int Channels { get { return channels; } protected internal set { channels = value; } }
        /// <summary>サンプリングレート</summary>
        public int SampleRate { get { return sampleRate; } protected internal set { sampleRate = value; } }
        /// <summary>フレームサイズ</summary>
        public int FrameSize { get { return frameSize; } protected internal set { frameSize = value; } }
        /// <summary>ビットレート</summary>
        public int Bitrate { get { return bitrate; } protected internal set { bitrate = value; } }
    }
}
