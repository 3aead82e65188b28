// Stand-in for the Microsoft Project interop assembly (Microsoft.Office.Interop.MSProject): the
// object model members that the schedule integration calls. As in the real interop assembly the
// object model is interfaces, which the running Microsoft Project program implements. That program
// is not here: creating the Application fails as COM does when no Microsoft Project server is
// registered (REGDB_E_CLASSNOTREG), and the integration reports that it could not start.
// The interface GUID is this stand-in's own.
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.MSProject
{
	public delegate void _EProjectApp2_ProjectBeforeTaskChangeEventHandler(Task tsk, PjField Field, object NewVal, ref bool Cancel);
	public delegate void _EProjectApp2_ProjectBeforeTaskDeleteEventHandler(Task tsk, ref bool Cancel);
	public delegate void _EProjectApp2_ProjectBeforeTaskNewEventHandler(Project pj, ref bool Cancel);
	public delegate void _EProjectApp2_ProjectBeforeSaveEventHandler(Project pj, bool SaveAsUi, ref bool Cancel);
	public delegate void _EProjectApp2_ProjectBeforeCloseEventHandler(Project pj, ref bool Cancel);
	public delegate void _EProjectApp2_ApplicationBeforeCloseEventHandler(EventInfo Info);
	public delegate void _EProjectApp2_WindowActivateEventHandler(Window activatedWindow);

	/// <summary>The Microsoft Project program, created over COM automation.</summary>
	[ComImport, Guid("60813CCA-1852-477E-8C72-9B74A3026D42"), CoClass(typeof(ApplicationClass))]
	public interface Application
	{
		Project ActiveProject { get; }
		Projects Projects { get; }
		Cell ActiveCell { get; }
		ViewsSingle GlobalViewsSingle { get; }
		CommandBars CommandBars { get; }
		string Version { get; }
		bool DisplayAlerts { get; set; }
		bool CellDragAndDrop { get; set; }
		PjCalculation Calculation { get; set; }
		PjEnableCancelKey EnableCancelKey { get; set; }

		bool FileOpen([Optional] object Name, [Optional] object ReadOnly, [Optional] object Merge, [Optional] object TaskInformation,
			[Optional] object Table, [Optional] object Sheet, [Optional] object NoAuto, [Optional] object UserID,
			[Optional] object DatabasePassWord, [Optional] object FormatID, [Optional] object Map, PjPoolOpen openPool,
			[Optional] object Password, [Optional] object WriteResPassword, [Optional] object IgnoreReadOnlyRecommended,
			[Optional] object XMLName);
		bool FileClose(PjSaveType Save, [Optional] object NoAuto);
		bool FileSave();
		bool Quit(PjSaveType SaveChanges);

		bool OptionsView([Optional] object DefaultView, [Optional] object DateFormat, [Optional] object ProjectSummary,
			[Optional] object DisplayStatusBar, [Optional] object DisplayEntryBar, [Optional] object DisplayScrollBars,
			[Optional] object CurrencySymbol, [Optional] object SymbolPlacement, [Optional] object CurrencyDigits,
			[Optional] object ProjectCurrency, [Optional] object DisplayOutlineNumber, [Optional] object DisplayOutlineSymbols,
			[Optional] object DisplayNameIndent, [Optional] object DisplaySummaryTasks, [Optional] object DisplayOLEIndicator,
			[Optional] object DisplayExternalSuccessors, [Optional] object DisplayExternalPredecessors,
			[Optional] object CrossProjectLinksInfo, [Optional] object AcceptNewExternalData,
			[Optional] object DisplayWindowsInTaskbar);
		bool OptionsSave([Optional] object SaveFormat, [Optional] object DefaultFolder, [Optional] object AutoSave,
			[Optional] object AutoSaveInterval, [Optional] object SaveActiveOnly, [Optional] object PromptBeforeSave,
			[Optional] object ExpandDatabaseTimephasedData, [Optional] object DefaultDatabaseFolder,
			[Optional] object ODBCDatabaseWorkspace, [Optional] object ODBCPrompt);

		bool ViewApply([Optional] object Name, [Optional] object SinglePane, [Optional] object Toggle);
		bool ViewApplyEx([Optional] object Name, [Optional] object SinglePane, [Optional] object Toggle,
			[Optional] object ApplyTo, [Optional] object ViewType);
		bool CustomFieldRename(PjCustomField FieldID, string NewName, [Optional] object Title);
		PjField FieldNameToFieldConstant(string FieldName, PjFieldType FieldType);
		string DurationFormat(object Duration, [Optional] object Format);

		bool Sort([Optional] object Key1, [Optional] object Key1Desc, [Optional] object Key2, [Optional] object Key2Desc,
			[Optional] object Key3, [Optional] object Key3Desc, [Optional] object Renumber, [Optional] object Outline);
		bool SummaryTasksShow([Optional] object Show);
		bool OutlineShowAllTasks();
		bool SelectBeginning([Optional] object Extend);
		bool SelectRow([Optional] object Row, [Optional] object RowRelative, [Optional] object Height, [Optional] object Extend,
			[Optional] object Add);
		bool SelectTaskField(object Row, object Column, [Optional] object RowRelative, [Optional] object Height,
			[Optional] object Width, [Optional] object Extend, [Optional] object Add);
		bool SetTaskField(string Field, string Value, [Optional] object AllSelectedTasks, [Optional] object Create,
			[Optional] object TaskID, [Optional] object ProjectName);
		bool EditCut();
		bool EditPaste();
		bool EditDelete();
		bool GotoTaskDates();

		event _EProjectApp2_ProjectBeforeTaskChangeEventHandler ProjectBeforeTaskChange;
		event _EProjectApp2_ProjectBeforeTaskDeleteEventHandler ProjectBeforeTaskDelete;
		event _EProjectApp2_ProjectBeforeTaskNewEventHandler ProjectBeforeTaskNew;
		event _EProjectApp2_ProjectBeforeSaveEventHandler ProjectBeforeSave;
		event _EProjectApp2_ProjectBeforeCloseEventHandler ProjectBeforeClose;
		event _EProjectApp2_ApplicationBeforeCloseEventHandler ApplicationBeforeClose;
		event _EProjectApp2_WindowActivateEventHandler WindowActivate;
	}

	/// <summary>
	/// What <c>new Application()</c> creates. COM would start the registered Microsoft Project
	/// server here and hand back the running program's object; none is registered on this machine,
	/// so creation fails with the error COM gives, and no instance of this class ever exists.
	/// </summary>
	public class ApplicationClass
	{
		private const int REGDB_E_CLASSNOTREG = unchecked((int) 0x80040154);

		public ApplicationClass()
		{
			throw new COMException("Retrieving the COM class factory for the Microsoft Project application failed: "
				+ "80040154 Class not registered (Microsoft Project is not installed).", REGDB_E_CLASSNOTREG);
		}
	}

	public interface Projects : IEnumerable
	{
		int Count { get; }

		Project Add([Optional] object DisplayProjectInfo, [Optional] object Template, [Optional] object FileNewDialog);
	}

	public interface Project
	{
		string Path { get; }
		string FullName { get; }
		bool ReadOnly { get; }
		bool Saved { get; }
		Tasks Tasks { get; }
		Task ProjectSummaryTask { get; }
		int NumberOfTasks { get; }
		string CurrencySymbol { get; set; }
		PjPlacement CurrencySymbolPosition { get; set; }
		object ProjectStart { get; set; }
		object HoursPerDay { get; }

		void Activate();
		void SaveAs(string Name, PjFileFormat Format, [Optional] object Backup, [Optional] object ReadOnly,
			[Optional] object TaskInformation, [Optional] object Filtered, [Optional] object Table, [Optional] object UserID,
			[Optional] object DatabasePassWord, [Optional] object FormatID, [Optional] object Map,
			[Optional] object ClearBaseline, [Optional] object ClearActuals, [Optional] object ClearResourceRates,
			[Optional] object ClearFixedCosts);
	}

	public interface Tasks : IEnumerable
	{
		int Count { get; }
		Task this[object Index] { get; }

		Task Add([Optional] object Name, [Optional] object Before);
	}

	public interface Task
	{
		int ID { get; }
		/// <summary>The project that holds the task.</summary>
		object Parent { get; }
		/// <summary>The name of the project that holds the task.</summary>
		string Project { get; }
		string Text1 { get; }
		string Predecessors { get; set; }
		/// <summary>In minutes.</summary>
		object Duration { get; set; }
		object Start { get; }
		object Finish { get; }
		object EarlyStart { get; }
		object EarlyFinish { get; }
		object LateStart { get; }
		object LateFinish { get; }
		object ActualStart { get; }
		object ActualFinish { get; }
		Task OutlineParent { get; }
		Tasks OutlineChildren { get; }

		string GetField(PjField FieldID);
		void SetField(PjField FieldID, string Value);
		void Delete();
		void OutlineIndent();
		void OutlineOutdent();
		void OutlineShowSubTasks();
		void OutlineHideSubTasks();
	}

	public interface Cell
	{
		Task Task { get; }
		PjField FieldID { get; }
	}

	/// <summary>
	/// Only enumeration is declared; the real collection also has Count and an indexer by name or
	/// number.
	/// </summary>
	public interface ViewsSingle : IEnumerable
	{
	}

	public interface View
	{
		string Name { get; }
		PjViewScreen Screen { get; }
		PjItemType Type { get; }
	}

	/// <summary>
	/// Declares no members; the real Window has many, such as Caption and Activate.
	/// </summary>
	public interface Window
	{
	}

	/// <summary>Handed to before-events; setting Cancel stops the action.</summary>
	public interface EventInfo
	{
		bool Cancel { get; set; }
	}
}
