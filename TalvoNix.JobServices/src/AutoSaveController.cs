/*
 * A singleton that counts one-second timer ticks and, once the configured number of minutes has
 * passed and auto-save is on, saves every dirty job on the GUI thread. Start and Stop reset the
 * counter and switch the timer on or off.
 */
using System;
using System.Timers;
using System.Collections.Generic;
using System.Linq;

using TalvoNix.JobServices;

using TalvoNix.UserInterface;

using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	public class AutoSaveController
	{
        public static AutoSaveController Instance = new AutoSaveController();

        private System.Timers.Timer mTimer = new System.Timers.Timer();

        private AutoSaveController()
        {
            mTimer.Elapsed+=new ElapsedEventHandler(HandleTimerElapsed);
            // The tick counts seconds, so the interval must stay 1000 ms for the minute setting to
            // hold.
            mTimer.Interval = 1000;
        }
        public void Start()
        {
            mSeconds = 0;
            mTimer.Enabled = true;
        }
        public void Stop()
        {
            mSeconds = 0;
            mTimer.Enabled = false;
        }
        bool mIsAutoSaveInvoked;

        private int mSeconds = 0;
        void HandleTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // The old count is compared before incrementing: with 5 minutes the threshold is 299,
            // so the save fires on the tick where the count was 300, about 301 seconds after
            // Start; with 0 minutes it fires on every tick.
            if( mSeconds++ > 60*AppConfiguration.Instance.AutoSaveIntervalMinutes - 1 )
            {
                mSeconds = 0;
                if( AppConfiguration.Instance.IsAutoSave )
                {
                    AutoSave();
                }
            }
        }

        private void AutoSave()
        {
			// Elapsed runs off the GUI thread, so the save is queued there once; the flag stops
			// further ticks from queuing more until a save on the GUI thread completes.
			if( GuiThreadInvoker.InvokeRequired )
			{
				if( !mIsAutoSaveInvoked )
				{
					mIsAutoSaveInvoked = true;
					GuiThreadInvoker.BeginInvoke(new Action(AutoSave));
				}
				return;
			}
			if( !GuiThreadInvoker.IsAvailable )
			{
				return;
			}

            // Saves the jobs that JobFactory reports as dirty at that moment, passing them as one
            // array.
            List<Job> jobsList = new List<Job>(JobFactory.GetFactory().GetDirtyJobs());
            CheckListBoxController.Instance.SaveJob(jobsList.ToArray(), null, false);
            mIsAutoSaveInvoked = false;
        }
    }
}
