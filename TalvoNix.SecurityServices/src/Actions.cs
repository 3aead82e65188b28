namespace TalvoNix.SecurityServices
{
	/// <summary>
	/// Identifiers of the actions the windows ask for by name: the standard edit and register
	/// actions (Actions.X.Identifier), the menus they sit in and the actions of the pay item
	/// window.
	/// </summary>
	public static class Actions
	{
		public static class EditNew { public const string Identifier = "EditNew"; }
		public static class EditOpen { public const string Identifier = "EditOpen"; }
		public static class EditCut { public const string Identifier = "EditCut"; }
		public static class EditPaste { public const string Identifier = "EditPaste"; }
		public static class EditDelete { public const string Identifier = "EditDelete"; }
		public static class Insert { public const string Identifier = "Insert"; }
		public static class InsertSubordinate { public const string Identifier = "InsertSubordinate"; }
		public static class ToggleSuspended { public const string Identifier = "ToggleSuspended"; }
		public static class TogglePriceLocks { public const string Identifier = "TogglePriceLocks"; }
		public static class ToggleQuantityLocks { public const string Identifier = "ToggleQuantityLocks"; }

		/// <summary>The menus (parent actions) of the main window.</summary>
		public static class Menu
		{
			public const string Data = "Data";
			public const string Tools = "Tools";
		}

		/// <summary>The actions of a register.</summary>
		public static class Register
		{
			public const string Insert = "Insert";
		}

		/// <summary>The actions of the pay item window.</summary>
		public static class PayItemDialog
		{
			public const string ToggleViewAlternateScenarios = "ToggleViewAlternateScenarios";
			public const string ActivateAlternateScenario = "ActivateAlternateScenario";
			public const string TogglePriceLocks = "TogglePriceLocks";
			public const string ToggleQuantityLocks = "ToggleQuantityLocks";
		}
	}
}
