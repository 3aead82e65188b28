/*
 * Checks how DrarotroServerResult gathers failures and warnings, and that the Drarotro exceptions
 * build their messages from UIContent format strings.
 */
using System;
using TalvoNix.UserInterface;
using Xunit;

namespace TalvoNix.DrarotroIntegration.Common.Tests
{
	public class ServerResultTests
	{
		[Fact]
		public void Merge_KeepsTheFirstFailureAndJoinsWarnings()
		{
			var result = new DrarotroServerResult();
			result.AddWarning(new DrarotroServerException("one"));
			// A null warning is ignored; only "one" and "two" appear in the text below.
			result.AddWarning(null);
			var other = new DrarotroServerResult { ReasonForFailure = new DrarotroServerTerminatedException() };
			other.AddWarning(new DrarotroServerException("two"));

			result.Merge(other);
			// The first merge takes the terminated failure, since the result had none; this later
			// failure is dropped because a failure is already held.
			result.Merge(new DrarotroServerResult { ReasonForFailure = new DrarotroInvalidSchedulerException() });

			Assert.IsType<DrarotroServerTerminatedException>(result.ReasonForFailure);
			// Warnings from both results are joined with a blank line between them.
			Assert.Equal("one\n\ntwo", result.WarningsText);

			result.Clear();
			Assert.False(result.IsFailure);
			Assert.Null(result.Warnings);
			Assert.Null(result.WarningsText);
		}

		[Fact]
		public void Messages_ComeFromUIContentFilledWithTheirValues()
		{
			// The constructor takes (6, "A-123456", "A-1234"), but the format receives
			// ("A-123456", 6, "A-1234"), so the arguments are reordered.
			Assert.Equal(string.Format(UIContent.DrarotroActivityIdLengthExceededException, "A-123456", 6, "A-1234"),
				new DrarotroActivityIdLengthExceededException(6, "A-123456", "A-1234").Message);
			Assert.Equal(string.Format(UIContent.DrarotroProjectNotCreatedByHDException, "P1", "Origin", "HD"),
				new DrarotroProjectNotCreatedByHDException("P1", "Origin", "HD").Message);
			Assert.Contains("P1", new DrarotroProjectNotCreatedByHDException("P1", "Origin", "HD").Message);
			// The access-denied message is the plain UIContent text; the job code is not part of
			// it.
			Assert.Equal(UIContent.AccessDenied, new DrarotroJobAccessDeniedException("J1").Message);
		}
	}
}
