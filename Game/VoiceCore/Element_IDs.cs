/*
 * Integer codes for the Opus codec: application modes, bandwidths, frame durations, encoder
 * control requests, signal kinds and error results. OpusEncoder passes several of these straight
 * to opus_encoder_create and opus_encoder_ctl. Each numeric value must therefore stay equal to the
 * code the native library expects, not merely be unique.
 */
namespace VoiceCore
{
    /// <summary>
    /// Configure passes Voip to the create call and sends the Application property as a ctl
    /// setting. Audio is 2049 and RestrictedLowDelay is 2051.
    /// </summary>
    public enum ApplicationMode  // OpusApplication *
    {
        /// <summary>
        /// 語族音声の送受信を考慮し調整されています。デフォルトです。
        /// </summary>
        Voip = 2048,
        /// <summary>
        /// 音楽向けに調整されています
        /// </summary>
        Audio = Voip + 1,
        RestrictedLowDelay = Voip + 3
    }

    /// <summary>
    /// Configure stores its bandwidthKind argument and sends it with SetBandwidthRequest; the
    /// constructor's NarrowBand is the value until then.
    /// </summary>
    public enum BandwidthKind   // OpusBandwidth *
    {
        /// <summary>
        /// 帯域幅 4kHz (8kHz サンプリング周波数に取った。ナイキスト周波数から)。
        /// </summary>
        NarrowBand = 1101,
        /// <summary>
        /// 帯域幅 6 kHz (12kHz サンプリング周波数に取った。ナイキスト周波数から)。
        /// </summary>
        MediumBand = 1102,
        /// <summary>
        /// 帯域幅 8 kHz (16kHz サンプリング周波数に取った。ナイキスト周波数から)。
        /// </summary>
        WideBand = 1103,
        /// <summary>
        /// 帯域幅 12kHz (24kHz サンプリング周波数を取ってから、ナイキスト周波数の)。
        /// </summary>
        SuperWideBand = 1104,
        /// <summary>
        /// 帯域幅 20KHz 。 (48khzのサンプリング周波数から (Nyquist 周波数) で撮影。フルバンド ) デフォルト。
        /// </summary>
        FullBand = 1105
    }

    /// <summary>
    /// Each value equals its length in milliseconds, so the int can feed Configure's frameDuration
    /// directly; 20 at 48000 Hz gives 960 samples per channel.
    /// </summary>
    public enum FrameDuration   // OpusFramesize *
    {
        FrameSize10ms = 10,
        FrameSize20ms = 20,
        FrameSize40ms = 40,
        FrameSize60ms = 60
    }

    /// <summary>
    /// Within 4000 to 4025 each Set request is even and its Get request is one above it. After that
    /// the codes are listed explicitly.
    /// </summary>
    public enum OpusControl   // OpusSettings *
    {
        /// <summary>
        /// Each entry below builds on an earlier one, so SetBitrateRequest is 4002,
        /// SetBandwidthRequest is 4008 and SetComplexityRequest is 4010.
        /// </summary>
        SetApplicationRequest = 4000,
        GetApplicationRequest = SetApplicationRequest + 1,
        SetBitrateRequest = SetApplicationRequest + 2,
        GetBitrateRequest = SetBitrateRequest + 1,
        SetMaxBandwidthRequest = SetBitrateRequest + 2,
        GetMaxBandwidthRequest = SetMaxBandwidthRequest + 1,
        SetVbrRequest = SetMaxBandwidthRequest + 2,
        GetVbrRequest = SetVbrRequest + 1,
        SetBandwidthRequest = SetVbrRequest + 2,
        GetBandwidthRequest = SetBandwidthRequest + 1,
        SetComplexityRequest = SetBandwidthRequest + 2,
        GetComplexityRequest = SetComplexityRequest + 1,
        SetInbandFecRequest = SetComplexityRequest + 2,
        GetInbandFecRequest = SetInbandFecRequest + 1,
        SetPacketLossPercRequest = SetInbandFecRequest + 2,
        GetPacketLossPercRequest = SetPacketLossPercRequest + 1,
        SetDtxRequest = SetPacketLossPercRequest + 2,
        GetDtxRequest = SetDtxRequest + 1,
        SetVbrConstraintRequest = 4020,
        GetVbrConstraintRequest = 4021,
        SetForceChannelsRequest = 4022,
        GetForceChannelsRequest = 4023,
        SetSignalRequest = 4024,
        GetSignalRequest = 4025,
        GetLookaheadRequest = 4027,
        ResetState = 4028,
        GetSampleRateRequest = 4029,
        GetFinalRangeRequest = 4031,
        GetPitchRequest = 4033,
        SetGainRequest = 4034,
        GetGainRequest = 4045,
        SetLsbDepthRequest = 4036,
        GetLsbDepthRequest = 4037,
        GetLastPacketDurationRequest = 4039,
        SetExpertFrameDurationRequest = 4040,
        GetExpertFrameDurationRequest = 4041,
        SetPredictionDisabledRequest = 4042,
        GetPredictionDisabledRequest = 4043
    }

    /// <summary>
    /// OpusEncoder's GetOptions returns this. Mono is 0, so it is a layout tag, not a channel count
    /// like Configure's channelCount.
    /// </summary>
    internal enum ChannelLayout
    {
        Mono = 0,
        Stereo
    }

    public enum SpecialSetting
    {
        Automatic = -1000, 
        Unlimited = -1    
    }

    /// <summary>
    /// Configure sends VoiceSignal, 3001, with SetSignalRequest.
    /// </summary>
    public enum SignalKind
    {
        VoiceSignal = 3001,
        MusicSignal = VoiceSignal + 1
    }

    /// <summary>
    /// Opus コーデックのエラーコード
    /// </summary>
    public enum CodecResult
    {
        /// <summary>
        /// 成功
        /// </summary>
        Success = 0,
        /// <summary>
        /// Configure casts the create call's error output to this type and stops on any value other
        /// than Success. Each negative value marks one failure kind.
        /// </summary>
        BadArgument = -1,
        BufferTooSmall = -2,
        InternalError = -3,
        InvalidPacket = -4,
        Unimplemented = -5,
        InvalidState = -6,
        AllocationFailed = -7
    }
}
