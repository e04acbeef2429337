/*
 * Maps one Emotion to its serotonin, dopamine and noradrenaline byte levels.
 */
namespace App.Data
{
	public class EmotionData
	{
		public Emotion Emotion;
		public byte Serotonin;
		public byte Dopamine;
		public byte Noradrenaline;
	}
}
