/*
 * Represents one command, register command or destination as a business object that stores an
 * identifier, a type and a subcategory, and derives its display columns (name, ribbon name,
 * category) on demand. The identifier resolves either to an action, through the action repository
 * (plus a business-object factory for register commands), or to an action destination. Menu paths
 * come from walking an action's parent chain. Ribbon paths come from ribbon layout info, with
 * captions falling back to resources, and are then rearranged by Customize. Each derived caption
 * is cached in a field on first read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using TalvoNix.UserInterface;
using TalvoNix.SecurityServices;
using TalvoNix.UtilityServices.Configuration;
using System.Windows.Forms;
using Action = TalvoNix.SecurityServices.Action;
using AppConfiguration = TalvoNix.UtilityServices.Configuration.AppConfiguration;

namespace TalvoNix.JobServices
{
	[Serializable]
	public class AccessibleObject : BusinessObject
	{
		/// <summary>
		/// Values stored in the AccessibleType column; every lookup below branches on them, with
		/// Destination handled apart from the two command types.
		/// </summary>
		internal const string TypeCommand = "Command";
		internal const string TypeDestination = "Destination";
		internal const string TypeRegisterCommand = "Register Command";

		internal const string SubTypeForm = "Form";
		internal const string SubTypeTabPage = "Tab";
		internal const string SubTypeTreeNode = "Tree Node";

		private string mMenuCaption;
		private string mRibbonCaption;
		private string mCategory;
		private string mRegisterCommandSubcategory;

		protected internal AccessibleObject()
		{}

		/// <summary>
		/// Writes the three stored columns directly; the derived columns are computed later from
		/// these values.
		/// </summary>
		protected internal AccessibleObject(Job job, string actionIdentifier, string accessibleType, string subcategory, AccessibleObjectFactory factory)
			: base(job, factory)
		{
			SetColumnValueDirect("ActionIdentifier", actionIdentifier);
			SetColumnValueDirect("AccessibleType", accessibleType);
			SetColumnValueDirect("Subcategory", subcategory);
		}

		protected internal AccessibleObject(Job job, object[] columnValues, AccessibleObjectFactory factory) :
			base(job, columnValues, factory)
		{
		}

		/// <summary>
		/// Builds "page &gt; group &gt; button" for the ribbon button bound to the action, e.g.
		/// page "Home", group "Edit", button "Copy" gives "Home &gt; Edit &gt; Copy".
		/// </summary>
		public static string GetRibbonPath(Type dialogType, Action action)
		{
			string description;

			RibbonActionInfo actionInfo = RibbonUtil.FindButtonByActionIdentifier(dialogType, action.Identifier);

			// No ribbon button carries this action: only context-menu actions get a path, prefixed
			// by the context menu label; all others, parents included, get the not-applicable
			// abbreviation.
			if (actionInfo == null)
			{
				if (action.IsParent)
				{
					description = UIContent.NotApplicableAbbreviated;
				}
				else if (action.IsContextMenu)
				{
					description = "(" + UIContent.ContextMenu + ") > " + action.CleanCaption;
				}
				else
				{
					description = UIContent.NotApplicableAbbreviated;
				}
			}
			else
			{
				RibbonGroupInfo groupInfo = actionInfo.GroupInfo;
				RibbonPageInfo pageInfo = groupInfo.PageInfo;

				// A layout element without its own caption falls back to the default caption
				// resource for this dialog type.
				string pageCaption =
					pageInfo.Caption
					?? AccessibleObject.GetRibbonCaption(dialogType, pageInfo);
				string groupCaption =
					groupInfo.Caption
					?? AccessibleObject.GetRibbonCaption(dialogType, groupInfo);
				string buttonCaption =
					actionInfo.Caption
					?? AccessibleObject.GetRibbonCaption(dialogType, actionInfo);

				// If either the page or the group caption is missing, the path is only the button
				// caption, which may itself be null.
				if (pageCaption == null || groupCaption == null)
				{
					description = buttonCaption;
				}
				else
				{
					description = pageCaption + " > " + groupCaption + " > " + buttonCaption;
				}
			}

			return description;
		}

		/// <summary>
		/// The resource key is the dialog type name, an underscore and the layout ID; e.g. type
		/// "frmMainDialog" with ID "grpOthers" gives "frmMainDialog_grpOthers".
		/// </summary>
		private static string GetRibbonCaption(Type dialogType, RibbonLayoutInfo info)
		{
			string resourceId = dialogType.Name + "_" + info.ID;

			return
				AccessibleObject.CleanAmpersand(
					DefaultRibbonCaptions.ResourceManager.GetString(resourceId));
		}

		/// <summary>
		/// Strips single ampersands and turns each "&amp;&amp;" into one literal "&amp;"; e.g.
		/// "Save &amp;&amp; &amp;Close" gives "Save &amp; Close". When there is no "&amp;&amp;",
		/// cleaned stays null, and concatenating it with the caption yields just the stripped
		/// caption.
		/// </summary>
		private static string CleanAmpersand(string caption)
		{
			if (caption == null)
			{
				return null;
			}

			string cleaned = null;

			int amps_index;

			while ((amps_index = caption.IndexOf("&&", StringComparison.Ordinal)) != -1)
			{
				cleaned =
					(cleaned
					+ (caption.Substring(0, amps_index)
						.Replace("&", "")
						+ "&"));

				// Skips past the "&&" so the next search starts after the pair.
				caption = caption.Substring(amps_index + 2);
			}

			return cleaned + caption.Replace("&", "");
		}

		public override Type GetRecordDialogType() { return null; }

		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			return null;
		}

		/// <summary>
		/// For register commands, the Subcategory shown is the factory's human-readable name rather
		/// than the stored value, and it is computed only once.
		/// </summary>
		protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
		{
			object ret = base.GetDisplayColumnValueEx(info, columnName);

			if(columnName == "Subcategory")
			{
				if (AccessibleType == AccessibleObject.TypeRegisterCommand)
				{
					if (mRegisterCommandSubcategory == null)
					{
						mRegisterCommandSubcategory = GetRegisterCommandSubcategory();
					}
					ret = mRegisterCommandSubcategory;
				}
			}
			return ret;
		}

		[DatabaseColumn("ActionIdentifier", SqlDbType.NVarChar, 500, IsUnique=true)]
		public string ActionIdentifier
		{
			get
			{
				return GetColumnString("ActionIdentifier");
			}
			set
			{
				SetColumnValueDirect("ActionIdentifier", value);
			}
		}

		/// <summary>
		/// The HumanReadableIndex values order the columns as type 0, category 1, subcategory 2,
		/// name 3 and ribbon name 3.1.
		/// </summary>
		[DatabaseColumn("AccessibleType", SqlDbType.NVarChar, 100, HumanReadableIndex = 0, IsReadOnly = true, IsLocalized = true)]
		public string AccessibleType
		{
			get
			{
				return GetColumnString("AccessibleType");
			}
			set
			{
				SetColumnValueDirect("AccessibleType", value);
			}
		}

		/// <summary>The column names of the menu name and the ribbon name of an accessible object.</summary>
		public const string NameAttribute = "Name";
		public const string RibbonNameAttribute = "RibbonName";

		/// <summary>
		/// Not a database column; the menu path is computed on first read and cached.
		/// </summary>
		[DatabaseColumn("Name", SqlDbType.NVarChar, 100, HumanReadableIndex = 3, IsDatabaseColumn = false, 
			IsDisplayField = true, IsReadOnly = true)]
		public string Name
		{
			get
			{
				// GetCaption returns string.Empty rather than null in most cases, so the cache
				// usually fills on the first call; a null destination descriptor causes a
				// recompute on the next read.
				if(mMenuCaption == null)
				{
					mMenuCaption = GetCaption(false);
				}
				return mMenuCaption;
			}
		}

		[DatabaseColumn("RibbonName", SqlDbType.NVarChar, 100, HumanReadableIndex = 3.1f, IsDatabaseColumn = false, IsReadOnly = true)]
		public string RibbonName
		{
			get
			{
				if (mRibbonCaption == null)
				{
					mRibbonCaption = GetCaption(true);
				}
				return mRibbonCaption;
			}
		}

		[DatabaseColumn("Category", SqlDbType.NVarChar, 100, HumanReadableIndex = 1, IsDatabaseColumn = false, IsReadOnly = true)]
		public string Category
		{
			get
			{
				if(mCategory == null)
				{
					mCategory = GetCategory();
				}
				return mCategory;
			}
		}

		[DatabaseColumn("Subcategory", SqlDbType.NVarChar, 100, HumanReadableIndex = 2, IsReadOnly = true, IsLocalized = true)]
		public string Subcategory
		{
			get
			{
				return GetColumnString("Subcategory");
			}
			set
			{
				SetColumnValueDirect("Subcategory", value);
			}
		}

		/// <summary>
		/// Produces "Type &gt; Category &gt; Subcategory &gt; Name", leaving out the subcategory
		/// segment when it is null.
		/// </summary>
		public override string ToString()
		{
			StringBuilder itemDescription = new StringBuilder();

			itemDescription.Append(AccessibleType).Append(" > ");
			itemDescription.Append(Category).Append(" > ");
			if (Subcategory != null)
			{
				itemDescription.Append(Subcategory).Append(" > ");
			}
			itemDescription.Append(Name);

			return itemDescription.ToString();
		}

		/// <summary>
		/// Commands use the ribbon or the menu path. Destinations use a fixed label for the main
		/// form or, in cloud deployments, for the report warehouse, and otherwise their descriptor.
		/// The result is empty when no destination is found.
		/// </summary>
		private string GetCaption(bool isRibbonCaption)
		{
			string ret = string.Empty;

			if (AccessibleType != AccessibleObject.TypeDestination)
			{
				if (isRibbonCaption)
					ret = GetRibbonCaption();
				else
					ret = GetMenuCaption();
			}
			else
			{
				ActionDestination destination = GetActionDestination();
				if(destination != null)
				{
					if (destination.DestinationType.Name == "frmMainDialog")
					{
						ret = UIContent.AccessControlMainFormDescription;
					}
					else if (destination.DestinationType.Name == "ReportWarehouseDialog" && AppConfiguration.Instance.IsCloudDeployment)
					{
						ret = UIContent.AccessibleObjectConnectedAnalytics;
					}
					else
					{
						ret = destination.Descriptor;
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Prepends each parent caption, e.g. action "Copy" under parent "Edit" gives "Edit &gt;
		/// Copy"; the result is empty when the identifier resolves to no action.
		/// </summary>
		internal string GetMenuCaption()
		{
			string ret = string.Empty;

			Action action = GetAction();

			if (action != null)
			{
				ret = action.CleanCaption;
				while (action.Parent != null)
				{
					action = action.Parent;
					ret = action.CleanCaption + " > " + ret;
				}
			}

			return ret;
		}

		/// <summary>
		/// For register commands, the ribbon is looked up on the factory's editing register dialog,
		/// falling back to the register dialog of the factory's main relation column.
		/// </summary>
		internal string GetRibbonCaption()
		{
			string ret = string.Empty;
			Action action = null;
			try
			{
				BusinessObjectFactory factory;
				action = GetAction(out factory);
				if (action != null)
				{
					Type consumerType = action.TypeOfConsumer;
					if (AccessibleType == AccessibleObject.TypeRegisterCommand)
					{
						consumerType = factory.GetRegisterDialogTypeForEditing();
						if (consumerType == null)
						{
							// fix possible NPE here when working with exception dialog
							if (factory.MainRelationColumn?.Factory.GetRegisterDialogType() != null)
							{
								consumerType = factory.MainRelationColumn.Factory.GetRegisterDialogType();
							}
						}
					}

					ret = AccessibleObject.GetRibbonPath(consumerType, action);
				}
            }
			catch (Exception ex)
			{
				LogManager.Log(Level.Error, ex);
			}
			return Customize(action, ret);
		}

		/// <summary>
		/// Applies three adjustments in order: regroup certain items out of the "Others" group,
		/// move certain main-dialog items to the File or Tools tab, and rebase report items onto
		/// the Estimate Reports group.
		/// </summary>
		private string Customize(Action action, string caption)
		{
			if (action == null)
				return caption;

			string frmMainDialog_mainGrp = DefaultRibbonCaptions.frmMainDialog_grpOthers ?? "";

			// Everything in the Others group needs to go to a new group
			if (caption != null && caption.Contains(frmMainDialog_mainGrp))
			{
				switch (action.Identifier)
				{
					case "HDLibraryRestore":
					case "HDLibraryArchive":
					case "HDLibraryMerge":
					case "ToolsSystemBackup":
					case "ToolsSystemRestore":
					case "TemplateJobArchive":
					case "TemplateJobRestore":
					case "FileArchive":
					case "FileRestore":
					case "FileMerge":
						return caption.Replace(frmMainDialog_mainGrp, DefaultRibbonCaptions.frmMainDialog_FileArchiveRestore);
					case "FileTemplateJobsRegister":
						return caption.Replace(frmMainDialog_mainGrp, DefaultRibbonCaptions.frmMainDialog_templatesManage);
					case "CreateJobSnapshot":
						return caption.Replace(frmMainDialog_mainGrp, DefaultRibbonCaptions.frmMainDialog_snapshotsManage);
					case "FileArchiveRestore":
						// Removes the group caption together with the " > " that follows it (hence
						// the length plus 3), leaving the remaining path.
						return caption.Remove(caption.IndexOf(frmMainDialog_mainGrp), frmMainDialog_mainGrp.Length + 3);
					case "FileSnapshotManager":
						return caption.Replace(frmMainDialog_mainGrp, DefaultRibbonCaptions.frmMainDialog_snapshotsManage);
				}
			}

			// Things that need to be moved to a different tab
			if (action.TypeOfConsumer.Name == "frmMainDialog")
			{
				switch (action.Identifier)
				{
					case "FileNewJob":
					case "FileNewDrarotroJob":
					case "FileNewCopyArchived":
					case "FileNewJobFromSnapshot":
					case "FileNewJobFromTemplate":
					case "CustomImportUSCostJob":
					case "FileNewBidWizard":
					case "FileNewCopyAll":
						return (DefaultRibbonCaptions.frmMainDialog_rpFile + " > "
								+ DefaultRibbonCaptions.frmMainDialog_FileNew + " > "
								+ caption);
					case "FileNew":
					case "OpenJob":
					case "CloseJob":
					case "Settings":
					case "CloseAllJobs":
					case "Exit":
						return (DefaultRibbonCaptions.frmMainDialog_rpFile + " > "
								+ caption);
					case "OpenLibrary":
						return (DefaultRibbonCaptions.frmMainDialog_rpFile + " > "
								+ DefaultRibbonCaptions.frmMainDialog_OpenLibrary);
					case "SaveJob":
						return (DefaultRibbonCaptions.frmMainDialog_rpFile + " > "
								+ DefaultRibbonCaptions.frmMainDialog_SaveJob);
					case "ManageSavedViews":
						return (DefaultRibbonCaptions.frmMainDialog_rpTools + " > "
								+ DefaultRibbonCaptions.frmMainDialog_ManageSavedViews);
				}
			}

			// Everything in the Estimate Reports menu needs to go to Estimate Reports group
			string menuCaption = GetMenuCaption();
			if (action.TypeOfConsumer.Name == "frmMainDialog"
				&& IsActionIndentifierAnAncestor(action, UIContent.AccessibleObjectReport))
			{
				frmMainDialog_mainGrp = UIContent.AccessibleObjectReport + " > ";
				// Only when the menu path starts with the report prefix; otherwise the caption is
				// returned unchanged.
				if (menuCaption.StartsWith(frmMainDialog_mainGrp))
				{
					caption = DefaultRibbonCaptions.frmMainDialog_grpEstimateReports + " > " +
							  menuCaption.Substring(frmMainDialog_mainGrp.Length);
				}
			}
			return caption;
		}

		/// <summary>
		/// Checks the action itself and then each parent in turn, returning true on the first
		/// identifier that matches.
		/// </summary>
		private bool IsActionIndentifierAnAncestor(Action action, string identifier)
		{
			bool found = false;

			while (action != null)
			{
				if (action.Identifier == identifier)
				{
					found = true;
					break;
				}
				action = action.Parent;
			}

			return found;
		}

		/// <summary>
		/// Destinations take the category of their parent when they are child destinations.
		/// Register commands use the descriptor of the destination registered for the factory's
		/// register dialog, falling back to the factory's name. Other commands use a fixed label
		/// for the main form or the cloud report warehouse, then a form caption resource keyed by
		/// the consumer type name, then the destination descriptor.
		/// </summary>
		private string GetCategory()
		{
			string ret = string.Empty;
			List<string> identifiers = new List<string>(ActionIdentifier.Split('|'));

			if (AccessibleType == AccessibleObject.TypeDestination)
			{
				ActionDestination destination = GetActionDestination();
				if (destination is ChildActionDestination)
				{
					destination = ((ChildActionDestination) destination).Parent;
				}
				if(destination != null)
				{
					if (destination.DestinationType.Name == "frmMainDialog")
					{
						ret = UIContent.AccessControlMainFormDescription;
					}
					else if (destination.DestinationType.Name == "ReportWarehouseDialog" && AppConfiguration.Instance.IsCloudDeployment)
					{
						ret = UIContent.AccessibleObjectConnectedAnalytics;
					}
					else
					{
						ret = destination.Descriptor;
					}
				}
			}
			else
			{
				BusinessObjectFactory factory;
				Action action = GetAction(out factory);
				// A register command without a factory gets an empty category, because every
				// register branch below dereferences the factory.
				if (action != null && (factory != null || AccessibleType != TypeRegisterCommand))
				{
					if (AccessibleType == TypeRegisterCommand)
					{
						Type type = factory.GetRegisterDialogType();
						if (type == null && factory.MainRelationColumn != null)
						{
							type = factory.MainRelationColumn.Factory.GetRegisterDialogType();
						}
						ActionDestination checkObj = ActionDestinationRepository.Instance.GetActionDestination(type);
						if (checkObj != null)
						{
							ret = checkObj.Descriptor;
						}
						else
						{
							ret = factory.HumanReadableName;
						}
					}
					else if (action.TypeOfConsumer.Name == "frmMainDialog")
					{
						ret = UIContent.AccessControlMainFormDescription;
					}
					else if(action.TypeOfConsumer.Name == "ReportWarehouseDialog" && AppConfiguration.Instance.IsCloudDeployment)
					{
						ret = UIContent.AccessibleObjectConnectedAnalytics;
					}
                    else
                    {
                        ret = DefaultFormCaptions.ResourceManager.GetString(action.TypeOfConsumer.Name);

                        if (string.IsNullOrEmpty(ret))
                        {
                            ActionDestination checkObj = ActionDestinationRepository.Instance.GetActionDestination(action.TypeOfConsumer);
						    if (checkObj != null)
						    {
							    ret = checkObj.Descriptor;
							}
					    }
				    }
                }
			}
			return ret;
		}

		/// <summary>
		/// Empty when the type is not a register command or the table part of the identifier names
		/// no known factory.
		/// </summary>
		private string GetRegisterCommandSubcategory()
		{
			string subcategory = string.Empty;

			if (AccessibleType == AccessibleObject.TypeRegisterCommand)
			{
				BusinessObjectFactory factory;
				Action action = GetAction(out factory);

				if (factory != null)
				{
                    subcategory = factory.HumanReadableName;
				}
			}

			return subcategory;
		}

		internal Action GetAction()
		{
			BusinessObjectFactory factory;
			return GetAction(out factory);
		}

		/// <summary>
		/// ActionIdentifier is '|'-separated. The first and last parts are passed to the
		/// repository, and a single-part identifier passes the same value twice. For register
		/// commands the first part is a table name used to find the factory, and the action
		/// identifier is the second part, so at least two parts are required; e.g. "T|Delete" gives
		/// factory T and identifiers "Delete", "Delete".
		/// </summary>
		private Action GetAction(out BusinessObjectFactory factory)
		{
			Action action = null;
			factory = null;

			if (AccessibleType != AccessibleObject.TypeDestination)
			{
				List<string> identifiers = new List<string>(ActionIdentifier.Split('|'));
				string identifier = identifiers[0];
				string identifier2 = identifiers[identifiers.Count-1];

				if (AccessibleType == AccessibleObject.TypeRegisterCommand)
				{
					string tableName = identifiers[0];
					factory = BusinessObjectManager.Instance.GetFactory(tableName);
					identifier = identifiers[1];
				}
				action = ActionRepository.Instance.GetAction(identifier, identifier2);
			}
			return action;
		}

		/// <summary>
		/// Only destinations resolve here, using the whole ActionIdentifier as the key; commands
		/// always get null.
		/// </summary>
		internal ActionDestination GetActionDestination()
		{
			ActionDestination destination = null;
			if (AccessibleType == AccessibleObject.TypeDestination)
			{
				destination = ActionDestinationRepository.Instance.GetActionDestination(ActionIdentifier);
			}
			return destination;
		}
	}
}
