namespace RenriVo.Base
{
	/// <summary>
	/// PlayerPrefs keys the program keeps on the device. ShowReview is the flag that BuildController
	/// reads as "SHOW_REVIEW" to open the review prompt.
	/// </summary>
	public static class SystemPrefs
	{
		public const string ShowReview = "SHOW_REVIEW";
		public const string DailyLoginRewardTotalCnt = "DailyLoginRewardTotalCnt";
	}
}
