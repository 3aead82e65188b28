namespace TalvoNix.MsProjectIntegration
{
	public partial class MsProjectArbitrator
	{
		/// <summary>
		/// Lets edits made in MS Project reach the estimate: hooks the project and application
		/// events to their handlers. Calls pair with DisableProjectEvents; a second call while
		/// enabled does nothing.
		/// </summary>
		private void EnableProjectEvents()
		{
			if( mEventsEnabled )
			{
				return;
			}

			mProjectApp.ProjectBeforeTaskChange += HandleProjectBeforeTaskChange;
			mProjectApp.ProjectBeforeTaskDelete += HandleProjectBeforeTaskDelete;
			mProjectApp.ProjectBeforeTaskNew += HandleProjectBeforeTaskNew;
			mProjectApp.ProjectBeforeSave += HandleProjectBeforeSave;
			mProjectApp.ProjectBeforeClose += HandleProjectBeforeClose;
			mProjectApp.ApplicationBeforeClose += HandleApplicationBeforeClose;
			mProjectApp.WindowActivate += HandleProjectWindowActivate;

			mEventsEnabled = true;
		}

		/// <summary>
		/// Unhooks the MS Project events while this class changes the project itself, so its own
		/// changes are not handled as user edits. A second call while disabled does nothing.
		/// </summary>
		private void DisableProjectEvents()
		{
			if( !mEventsEnabled )
			{
				return;
			}

			mEventsEnabled = false;

			mProjectApp.ProjectBeforeTaskChange -= HandleProjectBeforeTaskChange;
			mProjectApp.ProjectBeforeTaskDelete -= HandleProjectBeforeTaskDelete;
			mProjectApp.ProjectBeforeTaskNew -= HandleProjectBeforeTaskNew;
			mProjectApp.ProjectBeforeSave -= HandleProjectBeforeSave;
			mProjectApp.ProjectBeforeClose -= HandleProjectBeforeClose;
			mProjectApp.ApplicationBeforeClose -= HandleApplicationBeforeClose;
			mProjectApp.WindowActivate -= HandleProjectWindowActivate;
		}
	}
}
