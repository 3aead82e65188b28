
/*
 * Holds the SQL text used to upgrade the timesheet part of a database; nothing here runs on its
 * own, as every member is a constant string or a static field. Two catalog queries list the child
 * objects and IX_ indexes of a set of tables, and their {0} must be a SELECT that returns a
 * TableName column. Format strings create and drop per-table staging tables named _TW_I_ and
 * _TW_D_ plus the base table name. Scripts create procedures and functions for numbering, reading,
 * unpublishing, renumbering and converting timesheet data. Three data-fix statements fill in
 * missing currencies and must run in their listed order.
 */
namespace TalvoNix.JobServices
{
	public static partial class NonFactoryUpgrade
	{
		private static partial class TWUpgrade
		{
			/// <summary>
			/// Returns pairs of (parent table name, child object name) for sysobjects rows whose
			/// parent_obj is one of the tables chosen by {0}, sorted by table and then by object.
			/// {0} is pasted in as a derived table and must expose a TableName column. {1} goes
			/// inside quotes and filters on xtype, the sysobjects type code; for example 'TR'
			/// returns the triggers on those tables.
			/// </summary>
			private	const string GetTimesheetObjectsFormat =
				@"select
						so2.name, so1.name
					from
						dbo.sysobjects so1
							inner join dbo.sysobjects so2
								on so1.parent_obj = so2.id
							inner join
								({0}) t on
								so2.name = t.TableName
					where
						so1.xtype = '{1}'
					order by
						so2.name, so1.name";

			/// <summary>
			/// Lists the indexes on the tables chosen by {0} as (table name, index name) pairs; {0}
			/// follows the same TableName rule as GetTimesheetObjectsFormat. The indid filters drop
			/// the sysindexes rows for a heap (0) and for text/image storage (255), so only named
			/// indexes remain. The LIKE pattern then keeps the names that begin with IX.
			/// </summary>
			private	const string GetTimesheetIndexesFormat =
				@"select
						o.name,i.name
					from
						dbo.sysindexes i
							inner join dbo.sysobjects o on
								i.id = o.id
							inner join
								({0}) t on
								o.name = t.TableName
					where
						i.name like 'IX_%' AND i.indid <> 0 AND i.indid <> 255
					order by
						o.name, i.name";

			/// <summary>
			/// {0} is a base table name, so Timesheet gives DROP TABLE _TW_I_Timesheet. There is no
			/// existence check, so SQL Server raises an error if the table is absent.
			/// </summary>
			private	const string DropStagingInsertTableFormat =
				@"DROP TABLE _TW_I_{0}";

			/// <summary>
			/// SELECT TOP 0 ... INTO creates _TW_I_{0} with the base table's columns and types but
			/// no rows. The target must not exist yet, so when recreating,
			/// DropStagingInsertTableFormat has to run first.
			/// </summary>
			private	const string CreateStagingInsertTableFormat =
				@"SELECT TOP 0 * INTO _TW_I_{0} FROM {0}";

			/// <summary>
			/// Despite the name this is also a format string that takes the base table name as {0}.
			/// It must run after CreateStagingInsertTableFormat, because it alters the table that
			/// statement creates and appends a nullable TransactionUID column after the copied
			/// columns.
			/// </summary>
			private const string AlterStagingInsertTableCommand =
				@"ALTER TABLE [dbo]._TW_I_{0} ADD TransactionUID [uniqueidentifier] NULL";

			/// <summary>
			/// Drops the delete-staging table for base table {0}; like the insert variant, it fails
			/// if that table does not exist.
			/// </summary>
			private	const string DropStagingDeleteTableFormat =
				@"DROP TABLE _TW_D_{0}";

			private	const string CreateStagingDeleteTableFormat =
				@"CREATE TABLE [dbo].[_TW_D_{0}]([UID] [uniqueidentifier] NOT NULL,[TransactionUID] [uniqueidentifier] NOT NULL) ON [PRIMARY]";

