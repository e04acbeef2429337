/// <summary>
/// Connection states, numbered implicitly from Disconnected = 0 (the default).
/// </summary>
public enum GvrConnectionState
{
    Disconnected,
    Scanning,
    Connecting,
    Connected,
    Error
}
