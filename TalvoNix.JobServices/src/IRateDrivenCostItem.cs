namespace TalvoNix.JobServices
{
	public interface IRateDrivenCostItem : ICostItem
	{
		// used by rate driven cost item
		bool[] GetIsPercents();
		/// <summary>
		/// Indexed like GetIsPercents; a percent applies only where its flag is true.
		/// </summary>
		double[] GetPercents();
		double[] GetDisplayedSubjectCosts();
	}
}
