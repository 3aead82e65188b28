// Stand-in for the Office command bars (Microsoft.Office.Core) that the Excel stand-in exposes.
// Without an Excel user interface there are no built-in commands to run: Execute refuses.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
	public class CommandBars
	{
		private readonly Dictionary<string, CommandBar> mBars = new Dictionary<string, CommandBar>(StringComparer.OrdinalIgnoreCase);

		public CommandBar this[object index]
		{
			get
			{
				string name = Convert.ToString(index);
				CommandBar bar;
				// An unknown name makes an empty bar, kept for later calls; Office raises an error
				// for a bar name it lacks.
				if (!mBars.TryGetValue(name, out bar))
				{
					bar = new CommandBar(name);
					mBars[name] = bar;
				}
				return bar;
			}
		}
	}

	public class CommandBar
	{
		internal CommandBar(string name)
		{
			Name = name;
		}

		public string Name { get; }
		public CommandBarControls Controls { get; } = new CommandBarControls();
	}

	public class CommandBarControls
	{
		private readonly Dictionary<string, CommandBarControl> mControls = new Dictionary<string, CommandBarControl>(StringComparer.OrdinalIgnoreCase);

		public CommandBarControl this[object index]
		{
			get
			{
				string caption = Convert.ToString(index);
				CommandBarControl control;
				if (!mControls.TryGetValue(caption, out control))
				{
					// Any caption yields a popup here, unlike Office.
					control = new CommandBarPopup(caption);
					mControls[caption] = control;
				}
				return control;
			}
		}
	}

	public class CommandBarControl
	{
		internal CommandBarControl(string caption)
		{
			Caption = caption;
		}

		public string Caption { get; }

		public void Execute()
		{
			throw new NotSupportedException("The spreadsheet stand-in has no user interface command '" + Caption + "'.");
		}
	}

	public class CommandBarPopup : CommandBarControl
	{
		internal CommandBarPopup(string caption)
			: base(caption)
		{
		}

		public CommandBarControls Controls { get; } = new CommandBarControls();
	}
}