			/// <summary>
			/// spGetNextTimesheetNumber
			/// </summary>
			private	const string spGetNextTimesheetNumber =
				@"CREATE PROCEDURE [dbo].[spGetNextTimesheetNumber]
						@ReferenceNumber	int = 0,
						@TimesheetNumber	float	OUTPUT
					AS
					BEGIN
						SET NOCOUNT ON;

						IF NOT EXISTS(SELECT * FROM MaxTimesheetNumber)
							INSERT INTO MaxTimesheetNumber (MaxNumber) SELECT COALESCE(FLOOR(MAX(TimesheetNumber)), 0.0) FROM Timesheet

						DECLARE @Revision	int

						IF @ReferenceNumber <= 0
						BEGIN
							UPDATE MaxTimesheetNumber SET @TimesheetNumber = MaxNumber = FLOOR(COALESCE(MaxNumber, 0.0)) + 1 FROM MaxTimesheetNumber WITH (TABLOCKX)
						END
						ELSE
						BEGIN
							SELECT @Revision = COALESCE(MAX(Revision), 0) + 1 FROM Timesheet WHERE ReferenceNumber = @ReferenceNumber	
							
							SET @TimesheetNumber = (@Revision / 100.0) + @ReferenceNumber

							UPDATE MaxTimesheetNumber SET MaxNumber = @TimesheetNumber FROM MaxTimesheetNumber WHERE MaxNumber < @TimesheetNumber		
						END
					END";

			#region spGetTimesheetData

			private	const string spGetTimesheetData =
				@"CREATE  PROCEDURE [dbo].[spGetTimesheetData]
							@query				nvarchar(4000) = null,
							@timesheetUid		uniqueidentifier = null,  -- include a uid to get timesheetdetails for only one timesheet
							@transactionUid		uniqueidentifier = null,
							@includeTimesheets	bit = 0,	-- set to 1 to return timesheets
							@includeDetails		bit = 0		-- set to 1 to return details
						AS
						BEGIN
							SET NOCOUNT ON;	

							declare @sql nvarchar(4000)
							declare @d datetime

							if @includeTimesheets = 1 or @includeDetails = 1 or @transactionUid is not null
							begin
								set @d = DateAdd(day, -14, GetDate())
								
								create table #tmp (sequence int Identity(0,1), uid uniqueidentifier)
								create table #tmp1 (uid uniqueidentifier)

								if (@query is null and @timesheetUid is null)
									Insert into #tmp (UID) select top 2000 uid from Timesheet t where PeriodStart > @d order by PeriodStart Desc
								else if (@query is not null)
								begin
									set @sql = 'insert into #tmp (UID) ' + @query
									exec sp_executesql @sql
								end
								else if (@timesheetUid is not null)
									insert into #tmp (UID) values (@timesheetUid)

								CREATE CLUSTERED INDEX [IX_UID] ON #tmp
								(
									[UID] ASC
								) ON [PRIMARY]

								if @transactionUid is not null
								begin
									insert into
										#tmp1 (UID)
									select
										dt.UID
									from
										_TW_D_Timesheet dt
									where
										dt.TransactionUID = @transactionUid

