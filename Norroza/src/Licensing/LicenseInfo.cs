/*
 * Plain value holder for license state; IsSet tells whether fields were filled.
 */
namespace Norroza.Licensing
{
	public struct LicenseInfo
	{
		public bool IsSet;
		public bool IsTrial;
		public bool IsActivated;
		public int TrialDaysRemaining;
		public int TrialDaysTotal;
		public int TrialTrysRemaining;
		public int TrialTrysTotal;
	}
}
