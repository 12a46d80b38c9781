/*
 * Groups the session layer's numeric codes into internal enums, visible only inside this assembly
 * and backed by int. The larger code sets sit in separate numeric blocks: commands 1000-1009,
 * operations 2000-2039, events 3000-3013, responses 4000-4020 and the marker 5000. A raw value
 * from one of these five sets therefore never equals a member of another.
 */
namespace App.Session
{
    /// <summary>
    /// Forty contiguous codes, 2000 through 2039. No member is zero, so default(OperationCode) or
    /// an unset field holds 0, which names no member.
    /// </summary>
    internal enum OperationCode
    {
        Op2000 = 2000,
        Op2001 = 2001,
        Op2002 = 2002,
        Op2003 = 2003,
        Op2004 = 2004,
        Op2005 = 2005,
        Op2006 = 2006,
        Op2007 = 2007,
        Op2008 = 2008,
        Op2009 = 2009,
        Op2010 = 2010,
        Op2011 = 2011,
        Op2012 = 2012,
        Op2013 = 2013,
        Op2014 = 2014,
        Op2015 = 2015,
        Op2016 = 2016,
        Op2017 = 2017,
        Op2018 = 2018,
        Op2019 = 2019,
        Op2020 = 2020,
        Op2021 = 2021,
        Op2022 = 2022,
        Op2023 = 2023,
        Op2024 = 2024,
        Op2025 = 2025,
        Op2026 = 2026,
        Op2027 = 2027,
        Op2028 = 2028,
        Op2029 = 2029,
        Op2030 = 2030,
        Op2031 = 2031,
        Op2032 = 2032,
        Op2033 = 2033,
        Op2034 = 2034,
        Op2035 = 2035,
        Op2036 = 2036,
        Op2037 = 2037,
        Op2038 = 2038,
        Op2039 = 2039,
    }

    /// <summary>
    /// Twenty-one contiguous codes, 4000 through 4020, again with no zero member.
    /// </summary>
    internal enum ResponseCode
    {
        Resp4000 = 4000,
        Resp4001 = 4001,
        Resp4002 = 4002,
        Resp4003 = 4003,
        Resp4004 = 4004,
        Resp4005 = 4005,
        Resp4006 = 4006,
        Resp4007 = 4007,
        Resp4008 = 4008,
        Resp4009 = 4009,
        Resp4010 = 4010,
        Resp4011 = 4011,
        Resp4012 = 4012,
        Resp4013 = 4013,
        Resp4014 = 4014,
        Resp4015 = 4015,
        Resp4016 = 4016,
        Resp4017 = 4017,
        Resp4018 = 4018,
        Resp4019 = 4019,
        Resp4020 = 4020,
    }

    /// <summary>
    /// Each name gives the size of a negative value, so Err1 is -1 and Err403 is -403. Only Err0 is
    /// non-negative, and it is also the default value. Apart from -1, the codes come in blocks by
    /// hundreds: -100 to -103, -200 to -203, -300 to -305 and -400 to -406.
    /// </summary>
    internal enum ErrorCode
    {
        Err0 = 0,
        Err1 = -1,
        Err100 = -100,
        Err101 = -101,
        Err102 = -102,
        Err103 = -103,
        Err200 = -200,
        Err201 = -201,
        Err202 = -202,
        Err203 = -203,
        Err300 = -300,
        Err301 = -301,
        Err302 = -302,
        Err303 = -303,
        Err304 = -304,
        Err305 = -305,
        Err400 = -400,
        Err401 = -401,
        Err402 = -402,
        Err403 = -403,
        Err404 = -404,
        Err405 = -405,
        Err406 = -406,
    }

    internal enum SyncMode
    {
        Sync0 = 0,
        Sync1 = 1,
        Sync2 = 2,
    }

    internal enum ConnectMode
    {
        Connect0 = 0,
        Connect1 = 1,
        Connect2 = 2,
    }

