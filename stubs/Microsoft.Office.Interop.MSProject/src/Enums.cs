// Stand-in for the Microsoft Project interop assembly (Microsoft.Office.Interop.MSProject): the enums
// and members that the schedule integration names. The numbers are this stand-in's own; the one
// relation the callers rely on is kept: a task custom field has the same number in PjCustomField as
// in PjField (the integration casts its cost fields from one to the other).
namespace Microsoft.Office.Interop.MSProject
{
	public enum PjField
	{
		pjTaskName = 1,
		pjTaskDuration,
		pjTaskStart,
		pjTaskFinish,
		pjTaskEarlyStart,
		pjTaskEarlyFinish,
		pjTaskLateStart,
		pjTaskLateFinish,
		pjTaskActualStart,
		pjTaskActualFinish,
		pjTaskConstraintDate,
		pjTaskConstraintType,
		pjTaskOutlineLevel,
		pjTaskFixedCost,
		pjTaskCost,
		pjTaskText1 = 101,
		pjTaskText2 = 102,
		pjTaskText9 = 109,
		pjTaskText10 = 110,
		pjTaskText29 = 129,
		pjTaskText30 = 130,
		pjTaskCost1 = 201,
		pjTaskCost2,
		pjTaskCost3,
		pjTaskCost4,
		pjTaskCost5,
		pjTaskCost6,
		pjTaskCost7,
		pjTaskCost8,
		pjTaskCost9,
		pjTaskCost10
	}

	public enum PjCustomField
	{
		pjCustomTaskText1 = PjField.pjTaskText1,
		pjCustomTaskText2 = PjField.pjTaskText2,
		pjCustomTaskText9 = PjField.pjTaskText9,
		pjCustomTaskText10 = PjField.pjTaskText10,
		pjCustomTaskText29 = PjField.pjTaskText29,
		pjCustomTaskText30 = PjField.pjTaskText30,
		pjCustomTaskCost1 = PjField.pjTaskCost1,
		pjCustomTaskCost2 = PjField.pjTaskCost2,
		pjCustomTaskCost3 = PjField.pjTaskCost3,
		pjCustomTaskCost4 = PjField.pjTaskCost4,
		pjCustomTaskCost5 = PjField.pjTaskCost5,
		pjCustomTaskCost6 = PjField.pjTaskCost6,
		pjCustomTaskCost7 = PjField.pjTaskCost7,
		pjCustomTaskCost8 = PjField.pjTaskCost8,
		pjCustomTaskCost9 = PjField.pjTaskCost9,
		pjCustomTaskCost10 = PjField.pjTaskCost10
	}

	public enum PjFieldType { pjTask = 0, pjResource = 1 }

	public enum PjSaveType { pjDoNotSave = 0, pjPromptSave = 2 }

	public enum PjFileFormat { pjMPP = 0 }

	public enum PjPoolOpen { pjDoNotOpenPool = 4 }

	public enum PjCalculation { pjAutomatic = -1 }

	public enum PjEnableCancelKey { pjDisabled = 0 }

	public enum PjPlacement { pjBefore = 0, pjAfter = 1 }

	public enum PjFormatUnit { pjDays = 1 }

	public enum PjViewType { pjCalendarView = 1 }

	public enum PjViewScreen { pjGantt = 1 }

	public enum PjItemType { pjTaskItem = 0 }
}
