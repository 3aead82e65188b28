/*
 * Pairs a job code with a readable code; ToString returns the readable one, and the parameterless
 * constructor leaves both null.
 */
namespace TalvoNix.JobServices
{
	internal class JobListBoxItem
	{
		public string JobCode { get; private set; }

		public string JobReadableCode { get; private set; }

		public JobListBoxItem(string jobCode, string jobReadableCode)
		{
			JobCode = jobCode;
			JobReadableCode = jobReadableCode;
		}

		public JobListBoxItem() : this(null, null)
		{
		}

		public override string ToString()
		{
			return JobReadableCode;
		}
	}
}