    /// <summary>
    /// Three consecutive codes, 216 to 218, each small enough for a byte; none is zero.
    /// </summary>
    internal enum PayloadKind
    {
        BinaryRpc = 216,
        RpcWithArgs = 217,
        HashtableRpc = 218,
    }

    internal enum ChannelKind
    {
        Channel0 = 0,
        Channel1 = 1,
        Channel2 = 2,
    }

    /// <summary>
    /// Several names share a value: four equal 255 and three equal 15. ToString or Enum.GetName on
    /// 255 or 15 yields just one of the matching names, and which one is not fixed. After a cast
    /// these members can't be told apart by name, so compare them as numbers.
    /// </summary>
    internal enum ColorMask
    {
        MaskFullA = 255,
        MaskFullB = 255,
        MaskFullC = 255,
        MaskLowA = 15,
        MaskLowB = 15,
        MaskFullD = 255,
        MaskLowC = 15,
    }

    internal enum CommandKind
    {
        Cmd1000 = 1000,
        Cmd1001 = 1001,
        Cmd1002 = 1002,
        Cmd1003 = 1003,
        Cmd1004 = 1004,
        Cmd1005 = 1005,
        Cmd1006 = 1006,
        Cmd1007 = 1007,
        Cmd1008 = 1008,
        Cmd1009 = 1009,
    }

    internal enum EventKind
    {
        Event3000 = 3000,
        Event3001 = 3001,
        Event3002 = 3002,
        Event3003 = 3003,
        Event3004 = 3004,
        Event3005 = 3005,
        Event3006 = 3006,
        Event3007 = 3007,
        Event3008 = 3008,
        Event3009 = 3009,
        Event3010 = 3010,
        Event3011 = 3011,
        Event3012 = 3012,
        Event3013 = 3013,
    }

    /// <summary>
    /// A single member, 5000, which lies above every CommandKind, OperationCode, EventKind and
    /// ResponseCode value.
    /// </summary>
    internal enum MarkerKind
    {
        Marker5000 = 5000,
    }

    internal enum ToggleKind
    {
        Toggle0 = 0,
        Toggle1 = 1,
    }

    /// <summary>
    /// The values skip 1. Casting 1 to StepKind gives an unnamed value, for which Enum.IsDefined
    /// returns false.
    /// </summary>
    internal enum StepKind
    {
        Step0 = 0,
        Step2 = 2,
        Step3 = 3,
    }

    internal enum PhaseKind
    {
        Phase0 = 0,
        Phase1 = 1,
        Phase2 = 2,
    }

    internal enum LevelKind
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
    }

    internal enum StageKind
    {
        Stage0 = 0,
        Stage1 = 1,
        Stage2 = 2,
        Stage3 = 3,
        Stage4 = 4,
    }

    /// <summary>
    /// The type tag of a value on the wire (ValueSerializer). Values are sparse: 0, 112-116,
    /// 129-141, 192-205, 224-225 and 255. All of them fit in a byte.
    /// </summary>
    internal enum DataType
    {
        /// <summary>
        /// Null is the only zero member, so an uninitialized DataType reads as Null.
        /// </summary>
        Null = 0,
        Vector2 = 112,
        Vector3 = 113,
        Vector4 = 114,
        Quaternion = 115,
        Player = 116,
        Bool = 129,
        SByte = 130,
        Char = 131,
        Int16 = 132,
        Int32 = 133,
        Int64 = 134,
        Byte = 135,
        UInt16 = 136,
        UInt32 = 137,
        UInt64 = 138,
        Single = 139,
        Double = 140,
        String = 141,
        ObjectArray = 192,
        BoolArray = 193,
        SByteArray = 194,
        Type195 = 195,
        Int16Array = 196,
        Int32Array = 197,
        Int64Array = 198,
        ByteArray = 199,
        UInt16Array = 200,
        UInt32Array = 201,
        UInt64Array = 202,
        SingleArray = 203,
        DoubleArray = 204,
        StringArray = 205,
        Dictionary = 224,
        Hashtable = 225,
        Type255 = 255,
    }
}
