/*
 * Turns a serialized integration work order into a serialized reply. ProcessData reads the request
 * type and a pipe-separated list of entity names, parsed into EntityFlags, and returns an XSD, the
 * catalog of supported entities, a project list or one job's data. Schema replies are narrowed by
 * walking the reflected type graph under Response and marking with XmlIgnore each property whose
 * mapped entities don't match the request. Data replies pass through CreateResponse,
 * CreateJobResponse and CreateJobResponseInternal, which find and check the job, load it with
 * retries, run the caller's processor and close the jobs again. A static lock and counter share
 * one loaded library job across concurrent requests, and a request for the library job itself
 * waits until that counter is zero.
 */
using HD.Lasso.XmlSerialization.EntitySchema;
using HD.Lasso.XmlSerialization.WorkOrder;
using HD.MessageQueue.Common.Serialization;
using HD.MessageQueue.Common.Serialization.Entities;
using Field = HD.Lasso.XmlSerialization.EntitySchema.Field;
using static TalvoNix.CommonStrings.Tokens;
using TalvoNix.DataAccess;
using TalvoNix.DataProvider;
using TalvoNix.JobServices;
using TalvoNix.UtilityServices.Configuration;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace TalvoNix.MiteTec.Service
{
	/// <summary>
	/// Instance state is limited to the three cached retry settings; the library lock and its usage
	/// counter are static, so they are shared by every worker in the process.
	/// </summary>
	public class MiteTecWorker
	{
		/// <summary>
		/// GetEntityParamValue compares parameter names with ==, so these names must match the work
		/// order's parameters exactly, including case.
		/// </summary>
		private const string ProjectCodeParamName = "ProjectCode";

		private const string SaveIdParamName = "ProjectSaveId";

		/// <summary>
		/// Request types are compared case-sensitively in ProcessData; any other value gets the
		/// empty root element as its reply.
		/// </summary>
		private const string RequestTypeGetData = "GetData";

		private const string RequestTypeGetSchema = "GetSchema";

		/// <summary>
		/// Catalog returned by CreateEntityList in this order. Apart from ProjectList and
		/// ProjectProperties, each entry gets a schema only when its Name parses as an EntityFlags
		/// value. Each descriptor gets a new list holding the same ParameterMetadata objects.
		/// </summary>
		private static readonly List<EntityInfo> mSupportedEntities = new List<EntityInfo>
		{
			new EntityInfo
			{
				// ProcessData matches this name directly against the whole entity name string
				// instead of going through EntityFlags.
				Name = "EntityList",
				Caption = "Entity List",
				Description = "Entity List",
				IsStandalone = true
			},
			new EntityInfo
			{
				Name = "ActiveProjectsList",
				Caption = "Active Projects List",
				Description = "List of Active Projects Passed to the Data Provider",
				ExecutionParameters = new List<ParameterMetadata>
				{
					new ParameterMetadata
					{
						Name = "ProjectCode",
						Description = "Project Code",
						DataType = typeof(string).FullName,
						IsRequired = true
					}
				}
			},
			new EntityInfo
			{
				Name = "RequestedProjectList",
				Caption = "Requested Project List",
				Description = "List of Requested Projects Passed to the Data Provider",
				ExecutionParameters = new List<ParameterMetadata>
				{
					new ParameterMetadata
					{
						Name = "ProjectCode",
						Description = "Project Code",
						DataType = typeof(string).FullName,
						IsRequired = true
					}
				}
			},
			new EntityInfo
			{
				Name = "Configuration",
				Caption = "Configuration",
				Description = "Command: Set Adapter Configurations",
				ExecutionParameters = new List<ParameterMetadata>
				{
					new ParameterMetadata
					{
						Name = "AdapterSaveDirectory",
						Description = "Adapter Save Directory",
						DataType = typeof(string).FullName,
						IsRequired = true
					}
				}
			},
			new EntityInfo
			{
				Name = "ProjectList",
				Caption = "Project List",
				Description = "Project List"
			},
			new EntityInfo
			{
				Name = "ProjectProperties",
				Caption = "Project Properties",
				Description = "Project Properties",
				ExecutionParameters = new List<ParameterMetadata>
				{
					new ParameterMetadata
					{
						Name = "ProjectCode",
						Description = "Project Code",
						DataType = typeof(string).FullName,
						IsRequired = true
					},
					new ParameterMetadata
					{
						Name = "ProjectSaveId",
						Description = "Project Save Id",
						DataType = typeof(string).FullName,
						IsRequired = false
					}
				}
			},
			new EntityInfo
			{
				Name = "Project",
				Caption = "Project",
				Description = "Project",
				ExecutionParameters = new List<ParameterMetadata>
				{
					new ParameterMetadata
					{
						Name = "ProjectCode",
						Description = "Project Code",
						DataType = typeof(string).FullName,
						IsRequired = true
					},
					new ParameterMetadata
					{
						Name = "ProjectSaveId",
						Description = "Project Save Id",
						DataType = typeof(string).FullName,
						IsRequired = false
					}
				}
			},
			new EntityInfo
			{
				Name = "CurrentEstimate",
				Caption = "Current Estimate",
				Description = "Current Estimate",
				ExecutionParameters = new List<ParameterMetadata>
				{
					new ParameterMetadata
					{
						Name = "ProjectCode",
						Description = "Project Code",
						DataType = typeof(string).FullName,
						IsRequired = true
					},
					new ParameterMetadata
					{
						Name = "ProjectSaveId",
						Description = "Project Save Id",
						DataType = typeof(string).FullName,
						IsRequired = false
					}
				}
			},
			new EntityInfo
			{
				Name = "CurrentBudget",
				Caption = "Current Budget",
				Description = "Current Budget",
				ExecutionParameters = new List<ParameterMetadata>
				{
					new ParameterMetadata
					{
						Name = "ProjectCode",
						Description = "Project Code",
						DataType = typeof(string).FullName,
						IsRequired = true
					},
					new ParameterMetadata
					{
						Name = "ProjectSaveId",
						Description = "Project Save Id",
						DataType = typeof(string).FullName,
						IsRequired = false
					}
				}
			},
			new EntityInfo
			{
				Name = "OriginalBudget",
				Caption = "Original Budget",
				Description = "Original Budget",
				ExecutionParameters = new List<ParameterMetadata>
				{
					new ParameterMetadata
					{
						Name = "ProjectCode",
						Description = "Project Code",
						DataType = typeof(string).FullName,
						IsRequired = true
					},
					new ParameterMetadata
					{
						Name = "ProjectSaveId",
						Description = "Project Save Id",
						DataType = typeof(string).FullName,
						IsRequired = false
					}
				}
			},
			new EntityInfo
			{
				Name = "Forecast",
				Caption = "Forecast",
				Description = "Forecast",
				ExecutionParameters = new List<ParameterMetadata>
				{
					new ParameterMetadata
					{
						Name = "ProjectCode",
						Description = "Project Code",
						DataType = typeof(string).FullName,
						IsRequired = true
					},
					new ParameterMetadata
					{
						Name = "ProjectSaveId",
						Description = "Project Save Id",
						DataType = typeof(string).FullName,
						IsRequired = false
					}
				}
			},
			new EntityInfo
			{
				Name = "PreliminaryActuals",
				Caption = "Preliminary Actuals",
				Description = "Preliminary Actuals",
				ExecutionParameters = new List<ParameterMetadata>
				{
					new ParameterMetadata
					{
						Name = "ProjectCode",
						Description = "Project Code",
						DataType = typeof(string).FullName,
						IsRequired = true
					},
					new ParameterMetadata
					{
						Name = "ProjectSaveId",
						Description = "Project Save Id",
						DataType = typeof(string).FullName,
						IsRequired = false
					}
				}
			},
			new EntityInfo
			{
				Name = "Changes",
				Caption = "Changes",
				Description = "Changes",
				ExecutionParameters = new List<ParameterMetadata>
				{
					new ParameterMetadata
					{
						Name = "ProjectCode",
						Description = "Project Code",
						DataType = typeof(string).FullName,
						IsRequired = true
					},
					new ParameterMetadata
					{
						Name = "ProjectSaveId",
						Description = "Project Save Id",
						DataType = typeof(string).FullName,
						IsRequired = false
					}
				}
			},
			new EntityInfo
			{
				Name = "EarnedValue",
				Caption = "Earned Value",
				Description = "Earned Value",
				ExecutionParameters = new List<ParameterMetadata>
				{
					new ParameterMetadata
					{
						Name = "ProjectCode",
						Description = "Project Code",
						DataType = typeof(string).FullName,
						IsRequired = true
					},
					new ParameterMetadata
					{
						Name = "ProjectSaveId",
						Description = "Project Save Id",
						DataType = typeof(string).FullName,
						IsRequired = false
					}
				}
			},
			new EntityInfo
			{
				Name = "Schedule",
				Caption = "Schedule",
				Description = "Schedule",
				ExecutionParameters = new List<ParameterMetadata>
				{
					new ParameterMetadata
					{
						Name = "ProjectCode",
						Description = "Project Code",
						DataType = typeof(string).FullName,
						IsRequired = true
					},
					new ParameterMetadata
					{
						Name = "ProjectSaveId",
						Description = "Project Save Id",
						DataType = typeof(string).FullName,
						IsRequired = false
					}
				}
			},
			new EntityInfo
			{
				Name = "Global",
				Caption = "Global Data",
				Description = "Global (not project-specific) data"
			},
			new EntityInfo
			{
				Name = "AccountUtilizations",
				Caption = "Utilization Items",
				Description = "Account Code Utilizing Items",
				ExecutionParameters = new List<ParameterMetadata>
				{
					new ParameterMetadata
					{
						Name = "ProjectCode",
						Description = "Project Code",
						DataType = typeof(string).FullName,
						IsRequired = true
					},
					new ParameterMetadata
					{
						Name = "ProjectSaveId",
						Description = "Project Save Id",
						DataType = typeof(string).FullName,
						IsRequired = false
					}
				}
			},
			new EntityInfo
			{
				Name = "CostCategories",
				Caption = "Cost Categories",
				Description = "Cost Categories"
			},
			new EntityInfo
			{
				Name = "FieldDocumentTypes",
				Caption = "Field Document Types",
				Description = "Field Document Types"
			},
			new EntityInfo
			{
				Name = "ResourceTypes",
				Caption = "Resource Types",
				Description = "Resource Types"
			},
			new EntityInfo
			{
				Name = "ActualResources",
				Caption = "Actual Resources",
				Description = "Actual Resources (Employees / Machines)"
			}
		};

		/// <summary>
		/// Guards mLibraryUsedBy. It is also the monitor that a request for the library job waits
		/// on until no other request is using the library.
		/// </summary>
		private static readonly object mLibraryLock = new object();

		/// <summary>
		/// Number of requests for a loaded, non-library job that are currently using the shared
		/// library job. The first of them loads it and the last one closes it and pulses the
		/// monitor.
		/// </summary>
		private static int mLibraryUsedBy = 0;

		/// <summary>
		/// Null until the matching property is first read; GetJobLoadConfigParam then stores either
		/// the setting or the default here.
		/// </summary>
		private int? mLoadLockedJobRetryDelay;

		private int? mLoadLockedJobMaxRetries;

		private int? mLoadFailedJobRetryDelay;

		/// <summary>
		/// These defaults are used when the app setting is missing, isn't an integer, or is zero or
		/// negative.
		/// </summary>
		private const int DefaultLoadLockedJobRetryDelay = 15; //seconds

		private const int DefaultLoadLockedJobRetries = 10; //times

		private const int DefaultLoadFailedJobRetryDelay = 5; //seconds

		public byte[] ProcessData(byte[] input)
		{
			try
			{
				BusinessObjectDataExtensions.Initialize();
				// A null result skips every branch, and the reply is the empty root element.
				var workOrder = XmlUtility.DeserializeFromByteArray<IntegrationWorkOrder>(input);
				if (workOrder != null)
				{
					var requestType = workOrder.RequestType;
					var entityName = workOrder.EntityName;
					var entities = EntityFlags.None;

					if (!string.IsNullOrEmpty(entityName))
					{
						// Unknown names are dropped one at a time. For example,
						// "Schedule|Forecast|Foo" yields Schedule | Forecast, because Enum.Parse
						// throws for "Foo" and the catch ignores it.
						foreach (var entity in entityName.Split('|'))
						{
							try
							{
								entities |= (EntityFlags)Enum.Parse(typeof(EntityFlags), entity);
							}
							catch
							{
								// do nothing since the entity was not found in the list of EntityFlags
							}
						}
					}

					// GetSchema returns an XSD only for EntityList, ProjectList or at least one
					// parsed flag; otherwise it falls through to the empty root element.
					if (requestType == RequestTypeGetSchema)
					{
						// These comparisons use the whole entity name string, so
						// "ProjectList|Schedule" misses them and is handled through its parsed
						// flags instead.
						if (entityName == "EntityList")
						{
							return XmlUtility.CreateXsd<EntityDescriptorList>();
						}
						if (entityName == "ProjectList")
						{
							// The overrides are built for the ProjectList flag only, so the XSD
							// keeps just the properties mapped to that flag.
							return XmlUtility.CreateXsd<Response>(this.CreateXmlAttributeOverrides(EntityFlags.ProjectList));
						}
						if (entities != EntityFlags.None)
						{
							return XmlUtility.CreateXsd<Response>(this.CreateXmlAttributeOverrides(entities));
						}
					}
					else if (requestType == RequestTypeGetData)
					{
						if (entityName == "EntityList")
						{
							return this.CreateEntityListResponse(workOrder);
						}

						// Precedence is ProjectList, then Global, then the project entities. For
						// example, "Global|Schedule" produces only the global reply, and any
						// project code parameter is ignored.
						if (entityName == "ProjectList" || entities != EntityFlags.None)
						{
							Response response = null;
							if (entityName == "ProjectList")
							{
								response = this.CreateJobListResponse();
							}
							else if (entities.IsSet(EntityFlags.Global))
							{
								// The library job code makes CreateJobResponse take the library
								// lock and wait until no other request is using the library. A
								// null save id means the save-id check never skips the load.
								response = this.CreateResponse<GlobalContext, GlobalResponse>(
									"HDLibrary",
									null,
									EntityFlags.Global,
									(context, libraryJob) => context.CreateResponse(libraryJob, EntityFlags.Global),
									(r, jr) => r.Global = jr
								);
							}
							else
							{
								// When ProjectCode is absent this is null. CreateJobResponse then
								// skips the job lookup, and the processor runs with a null job and
								// a null library job.
								var projectCode = this.GetEntityParamValue(workOrder, MiteTecWorker.ProjectCodeParamName);
								var saveId = this.GetEntityParamValue(workOrder, SaveIdParamName);
								response = this.CreateResponse<JobContext, JobResponse>(
									projectCode,
									saveId,
									entities,
									(context, libraryJob) => context.CreateResponse(libraryJob, entities),
									(r, jr) => r.Project = jr
								);
							}
							return XmlUtility.SerializeToByteArray(response, true);
						}
					}
				}
				// Fallback reply for a null work order, an unknown request type, or entity names
				// that match nothing.
				return XmlUtility.ToByteArray(new XElement("root"));
			}
			finally
			{
				// Sits in the finally block, so a forced collection runs after every request,
				// including requests that end with an exception.
				GC.Collect();
			}
		}

		/// <summary>
		/// Collects every type reachable from type through its public properties into
		/// overrideTypes, which is created on first use. The set check stops the recursion on types
		/// already visited, so cycles end. A generic property contributes only its first type
		/// argument (List&lt;T&gt; gives T). Types named by XmlElement and XmlArrayItem attributes
		/// are added as well, so derived element types get overrides too.
		/// </summary>
		private void GetOverrideTypes(Type type, EntityFlags entities, ref HashSet<Type> overrideTypes)
		{
			// With no flags requested, overrideTypes is left unchanged, so
			// CreateXmlAttributeOverrides returns null.
			if (entities != EntityFlags.None)
			{
				if (overrideTypes == null)
				{
					overrideTypes = new HashSet<Type>();
				}

				if (!overrideTypes.Contains(type))
				{
					overrideTypes.Add(type);

					var fieldTypes = new HashSet<Type>();
					foreach (var property in type.GetProperties())
					{
						var fieldType = property.PropertyType;
						if (BusinessObjectDataExtensions.GetCustomAttribute<XmlIgnoreAttribute>(fieldType) == null)
						{
							if (fieldType.IsGenericType)
							{
								var fType = fieldType.GetGenericArguments().FirstOrDefault();
								if (fType != null)
								{
									fieldTypes.Add(fType);
								}
							}
							else
							{
								fieldTypes.Add(fieldType);
							}

							fieldTypes
								.UnionWith(
									property
										.GetCustomAttributes(typeof(XmlElementAttribute), false)
										.OfType<XmlElementAttribute>()
										.Select(a => a.Type)
										.Where(t => t != null)
								);

							fieldTypes
								.UnionWith(
									property
										.GetCustomAttributes(typeof(XmlArrayItemAttribute), false)
										.OfType<XmlArrayItemAttribute>()
										.Select(a => a.Type)
										.Where(t => t != null)
								);
						}
					}

					// Types in System namespaces, such as string or DateTime, are not walked
					// further.
					foreach (var fieldType in fieldTypes.Where(t => !t.Namespace.StartsWith("System")))
					{
						this.GetOverrideTypes(fieldType, entities, ref overrideTypes);
					}
				}
			}
		}

		/// <summary>
		/// For each property of type, the property's type is unwrapped to its first generic
		/// argument and checked for MappedTable and MappedProperty. When either attribute's
		/// Entities fails IsSet for the requested flags, the property is given an XmlIgnore
		/// override. Properties whose type carries neither attribute are kept.
		/// </summary>
		private void CreateXmlAttributeOverrides(Type type, EntityFlags entities, ref XmlAttributeOverrides overrides)
		{
			if (entities != EntityFlags.None)
			{
				foreach (var property in type.GetProperties())
				{
					var fieldType = property.PropertyType;
					if (BusinessObjectDataExtensions.GetCustomAttribute<XmlIgnoreAttribute>(fieldType) == null)
					{
						if (fieldType.IsGenericType)
						{
							fieldType = fieldType.GetGenericArguments().FirstOrDefault();
						}

						if (fieldType != null)
						{
							var mappedTable = BusinessObjectDataExtensions.GetCustomAttribute<MappedTableAttribute>(fieldType);
							var mappedProperty = BusinessObjectDataExtensions.GetCustomAttribute<MappedPropertyAttribute>(fieldType);
							if ((mappedTable != null && !mappedTable.Entities.IsSet(entities)) || (mappedProperty != null && !mappedProperty.Entities.IsSet(entities)))
							{
								// Created lazily, so a null result means no property of any walked
								// type was excluded.
								if (overrides == null)
								{
									overrides = new XmlAttributeOverrides();
								}

								overrides.Add(type, property.Name, new XmlAttributes
								{
									XmlIgnore = true
								});
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Two passes: first collect all types reachable from Response, then add the XmlIgnore
		/// overrides for each of them. The result is null when entities is None or when nothing
		/// needed excluding.
		/// </summary>
		internal XmlAttributeOverrides CreateXmlAttributeOverrides(EntityFlags entities)
		{
			HashSet<Type> overrideTypes = null;
			this.GetOverrideTypes(typeof(Response), entities, ref overrideTypes);

			XmlAttributeOverrides overrides = null;
			if (overrideTypes != null)
			{
				foreach (var type in overrideTypes)
				{
					this.CreateXmlAttributeOverrides(type, entities, ref overrides);
				}
			}

			return overrides;
		}

		/// <summary>
		/// Looks up the tag on the library job by uid and returns its Code, or null when no tag is
		/// found.
		/// </summary>
		private string GetJobPropertiesTagInfo(Guid uid)
		{
			var job = JobFactory.LibraryJob;

			var tag = UserTagFactory.GetFactory().GetUserTag(job, uid);
			return tag?.Code;
		}

		/// <summary>
		/// Builds the ProjectList reply from all jobs except the library job, templates and
		/// snapshots. Each job's tag UIDs are turned into tag codes through
		/// GetJobPropertiesTagInfo.
		/// </summary>
		private Response CreateJobListResponse()
		{
			var adapterResponse = new Response();
			try
			{
				adapterResponse.ProjectList = new JobList
				{
					Jobs = JobFactory.GetFactory().GetAllJobs()
						.Where(j => !j.IsLibraryJob && !j.IsTemplate && (j.GetBusinessObjectPropertyValue(j.Factory.GetColumnInfo("IsSnapshot")) == null || !(bool)j.GetBusinessObjectPropertyValue(j.Factory.GetColumnInfo("IsSnapshot"))))
						.Select(
							j => new JobDescriptor
							{
								Code = j.Code,
								Description = j.Description,
								UID = j.UID,
								SaveId = j.SaveID,
								Tag1 = this.GetJobPropertiesTagInfo(j.OptCustomerTagUID),
								Tag2 = j.OptPlant,
								Tag3 = j.OptCity,
								Tag5 = j.OptOldContract,
								Tag6 = j.OptNewContract,
								Tag7 = j.OptSWO,
								Tag8 = this.GetJobPropertiesTagInfo(j.OptEstimatorTagUID),
								Tag9 = this.GetJobPropertiesTagInfo(j.OptDistrictOfficeTagUID),
								Tag10 = this.GetJobPropertiesTagInfo(j.OptSalesOfficeTagUID),
								Tag11 = this.GetJobPropertiesTagInfo(j.OptJobStatusTagUID),
								Tag12 = this.GetJobPropertiesTagInfo(j.OptNew2TagUID),
								Tag13 = this.GetJobPropertiesTagInfo(j.OptBidTypeTagUID),
								Tag24 = j.OptNew5
							}
						)
						.ToList()
				};
				// Set only when the whole query and projection finish; any exception instead
				// yields 500.
				adapterResponse.StatusCode = 200;
			}
			catch (Exception ex)
			{
				adapterResponse.StatusCode = 500;
				// Walks the inner-exception chain and adds two entries per level, the message
				// followed by the stack trace.
				for (var curEx = ex; curEx != null; curEx = curEx.InnerException)
				{
					if (adapterResponse.Messages == null)
					{
						adapterResponse.Messages = new List<string>();
					}

					adapterResponse.Messages.Add(curEx.Message);
					adapterResponse.Messages.Add(curEx.StackTrace);
				}
			}
			finally
			{
				// Runs in finally, so versions and EntityNames are set on success and on failure.
				// Version is CurrentVersion in a cloud deployment and DisplayVersion otherwise.
				adapterResponse.Version = AppConfiguration.Instance.IsCloudDeployment ? AppConfiguration.CurrentVersion : AppConfiguration.DisplayVersion;
				adapterResponse.AppVersion = AppConfiguration.CurrentVersion;
				adapterResponse.EntityNames = new List<string>
				{
					"ProjectList"
				};
			}

			return adapterResponse;
		}

		private byte[] CreateEntityListResponse(IntegrationWorkOrder workOrder)
		{
			return XmlUtility.SerializeToByteArray(this.CreateEntityList(), true);
		}

		/// <summary>
		/// Returns the value of the first parameter with exactly this name, so duplicates after it
		/// are ignored. Returns null for a null work order, a missing parameter list or no match.
		/// </summary>
		private string GetEntityParamValue(IntegrationWorkOrder workOrder, string paramName)
		{
			if (workOrder != null && workOrder.EntityParameters != null)
			{
				var param = workOrder.EntityParameters.FirstOrDefault(p => p.Name == paramName);
				if (param != null)
				{
					return param.Value;
				}
			}

			return null;
		}

		/// <summary>
		/// Turns each catalog entry into a descriptor. ProjectList gets a hand-built single table
		/// whose Code and Description lengths come from the job factory's column info.
		/// ProjectProperties is described from JobData. Every other entry is described from the
		/// types of its parsed EntityFlags value.
		/// </summary>
		private EntityDescriptorList CreateEntityList()
		{
			var entityList = new EntityDescriptorList
			{
				EntityDescriptors = new List<EntityDescriptor>()
			};

			foreach (var entityDef in mSupportedEntities)
			{
				var entityDescriptor = new EntityDescriptor
				{
					Name = entityDef.Name,
					IsStandalone = entityDef.IsStandalone,
					Caption = entityDef.Caption,
					Description = entityDef.Description,
					ExecutionParameters = entityDef.ExecutionParameters?.ToList()
				};
				if (entityDef.Name == "ProjectList")
				{
					entityDescriptor.Schema = new EntitySchema
					{
						Tables = new List<Table>
						{
							new Table
							{
								Name = "Project",
								Caption = "Project",
								IsHierarchical = false,
								Fields = new List<Field>
								{
									new Field
									{
										Name = "Code",
										Caption = "Code",
										DataType = typeof(string).FullName,
										IsRequired = true,
										MaxLength = JobFactory.GetFactory().GetColumnInfo("Code").Length,
										MaxLengthSpecified = true
									},
									new Field
									{
										Name = "Description",
										Caption = "Description",
										DataType = typeof(string).FullName,
										IsRequired = true,
										MaxLength = JobFactory.GetFactory().GetColumnInfo("Description").Length,
										MaxLengthSpecified = true
									}
								}
							}
						}
					};
				}
				else if (entityDef.Name == "ProjectProperties")
				{
					entityDescriptor.Schema = this.CreateEntitySchema(new[]
					{
						typeof(JobData)
					});
				}
				else
				{
					try
					{
						// Names that don't parse, and any exception from building the schema,
						// leave Schema null while the descriptor is still added.
						var entityFlag = (EntityFlags)Enum.Parse(typeof(EntityFlags), entityDef.Name);
						if (entityFlag != EntityFlags.None)
						{
							var types = entityFlag.GetAllTypes();
							entityDescriptor.Schema = this.CreateEntitySchema(types);
						}
					}
					catch
					{
						// do nothing
					}
				}

				entityList.EntityDescriptors.Add(entityDescriptor);
			}

			return entityList;
		}

		/// <summary>
		/// GetTable returns the table name at index 0 and the caption at index 1. Types without
		/// table info give null and are filtered out, so the table list can be shorter than types.
		/// </summary>
		private EntitySchema CreateEntitySchema(IEnumerable<Type> types)
		{
			return new EntitySchema
			{
				Tables = types.Select(
					type =>
					{
						var tableInfo = type.GetTable();
						if (tableInfo != null)
						{
							return new Table
							{
								Name = tableInfo[0],
								Caption = tableInfo[1],
								Fields = this.CreateAndDenormalizeFields(type)
							};
						}

						return null;
					}
				).Where(td => td != null)
				.ToList()
			};
		}

		/// <summary>
		/// Flattens each top-level FieldTemp and the branch that GetBranch yields for it into a
		/// chain. The element that is fieldTemp itself starts a new chain and is added to the
		/// result, and each later element becomes ChildField of the one before it. For example,
		/// Address followed by City gives Address (ChildField City, DataType null) and City
		/// (DataType System.String).
		/// </summary>
		private List<Field> CreateAndDenormalizeFields(Type type)
		{
			var denormalizedFields = new List<Field>();
			var fieldTemps = this.CreateFields(type, null);
			foreach (var fieldTemp in fieldTemps)
			{
				Field previousField = null;
				var branch = new[] { fieldTemp }.GetBranch(f => f.Fields).ToList();
				for (var i = 0; i < branch.Count; i++)
				{
					var field = new Field
					{
						Name = branch[i].Name,
						Caption = branch[i].Caption,
						DataType = branch[i].DataType,
						IsRequired = branch[i].IsRequired,
						IsCustom = branch[i].IsCustom,
						MaxLength = branch[i].MaxLength,
						MaxLengthSpecified = typeof(string).FullName.Equals(branch[i].DataType) // receiving app logic expects string to have a max length specified
					};
					if (ReferenceEquals(branch[i], fieldTemp))
					{
						previousField = null;
						denormalizedFields.Add(field);
					}

					if (previousField != null)
					{
						previousField.ChildField = field;
						// Only the last field of a chain keeps its DataType; every field above it
						// carries only the link.
						previousField.DataType = null;
					}

					previousField = field;
				}
			}

			return denormalizedFields;
		}

		/// <summary>
		/// Fields are sorted by Name. The method returns null instead of an empty list, so leaf
		/// fields have a null Fields, which is where the recursion through CreateField stops.
		/// </summary>
		private List<FieldTemp> CreateFields(Type type, FieldTemp parent)
		{
			var fields = type.GetProperties().Select(property => this.CreateField(type, property, parent)).Where(f => f != null).OrderBy(f => f.Name).ToList();
			if (!fields.Any())
			{
				return null;
			}

			return fields;
		}

		/// <summary>
		/// Only properties for which GetField returns a descriptor become fields. Nullable types
		/// are reported by their underlying type, so int? becomes System.Int32. Children are built
		/// from the property's declared type.
		/// </summary>
		private FieldTemp CreateField(Type type, PropertyInfo property, FieldTemp parent)
		{
			var fieldDescriptor = BusinessObjectDataExtensions.GetField(type, property.Name);
			if (fieldDescriptor != null)
			{
				var fieldTemp = new FieldTemp
				{
					Name = fieldDescriptor.Name,
					Caption = fieldDescriptor.Caption,
					DataType = fieldDescriptor.Type.FullName,
					Parent = parent,
					IsRequired = fieldDescriptor.IsRequired,
					MaxLength = fieldDescriptor.MaxLength
				};
				if (fieldDescriptor.Type.IsGenericType && fieldDescriptor.Type.GetGenericTypeDefinition() == typeof(Nullable<>))
				{
					var dataType = fieldDescriptor.Type.GetGenericArguments().FirstOrDefault();
					if (dataType != null)
					{
						fieldTemp.DataType = dataType.FullName;
					}
				}

				fieldTemp.Fields = this.CreateFields(property.PropertyType, fieldTemp);
				return fieldTemp;
			}

			return null;
		}

		/// <summary>
		/// Wraps a processor's result into a Response. Only DataProviderException is caught here,
		/// because CreateJobResponse turns every other exception into one with status 500.
		/// </summary>
		internal Response CreateResponse<TContext, TResponse>(string jobCode, string saveId, EntityFlags entities, Func<TContext, Job, TResponse> processor, Action<Response, TResponse> jobResponseSetter)
			where TContext : ContextBase, new()
		{
			var adapterResponse = new Response();

			try
			{
				jobResponseSetter(adapterResponse, this.CreateJobResponse(jobCode, saveId, processor));

				adapterResponse.StatusCode = 200;
			}
			catch (DataProviderException ex)
			{
				LogManager.Log(ex);

				// Examples of codes from CreateJobResponse: 404 for an unknown job, 204 for a
				// matching save id, 403 for a job that needs an upgrade, 409 when loading fails,
				// and 500 for anything else.
				adapterResponse.StatusCode = (int)ex.StatusCode;

				for (Exception curEx = ex; curEx != null; curEx = curEx.InnerException)
				{
					if (adapterResponse.Messages == null)
					{
						adapterResponse.Messages = new List<string>();
					}

					adapterResponse.Messages.Add(curEx.Message);
					adapterResponse.Messages.Add(curEx.StackTrace);
				}
			}
			finally
			{
				adapterResponse.Version = AppConfiguration.Instance.IsCloudDeployment ? AppConfiguration.CurrentVersion : AppConfiguration.DisplayVersion;
				adapterResponse.AppVersion = AppConfiguration.CurrentVersion;
				adapterResponse.IsCloudDeployment = AppConfiguration.Instance.IsCloudDeployment;

				// Lists each defined flag, other than None, Global and Project, whose bits are all
				// present in entities. Schedule | Forecast gives both names in enum value order. A
				// Global-only request leaves the list empty, so EntityNames becomes null.
				var entityNames = Enum.GetValues(typeof(EntityFlags))
					.OfType<EntityFlags>()
					.Where(e => e != EntityFlags.None && e != EntityFlags.Global && e != EntityFlags.Project && (entities & e) == e)
					.Select(e => Enum.GetName(typeof(EntityFlags), e)).ToList();
				adapterResponse.EntityNames = entityNames.Any() ? entityNames : null;
			}

			return adapterResponse;
		}

		/// <summary>
		/// Resolves, checks and loads the job, then hands it to CreateJobResponseInternal. For the
		/// library code the monitor is held for the whole load and processing, so other requests
		/// that need mLibraryLock wait until it is released.
		/// </summary>
		private TResponse CreateJobResponse<TContext, TResponse>(string jobCode, string saveId, Func<TContext, Job, TResponse> processor)
			where TContext : ContextBase, new()
		{
			var libraryLockTaken = false;
			try
			{
				if (jobCode == "HDLibrary")
				{
					Monitor.Enter(mLibraryLock);
					while (mLibraryUsedBy > 0)
					{
						// Wait releases the lock while waiting and retakes it before the count is
						// checked again. The one-second timeout rechecks even when no pulse
						// arrives.
						Monitor.Wait(mLibraryLock, 1000);
					}
					libraryLockTaken = true;
				}

				Job job = null;
				// An empty code skips every check, and processing runs with a null job.
				if (!string.IsNullOrEmpty(jobCode))
				{
					job = JobFactory.GetFactory().GetJob(jobCode);
					if (job == null)
					{
						throw new DataProviderException(HttpStatusCode.NotFound, "Job '{0}' does not exist.", jobCode);
					}

					// The comparison uses the invariant culture and ignores case. For example, a
					// job SaveID of 42 and a request save id "42" give NoContent, and the job is
					// not loaded.
					if (!string.IsNullOrEmpty(saveId) && saveId.Equals(job.SaveID.ToString(CultureInfo.InvariantCulture), StringComparison.InvariantCultureIgnoreCase))
					{
						throw new DataProviderException(HttpStatusCode.NoContent, "Job '{0}' will not be processed: Job.SaveId={1}, Request.SaveId={2}", jobCode, job.SaveID, saveId);
					}

					if (job.IsUpgradeNeeded)
					{
						throw new DataProviderException(HttpStatusCode.Forbidden, "Job '{0}' too old. Please use an ElraLia Estimate client to perform an upgrade.", jobCode);
					}

					// Locked jobs are retried here. The result is null when loading gives up, and
					// the request then ends with a conflict status.
					job = this.LoadJobWithRetry(job);
					if (job == null)
					{
						throw new DataProviderException(HttpStatusCode.Conflict, "Could not load job '{0}'. See the log file for more details.", jobCode);
					}
				}

				return this.CreateJobResponseInternal<TContext, TResponse>(job, processor);
			}
			catch (DataProviderException)
			{
				// Rethrown unchanged so its status code reaches CreateResponse; every other
				// exception becomes a 500 that keeps the original as its inner exception.
				throw;
			}
			catch (Exception ex)
			{
				throw new DataProviderException(HttpStatusCode.InternalServerError, ex);
			}
			finally
			{
				// The flag makes sure Exit runs only on the path that entered the monitor.
				if (libraryLockTaken)
				{
					Monitor.Exit(mLibraryLock);
				}
			}
		}

		/// <summary>
		/// Runs the processor with a context that holds the job and is disposed after the call. A
		/// loaded non-library job borrows the shared library job through the counter, and the
		/// library job itself is passed as its own library.
		/// </summary>
		private TResponse CreateJobResponseInternal<TContext, TResponse>(Job job, Func<TContext, Job, TResponse> processor)
			where TContext : ContextBase, new()
		{
			Job libraryJob = null;
			using (
				var context = new TContext
				{
					Job = job
				}
			)
			{
				try
				{
					if (job != null && job.IsLoaded)
					{
						if (!job.IsLibraryJob)
						{
							lock (mLibraryLock)
							{
								// The increment happens before the load can throw. The finally
								// block tests the same condition and decrements, so the count
								// stays balanced when loading fails.
								mLibraryUsedBy++;
								libraryJob = JobFactory.GetFactory().GetJob("HDLibrary");
								if (mLibraryUsedBy == 1)
								{
									// Only the first concurrent user loads the library. Later
									// users take the object GetJob returns without loading it. The
									// retry sleeps happen while the lock is held.
									libraryJob = this.LoadJobWithRetry(libraryJob);
									if (libraryJob == null)
									{
										throw new DataProviderException(HttpStatusCode.Conflict, "Could not load the library. See the log file for more details.");
									}
								}
							}
						}
						else
						{
							libraryJob = job;
						}
					}

					return processor(context, libraryJob);
				}
				finally
				{
					try
					{
						// Mirrors the condition under which the counter was incremented, so each
						// increment is matched by exactly one decrement.
						if (job != null && job.IsLoaded && !job.IsLibraryJob)
						{
							lock (mLibraryLock)
							{
								mLibraryUsedBy--;
								// The last user closes the library and pulses, waking a library
								// request that is waiting in CreateJobResponse.
								if (mLibraryUsedBy == 0)
								{
									if (libraryJob != null)
									{
										libraryJob.Close();
									}
									Monitor.Pulse(mLibraryLock);
								}
							}
						}
					}
					finally
					{
						// Nested finally, so the job is closed even if the library bookkeeping
						// throws.
						job?.Close();
					}
				}
			}
		}

		/// <summary>
		/// Returns the loaded job, or null when it gives up. A locked job waits
		/// LoadLockedJobRetryDelay and a load exception waits LoadFailedJobRetryDelay, with both
		/// sharing one retry counter. A failed database attach stops at once. With the defaults, a
		/// job that stays locked gets 11 attempts and 10 sleeps of 15 seconds, 150 seconds in all,
		/// before null is returned.
		/// </summary>
		private Job LoadJobWithRetry(Job job)
		{
			Job loadedJob = null;

			var couldRetryOperation = true;
			var retryOccurred = false;

			// back-off settings are initially set with locked defaults
			var numberOfRetriesMade = 0;
			var retryDelaySeconds = this.LoadLockedJobRetryDelay;

			while (couldRetryOperation)
			{
				if (retryOccurred)
				{
					++numberOfRetriesMade;
					// The counter is raised before the check, so LoadLockedJobMaxRetries counts
					// the retries made after the first attempt.
					if (numberOfRetriesMade > this.LoadLockedJobMaxRetries)
						break;

					System.Threading.Thread.Sleep(retryDelaySeconds * 1000);
				}

				couldRetryOperation = retryOccurred = false;

				var retryInfo = string.Format(" Retry #{0} of {1}", numberOfRetriesMade, this.LoadLockedJobMaxRetries);

				LogManager.LogThread(Level.Debug, "LoadJobWithRetry({0}, '{1}'){2}",
					job.UID, job.Code, numberOfRetriesMade == 0 ? string.Empty : retryInfo);

				// common locking scenario - estimate application is loading / open / saving the job
				var jobLockedReason = BusinessObjectFactory.IsJobLocked(job.Code);
				if (jobLockedReason != null)
				{
					// A lock after an earlier exception switches the delay back from the
					// failed-load value to the locked value.
					retryDelaySeconds = this.LoadLockedJobRetryDelay; // reset the delay for locked jobs
					LogManager.LogThread(Level.Debug, "LoadJobWithRetry({0}, '{1}') - Job is locked, trying again in {2} seconds.  Reason={3}", job.UID, job.Code, retryDelaySeconds, jobLockedReason);
					couldRetryOperation = retryOccurred = true;
					continue;
				}

				// unexpected issues or exceptions
				job.Close();
				try
				{
					if (DataAccessManager.AttachDatabase(job.Code, job.IsTempJob))
					{
						// If Load returns null without throwing, the loop ends, and the caller
						// turns the null result into a conflict.
						loadedJob = job.Load(false, false, true);
					}
					else
					{
						LogManager.LogThread(Level.Debug, "LoadJobWithRetry({0}, '{1}') - loading the job has failed: Unable to attach database.", job.UID, job.Code);
						couldRetryOperation = false;
					}
				}
				catch (Exception e)
				{
					retryDelaySeconds = this.LoadFailedJobRetryDelay; // set the delay for exceptions
					LogManager.LogThread(Level.Debug, "LoadJobWithRetry({0}, '{1}') - loading the job has failed, trying again in {2} seconds.  Reason={3}", job.UID, job.Code, retryDelaySeconds, e.Message);
					couldRetryOperation = retryOccurred = true;
				}
			}
			LogManager.LogThread(Level.Debug, "LoadJobWithRetry({0}, '{1}') : done ({2})", job.UID, job.Code, loadedJob == null ? "failed" : "success");
			return loadedJob;
		}

		/// <summary>
		/// Each of these properties reads its setting once per worker instance through
		/// GetJobLoadConfigParam.
		/// </summary>
		public int LoadLockedJobRetryDelay { get { return this.GetJobLoadConfigParam(EstimateAppSettingKeys.MiteTecLoadLockedJobRetryDelayKey, ref this.mLoadLockedJobRetryDelay, DefaultLoadLockedJobRetryDelay); } }

		public int LoadLockedJobMaxRetries { get { return this.GetJobLoadConfigParam(EstimateAppSettingKeys.MiteTecLoadLockedJobMaxRetriesKey, ref this.mLoadLockedJobMaxRetries, DefaultLoadLockedJobRetries); } }

		public int LoadFailedJobRetryDelay { get { return this.GetJobLoadConfigParam(EstimateAppSettingKeys.MiteTecLoadFailedJobRetryDelayKey, ref this.mLoadFailedJobRetryDelay, DefaultLoadFailedJobRetryDelay); } }

		/// <summary>
		/// Reads configKey only while backupField is null and caches the result. For example, "30"
		/// gives 30, while "0", "-3", "abc" or a missing key give defaultValue.
		/// </summary>
		private int GetJobLoadConfigParam(string configKey, ref int? backupField, int defaultValue)
		{
			if (!backupField.HasValue)
			{
				var retryDelaySetting = ConfigurationManager.AppSettings[configKey];
				if (!string.IsNullOrEmpty(retryDelaySetting))
				{
					if (int.TryParse(retryDelaySetting, out var result) && result > 0)
					{
						backupField = result;
					}
				}
				if (!backupField.HasValue)
				{
					backupField = defaultValue;
				}
			}
			return backupField.Value;
		}

		/// <summary>
		/// Temporary tree built by CreateField. Fields is null for leaves, and
		/// CreateAndDenormalizeFields flattens the tree into chained Field objects.
		/// </summary>
		private class FieldTemp
		{
			public string Name { get; set; }

			public string Caption { get; set; }

			public string DataType { get; set; }

			public bool IsRequired { get; set; }

			public bool IsCustom { get; set; }

			public int MaxLength { get; set; }

			public List<FieldTemp> Fields { get; set; }

			public FieldTemp Parent { get; set; }
		}

		/// <summary>
		/// One entry in the static catalog that CreateEntityList copies into its descriptors.
		/// </summary>
		private class EntityInfo
		{
			public string Name { get; set; }

			public string Caption { get; set; }

			public string Description { get; set; }

			public bool IsStandalone { get; set; }

			public List<ParameterMetadata> ExecutionParameters { get; set; }
		}

		/// <summary>
		/// Carries the HTTP status that CreateResponse copies into the reply. Constructors without
		/// a status use NotImplemented.
		/// </summary>
		private class DataProviderException : Exception
		{
			public DataProviderException()
				: this(HttpStatusCode.NotImplemented, null, string.Empty)
			{
			}

			public DataProviderException(HttpStatusCode statusCode)
				: this(statusCode, null, string.Empty)
			{
			}

			public DataProviderException(string format, params object[] args)
				: this(HttpStatusCode.NotImplemented, null, format, args)
			{
			}

			public DataProviderException(HttpStatusCode statusCode, string format, params object[] args)
				: this(statusCode, null, format, args)
			{
			}

			public DataProviderException(HttpStatusCode statusCode, Exception innerException)
				: this(statusCode, innerException, string.Empty)
			{
			}

			/// <summary>
			/// Every other constructor ends here. The message is built with string.Format, so
			/// literal braces in a format must be doubled, and an empty format gives an empty
			/// message.
			/// </summary>
			public DataProviderException(HttpStatusCode statusCode, Exception innerException, string format, params object[] args)
				: base(string.Format(format, args), innerException)
			{
				this.StatusCode = statusCode;
			}

			public HttpStatusCode StatusCode { get; private set; }
		}
	}
}
