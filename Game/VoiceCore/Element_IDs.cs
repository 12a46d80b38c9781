namespace VoiceCore
{
    /// <summary>
    /// The numeric values are passed directly to the native library, so they must not be
    /// renumbered.
    /// </summary>
    public enum ApplicationMode  // OpusApplication *
    {
        /// <summary>
        /// 語族音声の送受信を考慮し調整されています。デフォルトです。
        /// </summary>
        Mode0 = 2048,
        /// <summary>
        /// 音楽向けに調整されています
        /// </summary>
        Mode1 = Mode0 + 1,
        Mode2 = Mode0 + 3
    }

    /// <summary>
    /// These values are sent unchanged as the bandwidth setting.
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
    /// Values are in milliseconds. Configure multiplies the rate by this and divides by 1000.
    /// </summary>
    public enum FrameDuration   // OpusFramesize *
    {
        FrameSize10ms = 10,
        FrameSize20ms = 20,
        FrameSize40ms = 40,
        FrameSize60ms = 60
    }

    public enum OpusControl   // OpusSettings *
    {
        /// <summary>
        /// Each entry below builds on an earlier one, so ControlRequest2 is 4002, ControlRequest8
        /// is 4008 and ControlRequest10 is 4010.
        /// </summary>
        ControlRequest0 = 4000,
        ControlRequest1 = ControlRequest0 + 1,
        ControlRequest2 = ControlRequest0 + 2,
        ControlRequest3 = ControlRequest2 + 1,
        ControlRequest4 = ControlRequest2 + 2,
        ControlRequest5 = ControlRequest4 + 1,
        ControlRequest6 = ControlRequest4 + 2,
        ControlRequest7 = ControlRequest6 + 1,
        ControlRequest8 = ControlRequest6 + 2,
        ControlRequest9 = ControlRequest8 + 1,
        ControlRequest10 = ControlRequest8 + 2,
        ControlRequest11 = ControlRequest10 + 1,
        ControlRequest12 = ControlRequest10 + 2,
        ControlRequest13 = ControlRequest12 + 1,
        ControlRequest14 = ControlRequest12 + 2,
        ControlRequest15 = ControlRequest14 + 1,
        ControlRequest16 = ControlRequest14 + 2,
        ControlRequest17 = ControlRequest16 + 1,
        /// <summary>
        /// From here on, values are written out explicitly and are not all consecutive.
        /// </summary>
        ControlRequest18 = 4020,
        ControlRequest19 = 4021,
        ControlRequest20 = 4022,
        ControlRequest21 = 4023,
        ControlRequest22 = 4024,
        ControlRequest23 = 4025,
        ControlRequest24 = 4027,
        ControlRequest25 = 4028,
        ControlRequest26 = 4029,
        ControlRequest27 = 4031,
        ControlRequest28 = 4033,
        ControlRequest29 = 4034,
        ControlRequest30 = 4045,
        ControlRequest31 = 4036,
        ControlRequest32 = 4037,
        ControlRequest33 = 4039,
        ControlRequest34 = 4040,
        ControlRequest35 = 4041,
        ControlRequest36 = 4042,
        ControlRequest37 = 4043
    }

    internal enum ChannelLayout
    {
        Mono = 0,
        Stereo
    }

    public enum SpecialSetting
    {
        /// <summary>
        /// Both values are negative, so they cannot collide with ordinary positive settings.
        /// </summary>
        Automatic = -1000, 
        Unlimited = -1    
    }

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
        BadArgument = -1,
        BufferTooSmall = -2,
        InternalError = -3,
        InvalidPacket = -4,
        Unimplemented = -5,
        InvalidState = -6,
        AllocationFailed = -7
    }
}
