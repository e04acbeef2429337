
/// <summary>
/// Constant fade durations and the folder prefix used for dialogs.
/// </summary>
public class SoundConfig
{
	public const float FadeIn = 0.8f;
	public const float FadeOut = 0.8f;
	public const float LongFadeOut = 3f;
	public const string DialogsFolder = "Dialogs/";
}
