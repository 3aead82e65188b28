/*
 * Builds timesheets from assignment data that a server plugin returns. CreateFromAssignments
 * checks that a consumer for RequestType is connected. It then joins the employees' identification
 * numbers into one string and sends that string, with the date range, as a "GetAssignmentsWork"
 * request. If the reply is an XML string, it is passed to CreateFromAssignmentsWork through
 * BusinessObjectFactory.RequestWork. That method groups the rows by employee and makes one
 * timesheet per employee, either for each day or for the whole range, adding cost item progress
 * and detail records. The caller then saves the returned timesheets to the library job and
 * refreshes the main window.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;

using TalvoNix.DataAccess;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.JobServices;
using TalvoNix.NetworkServices.Common;

namespace TalvoNix.TimesheetServices
{
	public class AssignmentUtil
	{
		public const string RequestType = "AssignmentPluginRequest";

		/// <summary>
		/// Returns true only when at least one connected consumer is registered for RequestType. A
		/// count of zero makes CreateFromAssignments show a message and stop.
		/// </summary>
		internal static bool CheckForServerPlugin()
		{
			return 0 < BusinessObjectFactory.ServerProxy.CheckForConnectedConsumers(RequestType);
		}

		public static void CreateFromAssignments(DateTime rangeStart, DateTime rangeEnd, ArrayList employees, bool eachDay, bool populateForeman)
		{
			if (!AssignmentUtil.CheckForServerPlugin())
			{
				Utility.MessageBoxShow(UIContent.AssignmentUtilErrorCannotConnectToServer);
				return;
			}

			if (employees.Count == 0)
			{
				return;
			}

			try
			{
				Guid foremanUid = Guid.Empty;
				StringBuilder resourceIds = new StringBuilder();
				foreach (ActualResource res in employees)
				{
					if (foremanUid == Guid.Empty)
					{
						foremanUid = res.UID;
					}

					if (resourceIds.Length > 0)
					{
						resourceIds.Append(", ");
					}

					// Each identification number goes through PrepForSql before it is joined, so
					// three employees give three prepared values separated by two ", " separators.
					resourceIds.Append(DataAccessManager.PrepForSql(res.IdentificationNumber));
				}

				// The server-side work receives the values in this order: the id list, then the
				// start, then the end.
				object[] values = new object[3] { resourceIds.ToString(), rangeStart, rangeEnd };
				IServerProxy sp = BusinessObjectFactory.ServerProxy;
				Request req = new Request(sp.ClientUID, AssignmentUtil.RequestType, true,
					null, new Guid[1] { sp.ClientUID }, null, null);
				req.Data = new WorkRequest(null, "GetAssignmentsWork", null, null, values);
				object reply = sp.Send(req, false);
				// The reply is either an Exception, which is logged and handled, or a string,
				// which is processed; a reply of any other type is ignored.
				if (reply is Exception)
				{
					Exception ex = (Exception)reply;
					LogManager.Log(ex);
					ErrorHandler.Instance.HandleException(ex);
				}
				else if (reply is string)
				{
					string data = (string)reply;
					// The reply is searched for the text "<Table>" rather than parsed; if it is
					// missing, the code treats it as having no assignments.
					if (!data.Contains("<Table>"))
					{
						Utility.MessageBoxShow(UIContent.AssignmentUtilErrorNoAssignmentsExist);
						return;
					}

					Job job = JobFactory.LibraryJob;

					// CreateFromAssignmentsWork is called by name on AssignmentUtil, so these six
					// arguments must match its parameters in number, order and type.
					ArrayList items =
						(ArrayList)BusinessObjectFactory.RequestWork(new Job[1] { job }, typeof(AssignmentUtil),
						"CreateFromAssignmentsWork", true, true, new object[6] { job, data, rangeStart, rangeEnd, eachDay, populateForeman });

					// add newly created timesheets to the library
					if (items.Count > 0)
					{
						TimesheetFactory.GetFactory().Save(job, items, false);
						DialogManager.Instance.RefreshMainMdiWindow();
					}
				}
			}
			catch (Exception ex)
			{
				LogManager.Log(ex);
				ErrorHandler.Instance.HandleException(ex);
			}
		}

		/// <summary>
		/// Returns timesheets that are not yet saved; CreateFromAssignments saves them only when
		/// the list is not empty.
		/// </summary>
		private static ArrayList CreateFromAssignmentsWork(Job job, string xmlString, DateTime rangeStart, DateTime rangeEnd, bool eachDay, bool populateForeman)
		{
			ArrayList items = new ArrayList();

			DataSet data = new DataSet();
			data.ReadXml(new StringReader(xmlString));
			// If the XML holds no tables, the method returns an empty list.
			if (0 < data.Tables.Count)
			{
				// build hash table of employee/rows results
				Hashtable employees = new Hashtable();
				foreach (DataRow dr in data.Tables[0].Rows)
				{
					// Rows are grouped by IdentificationNumber. Because a Hashtable's Values have
					// no fixed order, the order of timesheets within a day follows hash order.
					string id = Convert.ToString(dr["IdentificationNumber"]);
					if (!employees.ContainsKey(id))
					{
						employees[id] = new ArrayList();
					}

					((ArrayList)employees[id]).Add(dr);
				}

				// get the list of days
				ArrayList days = new ArrayList();
				if (eachDay)
				{	// create a range for each individual day
					// The loop includes both ends, so a range from the 1st to the 3rd gives three
					// days. Each day keeps rangeStart's time of day.
					for (DateTime day = rangeStart; day <= rangeEnd; day = day.AddDays(1))
					{
						days.Add(day);
					}
				}
				else
				{	// create just one timesheet for the full range
					// DateTime.MinValue marks whole-range mode: every row matches, and the period
					// runs from rangeStart to rangeEnd.
					days.Add(DateTime.MinValue);
				}

				// create each timesheet
				using (TimesheetBatchHelper hlpr = new TimesheetBatchHelper(job))
				{
					foreach (DateTime day in days)
					{
						foreach (ArrayList empRows in employees.Values)
						{
							// select the rows for this day for the employee
							ArrayList employeeRows = new ArrayList();
							foreach (DataRow dr in empRows)
							{
								// Only Start is cut to its date. A row with Start at 08:00 on the
								// 2nd and Finish at 17:00 on the 2nd matches the day 2nd 00:00,
								// because the 2nd is on or after the Start date and 00:00 is
								// before 17:00.
								if (day == DateTime.MinValue ||
									(day >= Convert.ToDateTime(dr["Start"]).Date &&
									day <= Convert.ToDateTime(dr["Finish"])))
								{
									employeeRows.Add(dr);
								}
							}

							if (employeeRows.Count == 0)
							{
								continue;
							}

							// get the resource for this employee (use any row)
							DataRow aRow = (DataRow)employeeRows[0];

							ActualResource foreman = null;
							if (populateForeman)
							{
								// The foreman is looked up by the employee's own identification
								// number, so the employee becomes the timesheet's foreman.
								string id = Convert.ToString(aRow["IdentificationNumber"]) ?? "";
								foreman = ActualResourceFactory.GetFactory().GetActualResource(job, id);
							}

							// create a timesheet for this employee
							Timesheet ts = CreateTimesheet(job, foreman,
								(day == DateTime.MinValue ? rangeStart : day),
								(day == DateTime.MinValue ? rangeEnd : day));

							items.Add(ts);

							// pciUids keeps one progress record per cost item on each timesheet,
							// and resUids keeps one detail per resource.
							Hashtable pciUids = new Hashtable();
							ArrayList resUids = new ArrayList();

							foreach (DataRow dr in employeeRows)
							{
								// get the cost item for this row
								PublishedCostItem pci = AssignmentUtil.GetPublishedCostItem(job, dr);

								// A row with no matching published cost item gets no progress
								// record but can still add a detail.
								if (pci != null)
								{
									// create cost item progress record
									CostItemProgress cip = (CostItemProgress)pciUids[pci.UID];
									if (cip == null)
									{
										cip = AssignmentUtil.AddCostItemProgress(ts, pci);
										pciUids[pci.UID] = cip;
									}
								}

								// create the time sheet detail record
								string groupCode = Convert.ToString(dr["GroupID"]) ?? "";
								ActualResource res = ActualResourceFactory.GetFactory().GetActualResource(job, GetGuid(dr, "ActualResourceUID"));
								// If ActualResourceUID does not resolve to a resource, the lookup
								// falls back to MemberActualResourceUID.
								if (res == null) res = ActualResourceFactory.GetFactory().GetActualResource(job, GetGuid(dr, "MemberActualResourceUID"));
								if (res != null && (resUids.IndexOf(res.UID) < 0))
								{
									AssignmentUtil.AddTimesheetDetail(ts, res, groupCode);
									resUids.Add(res.UID);
								}
							}
						}
					}
				}
			}

			return items;
		}

		private static Guid GetGuid(DataRow row, string fieldName)
		{
			Guid guid = Guid.Empty;
			// A missing column, a DBNull or blank text gives Guid.Empty. Any other text that is
			// not in Guid format makes the Guid constructor throw.
			if (row.Table.Columns.Contains(fieldName) && !row.IsNull(fieldName))
			{
				string strGuid = (Convert.ToString(row[fieldName]) ?? "").Trim();
				if (strGuid.Length > 0)
				{
					guid = new Guid(strGuid);
				}
			}
			return guid;
		}

		private static PublishedCostItem GetPublishedCostItem(Job job, DataRow row)
		{
			Guid itemUID = GetGuid(row, "CostItemUID");
			// Candidate items are fetched by ItemUID. The first one whose PublishedJobUID equals
			// the row's jobuid is returned, or null if none does.
			ArrayList pcis = PublishedCostItemFactory.GetFactory().GetBusinessObjects(job, "ItemUID", itemUID);

			Guid jobUID = GetGuid(row, "jobuid");
			PublishedCostItem pciMatch = null;

			foreach (PublishedCostItem pci in pcis)
			{
				if (pci.PublishedJobUID == jobUID)
				{
					pciMatch = pci;
					break;
				}
			}

			return pciMatch;
		}

		private static Timesheet CreateTimesheet(Job job, ActualResource foreman, DateTime start, DateTime finish)
		{
			Timesheet ts = TimesheetFactory.GetFactory().CreateTimesheet(job);
			ts.PeriodStart = start;
			ts.PeriodEnd = finish;
			if (foreman != null) ts.ForemanUID = foreman.UID;
			return ts;
		}

		private static CostItemProgress AddCostItemProgress(Timesheet timesheet, PublishedCostItem pci)
		{
			// create the cost item progress record
			CostItemProgress cip;
			// With no cost item, the record is created and both its job and phase codes are set to
			// the unknown-code text.
			if (pci == null)
			{	// create unknown cost code progress record
				cip = CostItemProgressFactory.GetFactory().CreateCostItemProgress(timesheet.JobAttachedTo, timesheet);
				cip.JobCode = UIContent.AssignmentUtilCodeUnknown;
				cip.PhaseCode = UIContent.AssignmentUtilCodeUnknown;
			}
			else
			{	// create the record using the published cost item provided
				cip = CostItemProgressFactory.GetFactory().CreateCostItemProgress(timesheet.JobAttachedTo, timesheet,
					pci);
			}

			return cip;
		}

		private static void AddTimesheetDetail(Timesheet timesheet, ActualResource actualResource, string groupID)
		{
			Job job = timesheet.JobAttachedTo;

			TimesheetDetail detail = timesheet.InsertDetail(actualResource, false);
			// An empty group string leaves GroupCode unset; because Convert.ToString turns DBNull
			// into an empty string, null GroupID values also land here.
			if (groupID.Length > 0)
			{
				detail.SetColumnValueDirect("GroupCode", groupID, false);
			}
		}
	}
}
