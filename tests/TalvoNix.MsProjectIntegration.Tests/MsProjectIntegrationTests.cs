/*
 * Checks how the Microsoft Project schedule integration registers with the job factory, and how it
 * fails on a machine without the Schedule licence and without MS Project. The Lazy factory runs
 * the configuration, request processor, JobFactory and MsProjectUIController start-up once for
 * every test, because a second Initialize would register the product twice. Each test reads
 * mFactory.Value first so that the start-up has run. The outcomes depend on that machine state.
 */
using System;
using TalvoNix.JobServices;
using TalvoNix.MsProjectIntegration;
using TalvoNix.MsProjectIntegration.GUI;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using Xunit;

namespace TalvoNix.MsProjectIntegration.Tests
{
	/// <summary>
	/// The schedule integration as the start-up joins it (MsProjectUIController.Initialize), and
	/// what activating it does on a machine without the Schedule licence and without MS Project.
	/// </summary>
	public class MsProjectIntegrationTests
	{
		/// <summary>
		/// Lazy's default mode runs the start-up once, even when tests read Value from several
		/// threads.
		/// </summary>
		private static readonly Lazy<JobFactory> mFactory = new Lazy<JobFactory>(() =>
		{
			if (!AppConfiguration.IsInitialized)
			{
				// Without a configuration file; skipped when another test in the process has
				// already initialised it.
				AppConfiguration.SetCommandLineOptions(new[] { "UseConfigFile=false" });
				AppConfiguration.Initialize(LicenseUsage.None, false, "TalvoNix.MsProjectIntegration.Tests.log", out bool _);
			}
			BusinessObjectRequestProcessor.Initialize(null);
			JobFactory.Initialize();
			// Registers the scheduler; a second call would add the same product twice.
			MsProjectUIController.Initialize();
			return JobFactory.GetFactory();
		});

		[Fact]
		public void Initialize_RegistersMicrosoftProjectAsTheDefaultScheduleChoice()
		{
			JobFactory factory = mFactory.Value;

			IScheduleIntegrator scheduler = factory.GetScheduler("Microsoft Project");
			Assert.NotNull(scheduler);
			Assert.Equal("Microsoft Project", factory.DefaultSchedule);
			Assert.Contains("Microsoft Project", factory.GetPredefinedValues("Schedule"));
			Assert.True(scheduler.CanUpdateEstimateDatesFromSchedule);
			Assert.False(scheduler.CanUpdateEstimateFromSchedule);
		}

		[Fact]
		public void UIController_WithoutScheduleLicence_DoesNotStartMsProject()
		{
			JobFactory factory = mFactory.Value;

			// Reading Instance is the step under test; the asserts expect it to leave
			// IsInitialized false and the purchase prompt as the error.
			MsProjectUIController controller = MsProjectUIController.Instance;

			Assert.False(MsProjectUIController.IsInitialized);
			Assert.Equal(UIContent.ScheduleProjectModulePurchasePrompt, MsProjectAppController.mCouldNotInitializeError);
		}

		[Fact]
		public void AppController_WithoutMsProject_ReportsItCouldNotStart()
		{
			JobFactory factory = mFactory.Value;

			// Init fails when MS Project cannot start; the error begins with the could-not-start
			// text and no application object is kept.
			Assert.False(MsProjectAppController.Instance.Init());
			Assert.StartsWith(UIContent.MsProjectErrorCouldNotStart, MsProjectAppController.mCouldNotInitializeError);
			Assert.Null(MsProjectAppController.MsProjectApplication);
		}
	}
}
