/// <summary>
/// Enums and one message struct used with the audio engine bindings. Most are plain sequential
/// choices. A few use explicit powers of two or masks (connection type, memory pool attributes,
/// metering, unsupported callbacks), so their members can be tested or combined bitwise.
/// AkEventCallbackMsg bundles a callback type, the Unity GameObject that sent it and an untyped
/// payload.
/// </summary>
public enum AkActionOnEventType
{
    AkActionOnEventType_Stop,
    AkActionOnEventType_Pause,
    AkActionOnEventType_Resume,
    AkActionOnEventType_Break,
    AkActionOnEventType_ReleaseEnvelope
}

public enum AkAudioOutputType
{
    AkOutput_None,
    AkOutput_Dummy,
    AkOutput_Main,
    AkOutput_MergeToMain,
    AkOutput_NumBuiltInOutputs,
    AkOutput_Plugin
}

public enum AkBankContent
{
    AkBankContent_StructureOnly,
    AkBankContent_All
}

/// <summary>
/// Members start at 1, so default(AkBusType), which is 0, is not a named member.
/// </summary>
public enum AkBusType
{
    AkBusType_Master = 1,
    AkBusType_Primary = 2
}

public enum AkChannelConfigType
{
    AK_ChannelConfigType_Anonymous,
    AK_ChannelConfigType_Standard,
    AK_ChannelConfigType_Ambisonic
}

public enum AkChannelOrdering
{
    ChannelOrdering_Standard,
    ChannelOrdering_RunTime
}

/// <summary>
/// Direct is 0, so it cannot be detected with a bit test; the send kinds are 1, 2 and 4.
/// </summary>
public enum AkConnectionType
{
    ConnectionType_Direct = 0,
    ConnectionType_GameDefSend = 1,
    ConnectionType_UserDefSend = 2,
    ConnectionType_CrossDeviceSend = 4
}

public struct AkEventCallbackMsg
{
    public AkCallbackType type;
    public UnityEngine.GameObject sender;
    /// <summary>
    /// Typed as object, so readers must cast it; this struct does not fix which concrete type it
    /// holds.
    /// </summary>
    public object info;
}

public enum AkGroupType
{
    AkGroupType_Switch,
    AkGroupType_State
}

public enum AkMemPoolAttributes
{
    AkNoAlloc = 0,
    AkMalloc = 1,
    /// <summary>
    /// The masks share values with the flags they isolate: attrs &amp; AkAllocMask keeps only bit
    /// 1, and attrs &amp; AkBlockMgmtMask keeps only bit 8.
    /// </summary>
    AkAllocMask = 1,
    AkFixedSizeBlocksMode = 8,
    AkBlockMgmtMask = 8
}

public enum AkMeteringFlags
{
    AK_NoMetering = 0,
    /// <summary>
    /// Each enabled value is a separate bit, so casting and OR-ing Peak and RMS gives 5.
    /// </summary>
    AK_EnableBusMeter_Peak = 1,
    AK_EnableBusMeter_TruePeak = 2,
    AK_EnableBusMeter_RMS = 4,
    AK_EnableBusMeter_KPower = 16
}

public enum AkNodeType
{
    AkNodeType_Default,
    AkNodeType_Bus
}

public enum AkPannerType
{
    Ak2D,
    Ak3D
}

public enum AkPanningRule
{
    AkPanningRule_Speakers,
    AkPanningRule_Headphones
}

public enum AkPositionSourceType
{
    AkUserDef,
    AkGameDef
}

public enum AkUnsupportedCallbackType
{
    AK_SpeakerVolumeMatrix = 16,
    AK_MusicSyncAll = 32512,
    /// <summary>
    /// 1048575 sets the low 20 bits, so it covers SpeakerVolumeMatrix (16) and MusicSyncAll (32512)
    /// but not Monitoring or Bank.
    /// </summary>
    AK_CallbackBits = 1048575,
    AK_Monitoring = 536870912,
    AK_Bank = 1073741824,
    /// <summary>
    /// 570425344 is 536870912 + 33554432, so it includes the AK_Monitoring bit; (x &amp;
    /// AK_Monitoring) != 0 is also true for this value.
    /// </summary>
    AK_AudioInterruption = 570425344
}

public enum DynamicSequenceType
{
    DynamicSequenceType_SampleAccurate,
    DynamicSequenceType_NormalTransition
}

public enum ErrorLevel
{
    ErrorLevel_Message = 1,
    ErrorLevel_Error = 2,
    /// <summary>
    /// All is 3, the OR of Message (1) and Error (2).
    /// </summary>
    ErrorLevel_All = 3
}

public enum MultiPositionType
{
    MultiPositionType_SingleSource,
    MultiPositionType_MultiSources,
    MultiPositionType_MultiDirections
}

public enum MultiPositionTypeLabel
{
    Simple_Mode,
    Large_Mode,
    MultiPosition_Mode
}

public enum PreparationType
{
    Preparation_Load,
    Preparation_Unload,
    Preparation_LoadAndDecode
}

public enum RTPCValue_type
{
    RTPCValue_Default,
    RTPCValue_Global,
    RTPCValue_GameObject,
    RTPCValue_PlayingID,
    RTPCValue_Unavailable
}
