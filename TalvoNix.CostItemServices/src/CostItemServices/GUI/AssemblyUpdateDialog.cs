using System.Collections;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
	/// <summary>
	/// Before assemblies are updated including unique ones, lists the unique (changed) assembly
	/// employments whose values go back to their assembly's defaults, each with its cost item.
	/// </summary>
	public partial class AssemblyUpdateDialog : HDBaseForm
	{
		public AssemblyUpdateDialog(ArrayList uniqueAssemblyEmployments)
		{
			InitializeComponent();
			foreach (AssemblyEmployment employment in uniqueAssemblyEmployments)
			{
				lstEmployments.Items.Add(employment.CostItem + ": " + employment);
			}
		}
	}
}