									insert into
										#tmp (UID)
									select
										t1.UID
									from
										#tmp1 t1
									where not exists(select * from #tmp t where t.UID = t1.UID)
								end

								if (@includeTimesheets = 1)
								begin
									select 'Timesheet'
									select t.* from Timesheet t inner join #tmp x on t.uid = x.uid order by x.sequence
								end

								if (@includeDetails = 1)
								begin
									select 'TimesheetDetail'
									select t.* from TimesheetDetail t inner join #tmp x on t.TimesheetUID = x.uid

									select 'CostItemProgress'
									select t.* from CostItemProgress t inner join #tmp x on t.TimesheetUID = x.uid

									select 'EmployeeTime'
									select t.* from EmployeeTime t inner join #tmp x on t.TimesheetUID = x.uid

									select 'TimesheetExpenses'
									select t.* from TimesheetExpenses t inner join #tmp x on t.TimesheetUID = x.uid

									select 'TimesheetExpenseDetails'
									select t.* from TimesheetExpenseDetails t inner join #tmp x on t.TimesheetUID = x.uid
								end
								else if @transactionUid is not null
								begin
									select 'TimesheetDetail'
									select t.* from TimesheetDetail t inner join #tmp1 x on t.TimesheetUID = x.uid

									select 'CostItemProgress'
									select t.* from CostItemProgress t inner join #tmp1 x on t.TimesheetUID = x.uid

									select 'EmployeeTime'
									select t.* from EmployeeTime t inner join #tmp1 x on t.TimesheetUID = x.uid

									select 'TimesheetExpenses'
									select t.* from TimesheetExpenses t inner join #tmp1 x on t.TimesheetUID = x.uid

									select 'TimesheetExpenseDetails'
									select t.* from TimesheetExpenseDetails t inner join #tmp1 x on t.TimesheetUID = x.uid
								end
							end
							drop table #tmp
							drop table #tmp1
						END";

			#endregion

			#region spUnpublishTimesheets

			/// <summary>
			/// Looks up the given timesheet's ReferenceNumber, then clears PublishedTime and zeroes
			/// the three totals on every other timesheet with that ReferenceNumber; the given row
			/// is left unchanged. If the UID matches no timesheet, the subquery yields NULL, the
			/// equality matches nothing, and no row is updated.
			/// </summary>
			private	const string spUnpublishTimesheets =
				@"CREATE PROCEDURE [dbo].[spUnpublishTimesheets]
						@TimesheetUID		uniqueidentifier
					AS
					BEGIN
						SET NOCOUNT ON;

						update
							Timesheet
						set
							PublishedTime = NULL, TotalCost = 0.0, TotalManHours = 0, TotalEquipHours = 0
						where
							UID <> @TimesheetUID and ReferenceNumber = (select t.ReferenceNumber from Timesheet t where t.UID = @TimesheetUID)
					END";

			#endregion

			#region spRenumberTimesheetDetails

			/// <summary>
			/// Only timesheets that have at least one RowNumber used twice are touched, but all of
			/// their detail rows are renumbered. The cursor walks the rows ordered by TimesheetUID
			/// and RowNumber, and the counter restarts at 1 whenever TimesheetUID changes. For
			/// example, 1, 2, 2, 5 becomes 1, 2, 3, 4. Rows sharing a RowNumber have no ORDER BY to
			/// separate them, so their relative order is not fixed. Timesheets without duplicates
			/// keep any gaps.
			/// </summary>
			private	const string spRenumberTimesheetDetails =
				@"CREATE PROCEDURE [dbo].[spRenumberTimesheetDetails]
					AS
					BEGIN
						SET NOCOUNT ON;

						declare @lastTSUid uniqueidentifier
						declare @tsUid uniqueidentifier
						declare @uid uniqueidentifier
						declare @rn int

						declare x cursor for
						select TimesheetUID, UID from TimesheetDetail 
						where TimesheetUID in
						(
							select distinct TimesheetUID from 
							(
								select TimesheetUID, RowNumber, count(*) as cnt
								from TimesheetDetail
								group by TimesheetUID, RowNumber
								having Count(*) > 1
							) tmp
						)
						order by TimesheetUID, RowNumber

						set @lastTSUid = null
						set @rn = 1

						open x

						fetch Next from x into @tsuid, @uid
						while @@fetch_status = 0
						begin
							if (@lastTSUid is null or @lastTSUid <> @tsuid)
								set @rn = 1
							else
								set @rn = @rn + 1
							set @lastTSUid = @tsuid

							Update TimesheetDetail set RowNumber = @rn where uid = @uid

							fetch Next from x into @tsuid, @uid
						end

						Close x
						Deallocate x
					END";

			#endregion

			#region spRenumberTimesheetExpenses

			/// <summary>
			/// Uses the same cursor logic as spRenumberTimesheetDetails, applied to
			/// TimesheetExpenses. The two scripts differ only in the table name, so a change to one
			/// usually belongs in the other.
			/// </summary>
			private	const string spRenumberTimesheetExpenses =
				@"CREATE PROCEDURE [dbo].[spRenumberTimesheetExpenses]
					AS
					BEGIN

						SET NOCOUNT ON;

						declare @lastTSUid uniqueidentifier
						declare @tsUid uniqueidentifier
						declare @uid uniqueidentifier
						declare @rn int

						declare x cursor for
						select TimesheetUID, UID from TimesheetExpenses 
						where TimesheetUID in
						(
							select distinct TimesheetUID from 
							(
								select TimesheetUID, RowNumber, count(*) as cnt
								from TimesheetExpenses
								group by TimesheetUID, RowNumber
								having Count(*) > 1
							) tmp
						)
						order by TimesheetUID, RowNumber

						set @lastTSUid = null
						set @rn = 1

						open x

						fetch Next from x into @tsuid, @uid
						while @@fetch_status = 0
						begin
							if (@lastTSUid is null or @lastTSUid <> @tsuid)
								set @rn = 1
							else
								set @rn = @rn + 1
							set @lastTSUid = @tsuid

							Update TimesheetExpenses set RowNumber = @rn where uid = @uid

							fetch Next from x into @tsuid, @uid
						end

						Close x
						Deallocate x
					END";

			#endregion

			#region spConvertTimesheetCurrencyValues

			private	const string spConvertTimesheetCurrencyValues =
				@"create procedure dbo.spConvertTimesheetCurrencyValues
	@CurrencyUID		uniqueidentifier	= NULL,
	@Factor				float				= 1,
	@RowCount			int					OUTPUT
as
begin
	set nocount on

	set @RowCount = 0

	if @Factor <> 1
	begin
		if @CurrencyUID is null		-- the System Base Currency has changed
		begin
			update
				TimesheetExpenseDetails
			set
				_CostValue@0 = _CostValue@0 * @Factor, _CostValue@1 = _CostValue@1 * @Factor,
				_CostValue@2 = _CostValue@2 * @Factor, _CostValue@3 = _CostValue@3 * @Factor,
				_CostValue@4 = _CostValue@4 * @Factor, _CostValue@5 = _CostValue@5 * @Factor,
				_CostValue@6 = _CostValue@6 * @Factor, _CostValue@7 = _CostValue@7 * @Factor,
				_CostValue@8 = _CostValue@8 * @Factor, _CostValue@9 = _CostValue@9 * @Factor,
				_CostValue@10 = _CostValue@10 * @Factor, _CostValue@11 = _CostValue@11 * @Factor,
				_CostValue@12 = _CostValue@12 * @Factor, _CostValue@13 = _CostValue@13 * @Factor,
				_CostValue@14 = _CostValue@14 * @Factor, _CostValue@15 = _CostValue@15 * @Factor,
				_CostValue@16 = _CostValue@16 * @Factor, _CostValue@17 = _CostValue@17 * @Factor,
				_CostValue@18 = _CostValue@18 * @Factor, _CostValue@19 = _CostValue@19 * @Factor,
				_CostValue@20 = _CostValue@20 * @Factor, _CostValue@21 = _CostValue@21 * @Factor,
				_CostValue@22 = _CostValue@22 * @Factor, _CostValue@23 = _CostValue@23 * @Factor,
				_CostValue@24 = _CostValue@24 * @Factor, _CostValue@25 = _CostValue@25 * @Factor,
				_CostValue@26 = _CostValue@26 * @Factor, _CostValue@27 = _CostValue@27 * @Factor,
				_CostValue@28 = _CostValue@28 * @Factor, _CostValue@29 = _CostValue@29 * @Factor,
				_CostValue@30 = _CostValue@30 * @Factor, _CostValue@31 = _CostValue@31 * @Factor,
				_CostValue@32 = _CostValue@32 * @Factor, _CostValue@33 = _CostValue@33 * @Factor,
				_CostValue@34 = _CostValue@34 * @Factor, _CostValue@35 = _CostValue@35 * @Factor,
				_CostValue@36 = _CostValue@36 * @Factor, _CostValue@37 = _CostValue@37 * @Factor,
				_CostValue@38 = _CostValue@38 * @Factor, _CostValue@39 = _CostValue@39 * @Factor,
				_CostValue@40 = _CostValue@40 * @Factor, _CostValue@41 = _CostValue@41 * @Factor,
				_CostValue@42 = _CostValue@42 * @Factor, _CostValue@43 = _CostValue@43 * @Factor,
				_CostValue@44 = _CostValue@44 * @Factor, _CostValue@45 = _CostValue@45 * @Factor,
				_CostValue@46 = _CostValue@46 * @Factor, _CostValue@47 = _CostValue@47 * @Factor,
				_CostValue@48 = _CostValue@48 * @Factor, _CostValue@49 = _CostValue@49 * @Factor,
				_CostValue@50 = _CostValue@50 * @Factor, _CostValue@51 = _CostValue@51 * @Factor,
				_CostValue@52 = _CostValue@52 * @Factor, _CostValue@53 = _CostValue@53 * @Factor,
				_CostValue@54 = _CostValue@54 * @Factor, _CostValue@55 = _CostValue@55 * @Factor,
				_CostValue@56 = _CostValue@56 * @Factor, _CostValue@57 = _CostValue@57 * @Factor,
				_CostValue@58 = _CostValue@58 * @Factor, _CostValue@59 = _CostValue@59 * @Factor,
				_CostValue@60 = _CostValue@60 * @Factor, _CostValue@61 = _CostValue@61 * @Factor,
				_CostValue@62 = _CostValue@62 * @Factor, _CostValue@63 = _CostValue@63 * @Factor,
				_CostValue@64 = _CostValue@64 * @Factor, _CostValue@65 = _CostValue@65 * @Factor,
				_CostValue@66 = _CostValue@66 * @Factor, _CostValue@67 = _CostValue@67 * @Factor,
				_CostValue@68 = _CostValue@68 * @Factor, _CostValue@69 = _CostValue@69 * @Factor,
				_CostValue@70 = _CostValue@70 * @Factor, _CostValue@71 = _CostValue@71 * @Factor,
				_CostValue@72 = _CostValue@72 * @Factor, _CostValue@73 = _CostValue@73 * @Factor,
				_CostValue@74 = _CostValue@74 * @Factor, _CostValue@75 = _CostValue@75 * @Factor,
				_CostValue@76 = _CostValue@76 * @Factor, _CostValue@77 = _CostValue@77 * @Factor,
				_CostValue@78 = _CostValue@78 * @Factor, _CostValue@79 = _CostValue@79 * @Factor,
				_CostValue@80 = _CostValue@80 * @Factor, _CostValue@81 = _CostValue@81 * @Factor,
				_CostValue@82 = _CostValue@82 * @Factor, _CostValue@83 = _CostValue@83 * @Factor,
				_CostValue@84 = _CostValue@84 * @Factor, _CostValue@85 = _CostValue@85 * @Factor,
				_CostValue@86 = _CostValue@86 * @Factor, _CostValue@87 = _CostValue@87 * @Factor,
				_CostValue@88 = _CostValue@88 * @Factor, _CostValue@89 = _CostValue@89 * @Factor,
				_CostValue@90 = _CostValue@90 * @Factor, _CostValue@91 = _CostValue@91 * @Factor,
				_CostValue@92 = _CostValue@92 * @Factor, _CostValue@93 = _CostValue@93 * @Factor,
				_CostValue@94 = _CostValue@94 * @Factor, _CostValue@95 = _CostValue@95 * @Factor,
				_CostValue@96 = _CostValue@96 * @Factor, _CostValue@97 = _CostValue@97 * @Factor,
				_CostValue@98 = _CostValue@98 * @Factor, _CostValue@99 = _CostValue@99 * @Factor,
				_CostValue@100 = _CostValue@100 * @Factor, _CostValue@101 = _CostValue@101 * @Factor,
				_CostValue@102 = _CostValue@102 * @Factor,
				TotalCost = TotalCost * @Factor, UnitCost = UnitCost * @Factor

			set @RowCount = @@ROWCOUNT
		end
		else						-- the Exchange Rate for the currency @CurrencyUID has changed
		begin
			update
				TimesheetExpenseDetails
			set
				_CostValue@0 = _CostValue@0 * @Factor, _CostValue@1 = _CostValue@1 * @Factor,
				_CostValue@2 = _CostValue@2 * @Factor, _CostValue@3 = _CostValue@3 * @Factor,
				_CostValue@4 = _CostValue@4 * @Factor, _CostValue@5 = _CostValue@5 * @Factor,
				_CostValue@6 = _CostValue@6 * @Factor, _CostValue@7 = _CostValue@7 * @Factor,
				_CostValue@8 = _CostValue@8 * @Factor, _CostValue@9 = _CostValue@9 * @Factor,
				_CostValue@10 = _CostValue@10 * @Factor, _CostValue@11 = _CostValue@11 * @Factor,
				_CostValue@12 = _CostValue@12 * @Factor, _CostValue@13 = _CostValue@13 * @Factor,
				_CostValue@14 = _CostValue@14 * @Factor, _CostValue@15 = _CostValue@15 * @Factor,
				_CostValue@16 = _CostValue@16 * @Factor, _CostValue@17 = _CostValue@17 * @Factor,
				_CostValue@18 = _CostValue@18 * @Factor, _CostValue@19 = _CostValue@19 * @Factor,
				_CostValue@20 = _CostValue@20 * @Factor, _CostValue@21 = _CostValue@21 * @Factor,
				_CostValue@22 = _CostValue@22 * @Factor, _CostValue@23 = _CostValue@23 * @Factor,
				_CostValue@24 = _CostValue@24 * @Factor, _CostValue@25 = _CostValue@25 * @Factor,
				_CostValue@26 = _CostValue@26 * @Factor, _CostValue@27 = _CostValue@27 * @Factor,
				_CostValue@28 = _CostValue@28 * @Factor, _CostValue@29 = _CostValue@29 * @Factor,
				_CostValue@30 = _CostValue@30 * @Factor, _CostValue@31 = _CostValue@31 * @Factor,
				_CostValue@32 = _CostValue@32 * @Factor, _CostValue@33 = _CostValue@33 * @Factor,
				_CostValue@34 = _CostValue@34 * @Factor, _CostValue@35 = _CostValue@35 * @Factor,
				_CostValue@36 = _CostValue@36 * @Factor, _CostValue@37 = _CostValue@37 * @Factor,
				_CostValue@38 = _CostValue@38 * @Factor, _CostValue@39 = _CostValue@39 * @Factor,
				_CostValue@40 = _CostValue@40 * @Factor, _CostValue@41 = _CostValue@41 * @Factor,
				_CostValue@42 = _CostValue@42 * @Factor, _CostValue@43 = _CostValue@43 * @Factor,
				_CostValue@44 = _CostValue@44 * @Factor, _CostValue@45 = _CostValue@45 * @Factor,
				_CostValue@46 = _CostValue@46 * @Factor, _CostValue@47 = _CostValue@47 * @Factor,
				_CostValue@48 = _CostValue@48 * @Factor, _CostValue@49 = _CostValue@49 * @Factor,
				_CostValue@50 = _CostValue@50 * @Factor, _CostValue@51 = _CostValue@51 * @Factor,
				_CostValue@52 = _CostValue@52 * @Factor, _CostValue@53 = _CostValue@53 * @Factor,
				_CostValue@54 = _CostValue@54 * @Factor, _CostValue@55 = _CostValue@55 * @Factor,
				_CostValue@56 = _CostValue@56 * @Factor, _CostValue@57 = _CostValue@57 * @Factor,
				_CostValue@58 = _CostValue@58 * @Factor, _CostValue@59 = _CostValue@59 * @Factor,
				_CostValue@60 = _CostValue@60 * @Factor, _CostValue@61 = _CostValue@61 * @Factor,
				_CostValue@62 = _CostValue@62 * @Factor, _CostValue@63 = _CostValue@63 * @Factor,
				_CostValue@64 = _CostValue@64 * @Factor, _CostValue@65 = _CostValue@65 * @Factor,
				_CostValue@66 = _CostValue@66 * @Factor, _CostValue@67 = _CostValue@67 * @Factor,
				_CostValue@68 = _CostValue@68 * @Factor, _CostValue@69 = _CostValue@69 * @Factor,
				_CostValue@70 = _CostValue@70 * @Factor, _CostValue@71 = _CostValue@71 * @Factor,
				_CostValue@72 = _CostValue@72 * @Factor, _CostValue@73 = _CostValue@73 * @Factor,
				_CostValue@74 = _CostValue@74 * @Factor, _CostValue@75 = _CostValue@75 * @Factor,
				_CostValue@76 = _CostValue@76 * @Factor, _CostValue@77 = _CostValue@77 * @Factor,
				_CostValue@78 = _CostValue@78 * @Factor, _CostValue@79 = _CostValue@79 * @Factor,
				_CostValue@80 = _CostValue@80 * @Factor, _CostValue@81 = _CostValue@81 * @Factor,
				_CostValue@82 = _CostValue@82 * @Factor, _CostValue@83 = _CostValue@83 * @Factor,
				_CostValue@84 = _CostValue@84 * @Factor, _CostValue@85 = _CostValue@85 * @Factor,
				_CostValue@86 = _CostValue@86 * @Factor, _CostValue@87 = _CostValue@87 * @Factor,
				_CostValue@88 = _CostValue@88 * @Factor, _CostValue@89 = _CostValue@89 * @Factor,
				_CostValue@90 = _CostValue@90 * @Factor, _CostValue@91 = _CostValue@91 * @Factor,
				_CostValue@92 = _CostValue@92 * @Factor, _CostValue@93 = _CostValue@93 * @Factor,
				_CostValue@94 = _CostValue@94 * @Factor, _CostValue@95 = _CostValue@95 * @Factor,
				_CostValue@96 = _CostValue@96 * @Factor, _CostValue@97 = _CostValue@97 * @Factor,
				_CostValue@98 = _CostValue@98 * @Factor, _CostValue@99 = _CostValue@99 * @Factor,
				_CostValue@100 = _CostValue@100 * @Factor, _CostValue@101 = _CostValue@101 * @Factor,
				_CostValue@102 = _CostValue@102 * @Factor,
				TotalCost = ted.TotalCost * @Factor, UnitCost = ted.UnitCost * @Factor
			from
				TimesheetExpenseDetails ted
					inner join TimesheetExpenses te on ted.TimesheetExpenseUID = te.UID
			where
				te.CurrencyUID = @CurrencyUID

			set @RowCount = @@ROWCOUNT
		end
	end
	return
end";

			#endregion

			private	const string fnts_JobCodes =
				@"CREATE FUNCTION [dbo].[fnts_JobCodes]
					(
						@TimesheetUID	uniqueidentifier,
						@Delimiter		nvarchar(50),
						@MaxLength		int,
						@Enclose		bit
					)
					RETURNS nvarchar(4000)
					AS
					BEGIN
						DECLARE @Result nvarchar(4000)

						select @Result = isnull(@Result + @Delimiter, '') + x.JobCode
						from (
							select distinct JobCode
							from CostItemProgress
							where TimesheetUID = @TimesheetUID) x

						if @Enclose = 1
							set @Result = @Delimiter + @Result + @Delimiter

						if LEN(@Result) > @MaxLength
							set @Result = SUBSTRING(@Result,1,@MaxLength)

						return @Result;
					END";

			/// <summary>
			/// Inline table function: for each OriginalUID it takes the highest TimesheetNumber as
			/// LatestRevision, then joins back to Timesheet on that number to fetch the status
			/// description. This works because spGetNextTimesheetNumber encodes revisions as the
			/// reference number plus revision/100. For example, 42.01 and 42.02 for one original
			/// report 42.02 as the latest.
			/// </summary>
			private	const string fnts_LatestTimesheetRevision =
				@"CREATE FUNCTION [dbo].[fnts_LatestTimesheetRevision]() RETURNS TABLE AS
						RETURN
							select lr.OriginalUID, lr.LatestRevision, ts.Description as LatestRevisionStatus
							from
								(
									select OriginalUID, max(TimesheetNumber) as LatestRevision
									from Timesheet
									group by OriginalUID
								) lr
								inner join Timesheet t on lr.LatestRevision = t.TimesheetNumber
								inner join TimesheetStatuses ts on t.TimesheetStatusUID = ts.UID";

			/// <summary>
			/// Gives every expense with no currency the UID of a Currencies row flagged
			/// IsJobDefault. TOP 1 has no ORDER BY, so when several rows are flagged the one chosen
			/// is unspecified. When none are flagged the subquery returns NULL and the rows stay
			/// NULL.
			/// </summary>
			private	const string UpdateTimesheetExpenseCurrency =
				@"UPDATE
						dbo.TimesheetExpenses
					SET
						CurrencyUID = (SELECT TOP 1 UID FROM dbo.Currencies WHERE IsJobDefault = 1)
					WHERE
						CurrencyUID is NULL";

			/// <summary>
			/// Inserts one TimesheetItemCurrencies row, with a new UID, for each distinct (JobCode,
			/// JobUID) pair in CostItemProgress that has none yet, copying the default currency's
			/// fields. The comma join is a cross join with at most one currency row, so nothing is
			/// inserted when no currency is flagged IsJobDefault. Pairs that already have a row are
			/// skipped, so running it again adds nothing for them.
			/// </summary>
			private	const string CreateMissingTimesheetItemCurrencies =
				@"INSERT INTO dbo.TimesheetItemCurrencies
						(UID, JobCode, JobUID, Name, ConversionRate, Code, PositiveValuePattern, NegativeValuePattern, DecimalSeparator, DigitGroupingSeparator, DigitGroupSize)
					SELECT
						newid(), cip.JobCode, cip.JobUID, c.Name, c.ConversionRate, c.Code, c.PositiveValuePattern, c.NegativeValuePattern, c.DecimalSeparator, c.DigitGroupingSeparator, c.DigitGroupSize
					FROM
						(SELECT TOP 1
							*
						FROM
							dbo.Currencies
						WHERE
							IsJobDefault = 1) as c,
						(SELECT DISTINCT
							cip.JobCode, cip.JobUID
						FROM
							dbo.CostItemProgress cip
						WHERE
							NOT EXISTS(SELECT * FROM dbo.TimesheetItemCurrencies WHERE JobCode = cip.JobCode AND JobUID = cip.JobUID)) as cip";

			/// <summary>
			/// Fills a NULL CostItemProgress.CurrencyUID from the TimesheetItemCurrencies row with
			/// the same JobCode and JobUID. It must run after CreateMissingTimesheetItemCurrencies,
			/// because without a matching row the inner join leaves CurrencyUID NULL. Rows that
			/// already have a currency are not changed.
			/// </summary>
			private	const string UpdateCostItemProgressCurrency =
				@"UPDATE
						dbo.CostItemProgress
					SET
						CurrencyUID = tic.UID
					FROM
						dbo.CostItemProgress cip
							INNER JOIN dbo.TimesheetItemCurrencies tic on cip.JobCode = tic.JobCode AND cip.JobUID = tic.JobUID
					WHERE
						cip.CurrencyUID is NULL";

			/// <summary>
			/// This and the two arrays below are static, so each holds one value for the whole
			/// process and every use of TWUpgrade shares it. None is readonly, so any member of the
			/// class can replace it.
			/// </summary>
			static private	string	mTimesheetTableNamesString;
			static private	string[]	mTimesheetTableNames;
			static private	string[]	mTimesheetStagingTableNames;
		}
	}
}
