/// <summary>
/// Game log over UnityEngine.Debug. The message is formatted only when arguments are given, so
/// finished strings may hold braces.
/// </summary>
public static class Log
{
	public static void Debug(string format, params object[] args)
	{
		UnityEngine.Debug.Log(Format(format, args));
	}

	public static void Warning(string format, params object[] args)
	{
		UnityEngine.Debug.LogWarning(Format(format, args));
	}

	public static void Error(string format, params object[] args)
	{
		UnityEngine.Debug.LogError(Format(format, args));
	}

	/// <summary>
	/// Reports broken data without stopping the game.
	/// </summary>
	public static void DataAssert(string message)
	{
		UnityEngine.Debug.LogError("data assert: " + message);
	}

	private static string Format(string format, object[] args)
	{
		return args == null || args.Length == 0 ? format : string.Format(format, args);
	}
}
