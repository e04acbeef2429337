namespace App.Data
{
	/// <summary>
	/// метаигровая возможность
	/// </summary>
	public class DestinyData
	{
		/// <summary>
		/// Id судьбы - специально не используем строгую типизацию чтоб не плодить слишком много данных
		/// </summary>
		public string Id;
		/// <summary>
		/// Destinies flagged Start are collected into StaticData.StartDestinies.
		/// </summary>
		public bool Start = false;
		public bool UnlockedByDefault;
		public int Stages;
		public string TitleText;
		public string PackId;
		public string GoodFinal;
		public string BadFinal;
		public string VacantFinal;
	}
}
