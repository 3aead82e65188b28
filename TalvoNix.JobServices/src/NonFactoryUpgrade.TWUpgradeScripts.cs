/*
 * Holds SQL Server text for a timesheet schema in static read-only arrays on a nested private
 * class, with no C# logic. The arrays are: cleanup deletes for orphaned or empty rows, stored
 * procedures and functions as name and CREATE-text pairs, CREATE TRIGGER scripts, and
 * table-and-column pairs for clustered and nonclustered indexes. The SQL objects depend on one
 * another. The triggers call dbo.fnts_LatestTimesheetRevision and dbo.fnts_JobCodes, so those
 * functions must exist before the triggers fire. spGetTimesheetData reads _TW_D_Timesheet by
 * TransactionUID, which the index lists cover. Keep names consistent across arrays when editing.
 */
namespace TalvoNix.JobServices {

    public static partial class NonFactoryUpgrade {
        private static partial class TWUpgrade {
            /// <summary>
            /// Deletes child rows whose parent no longer exists, plus rows with missing keys or
            /// only zero amounts. The order matters because each later statement checks parents
            /// that earlier statements may already have trimmed. For example, a CostItemProgress
            /// row with an empty JobCode is removed by the fourth statement. The EmployeeTime rows
            /// pointing at it are then caught by the sixth statement. If the order were reversed,
            /// those EmployeeTime rows would survive. TimesheetExpenseDetails runs last for the
            /// same reason, after TimesheetExpenses has been cleaned.
            /// </summary>
            private static readonly string[] DeleteOrphansCommands = {
            "delete from TimesheetDetail where TimesheetUID not in (select UID from Timesheet)",
            "delete from TimesheetDetail where ResourceUID is null or ActualResourceUID is null",
            "delete from CostItemProgress where TimesheetUID not in (select UID from Timesheet)",
            "delete from CostItemProgress where coalesce(JobCode,'') = '' or coalesce(PhaseCode,'') = ''",
            "delete from TimesheetExpenses where TimesheetUID not in (select UID from Timesheet)",
            "delete from EmployeeTime where CostItemProgressUID not in (select UID from CostItemProgress)",
            "delete from EmployeeTime where TimesheetDetailUID not in (select UID from TimesheetDetail)",
            "delete from EmployeeTime where TimesheetUID not in (select UID from Timesheet)",
            "delete from EmployeeTime where coalesce(Hours,0) = 0 and coalesce(Hours2,0) = 0 and coalesce(Hours3,0) = 0 and coalesce(AddOnTotal,0) = 0",
            "delete from TimesheetExpenseDetails where CostItemProgressUID not in (select UID from CostItemProgress)",
            "delete from TimesheetExpenseDetails where TimesheetExpenseUID not in (select UID from TimesheetExpenses)",
            "delete from TimesheetExpenseDetails where TimesheetUID not in (select UID from Timesheet)"
        };

            /// <summary>
            /// Each inner array is a procedure name followed by its CREATE text.
            /// spGetNextTimesheetNumber seeds MaxTimesheetNumber if it is empty. With no reference
            /// number, it takes the next whole number under TABLOCKX: 57.03 becomes 58. With
            /// reference 57 and a highest revision of 2, it returns 57.03. spGetTimesheetData
            /// returns a label row before each result set; by default it covers up to 2000
            /// timesheets from the last 14 days. The renumber procedures reset RowNumber to 1..n,
            /// but only in timesheets that have duplicates. The currency procedure scales
            /// _CostValue@0..102, TotalCost and UnitCost; with Factor 1 it changes nothing and
            /// returns 0.
            /// </summary>
            private static readonly string[][] StoredProcedures = {
new string[] {
			"spGetNextTimesheetNumber",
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
					END"},
new string[] {
			"spGetTimesheetData",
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
						END"},
new string[] {
			"spUnpublishTimesheets",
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
					END"},
new string[] {
			"spRenumberTimesheetDetails",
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
					END"},
new string[] {
			"spRenumberTimesheetExpenses",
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
					END"},
new string[] {
			"spConvertTimesheetCurrencyValues",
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
end"}};

            /// <summary>
            /// These are name and CREATE-text pairs, like StoredProcedures. fnts_JobCodes joins a
            /// timesheet's distinct CostItemProgress job codes with the delimiter. It optionally
            /// wraps the result in the delimiter, then cuts it to MaxLength. For example, codes A
            /// and B give "A, B" with ', ', or "_A_B_" with '_' and Enclose set. If there are no
            /// rows, the result stays null. fnts_LatestTimesheetRevision returns, for each
            /// OriginalUID, the highest TimesheetNumber and the status description of the row with
            /// that number. The Timesheet and CostItemProgress triggers below rely on both
            /// functions.
            /// </summary>
            private static readonly string[][] Functions = {
new string[] {
			"fnts_JobCodes",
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
					END"},
new string[] {
			"fnts_LatestTimesheetRevision",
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
								inner join TimesheetStatuses ts on t.TimesheetStatusUID = ts.UID"}};

            private static readonly string[] Triggers = {
@"CREATE TRIGGER [dbo].[Timesheet_InsertDelete]
						   ON  [dbo].[Timesheet] for INSERT, DELETE
						AS 
						BEGIN
							DECLARE @UseTemps	bit
							DECLARE	@RowCount	int

							SET @RowCount = @@RowCount
							IF @RowCount = 0
								RETURN
							ELSE
								SET @UseTemps = CASE WHEN @RowCount > 20 THEN CAST(1 as BIT) ELSE CAST(0 as BIT) END

							SET NOCOUNT ON;

							IF @UseTemps = 1
							BEGIN
								SELECT UID, OriginalUID, TimesheetNumber, LatestRevision INTO #Deleted FROM Deleted
								
								CREATE CLUSTERED INDEX IX_OriginalUID ON #Deleted (OriginalUID ASC) ON [PRIMARY]
								CREATE NONCLUSTERED INDEX IX_TimesheetNumber ON #Deleted (TimesheetNumber ASC) ON [PRIMARY]

								SELECT OriginalUID, TimesheetNumber INTO #Inserted FROM Inserted
								
								CREATE CLUSTERED INDEX IX_OriginalUID ON #Inserted (OriginalUID ASC) ON [PRIMARY]
								CREATE NONCLUSTERED INDEX IX_TimesheetNumber ON #Inserted (TimesheetNumber ASC) ON [PRIMARY]

								update 
									Timesheet
								set 
									LatestRevision = lr.LatestRevision,
									LatestRevisionStatus = lr.LatestRevisionStatus,
									Revised = case when t.TimesheetNumber < lr.LatestRevision then cast(1 as bit) else cast(0 as bit) end
								from Timesheet t 
									inner join #Deleted d on t.OriginalUID = d.OriginalUID
									inner join dbo.fnts_LatestTimesheetRevision() lr on d.OriginalUID = lr.OriginalUID
								where
									d.TimesheetNumber = d.LatestRevision
								
								update 
									Timesheet
								set 
									LatestRevision = lr.LatestRevision,
									LatestRevisionStatus = lr.LatestRevisionStatus,
									Revised = case when t.TimesheetNumber < lr.LatestRevision then cast(1 as bit) else cast(0 as bit) end
								from Timesheet t 
									inner join #Inserted i on t.OriginalUID = i.OriginalUID
									inner join dbo.fnts_LatestTimesheetRevision() lr on i.OriginalUID = lr.OriginalUID
									
								delete from CostItemProgress where TimesheetUID in (select UID from #Deleted)
								delete from TimesheetDetail where TimesheetUID in (select UID from #Deleted)
								delete from TimesheetExpenses where TimesheetUID in (select UID from #Deleted)

								DROP TABLE #Inserted
								DROP TABLE #Deleted
							END
							ELSE
							BEGIN
								update 
									Timesheet
								set 
									LatestRevision = lr.LatestRevision,
									LatestRevisionStatus = lr.LatestRevisionStatus,
									Revised = case when t.TimesheetNumber < lr.LatestRevision then cast(1 as bit) else cast(0 as bit) end
								from Timesheet t 
									inner join Deleted d on t.OriginalUID = d.OriginalUID
									inner join dbo.fnts_LatestTimesheetRevision() lr on d.OriginalUID = lr.OriginalUID
								where
									d.TimesheetNumber = d.LatestRevision
								
								update 
									Timesheet
								set 
									LatestRevision = lr.LatestRevision,
									LatestRevisionStatus = lr.LatestRevisionStatus,
									Revised = case when t.TimesheetNumber < lr.LatestRevision then cast(1 as bit) else cast(0 as bit) end
								from Timesheet t 
									inner join Inserted i on t.OriginalUID = i.OriginalUID
									inner join dbo.fnts_LatestTimesheetRevision() lr on i.OriginalUID = lr.OriginalUID

								delete from CostItemProgress where TimesheetUID in (select UID from Deleted)
								delete from TimesheetDetail where TimesheetUID in (select UID from Deleted)
								delete from TimesheetExpenses where TimesheetUID in (select UID from Deleted)
							END
						END",

@"CREATE TRIGGER dbo.[TimesheetExpenseDetails_Delete]
						   ON  dbo.TimesheetExpenseDetails for DELETE
						AS 
						BEGIN
							DECLARE @UseTemps	bit
							DECLARE	@RowCount	int

							SET @RowCount = @@RowCount
							IF @RowCount = 0
								RETURN
							ELSE
								SET @UseTemps = CASE WHEN @RowCount > 20 THEN CAST(1 as BIT) ELSE CAST(0 as BIT) END

							SET NOCOUNT ON;

							IF @UseTemps = 1
							BEGIN
								SELECT x.TimesheetExpenseUID INTO
									#xxx
								FROM
									(select TimesheetExpenseUID from inserted
									union all
									select TimesheetExpenseUID from deleted) x

								SELECT x.TimesheetExpenseUID INTO
									#ExpenseUIDs
								FROM
									(select distinct TimesheetExpenseUID from #xxx) x

								CREATE CLUSTERED INDEX IX_TimesheetExpenseUID ON #ExpenseUIDs (TimesheetExpenseUID ASC) ON [PRIMARY]

								update 
									TimesheetExpenses
								set 
									TotalQuantity = x.TotalQuantity,
									TotalCost = x.TotalCost
								from
									( 
										select 
											TimesheetExpenseUID,
											Sum(TotalCost) as TotalCost, 
											Sum(Quantity) as TotalQuantity
										from TimesheetExpenseDetails
										where TimesheetExpenseUID in 
											(select TimesheetExpenseUID from #ExpenseUIDs)
										Group By TimesheetExpenseUID
									) x
									inner join TimesheetExpenses t on t.uid = x.TimesheetExpenseUID

								DROP TABLE #ExpenseUIDs
								DROP TABLE #xxx
							END
							ELSE
							BEGIN
								update 
									TimesheetExpenses
								set 
									TotalQuantity = x.TotalQuantity,
									TotalCost = x.TotalCost
								from
									( 
										select 
											TimesheetExpenseUID,
											Sum(TotalCost) as TotalCost, 
											Sum(Quantity) as TotalQuantity
										from TimesheetExpenseDetails
										where TimesheetExpenseUID in 
											(select distinct TimesheetExpenseUID from inserted
											union	
											select distinct TimesheetExpenseUID from deleted
											)
										Group By TimesheetExpenseUID
									) x
									inner join TimesheetExpenses t on t.uid = x.TimesheetExpenseUID
							END
						END",

@"CREATE TRIGGER dbo.[TimesheetExpenseDetails_InsertUpdate]
						   ON  dbo.TimesheetExpenseDetails for INSERT, UPDATE
						AS 
						BEGIN
							DECLARE @UseTemps	bit
							DECLARE	@RowCount	int

							SET @RowCount = @@RowCount
							IF @RowCount = 0
								RETURN
							ELSE
								SET @UseTemps = CASE WHEN @RowCount > 20 THEN CAST(1 as BIT) ELSE CAST(0 as BIT) END

							SET NOCOUNT ON;

							if update(TotalCost) OR update(Quantity)
							begin

								IF @UseTemps = 1
								BEGIN
									SELECT x.TimesheetExpenseUID INTO
										#xxx
									FROM
										(select TimesheetExpenseUID from inserted
										union all	
										select TimesheetExpenseUID from deleted) x

									SELECT x.TimesheetExpenseUID INTO
										#ExpenseUIDs
									FROM
										(select distinct TimesheetExpenseUID from #xxx) x
							
									CREATE CLUSTERED INDEX IX_TimesheetExpenseUID ON #ExpenseUIDs (TimesheetExpenseUID ASC) ON [PRIMARY]

									update 
										TimesheetExpenses
									set 
										TotalQuantity = x.TotalQuantity,
										TotalCost = x.TotalCost
									from
										( 
											select 
												TimesheetExpenseUID,
												Sum(TotalCost) as TotalCost, 
												Sum(Quantity) as TotalQuantity
											from TimesheetExpenseDetails
											where TimesheetExpenseUID in 
												(select TimesheetExpenseUID from #ExpenseUIDs)
											Group By TimesheetExpenseUID
										) x
										inner join TimesheetExpenses t on t.uid = x.TimesheetExpenseUID

									DROP TABLE #ExpenseUIDs
									DROP TABLE #xxx
								END
								ELSE
								BEGIN
									update 
										TimesheetExpenses
									set 
										TotalQuantity = x.TotalQuantity,
										TotalCost = x.TotalCost
									from
										( 
											select 
												TimesheetExpenseUID,
												Sum(TotalCost) as TotalCost, 
												Sum(Quantity) as TotalQuantity
											from TimesheetExpenseDetails
											where TimesheetExpenseUID in 
												(select distinct TimesheetExpenseUID from inserted
												union	
												select distinct TimesheetExpenseUID from deleted
												)
											Group By TimesheetExpenseUID
										) x
										inner join TimesheetExpenses t on t.uid = x.TimesheetExpenseUID
								END
							end
						END",

@"Create TRIGGER [dbo].[TimesheetExpenseDetails_InsteadOfInsert]
						   ON  [dbo].[TimesheetExpenseDetails] Instead OF INSERT
						AS 
						BEGIN
							DECLARE @UseTemps	bit
							DECLARE	@RowCount	int

							SET @RowCount = @@RowCount
							IF @RowCount = 0
								RETURN
							ELSE
								SET @UseTemps = CASE WHEN @RowCount > 20 THEN CAST(1 as BIT) ELSE CAST(0 as BIT) END
							SET NOCOUNT ON;

							IF @UseTemps = 1
							BEGIN
								SELECT * INTO #Inserted FROM Inserted

								CREATE CLUSTERED INDEX IX_UID ON #Inserted (UID ASC) ON [PRIMARY]
								CREATE NONCLUSTERED INDEX IX_CostItemProgressUID ON #Inserted (CostItemProgressUID ASC) ON [PRIMARY]
								CREATE NONCLUSTERED INDEX IX_TimesheetExpenseUID ON #Inserted (TimesheetExpenseUID ASC) ON [PRIMARY]
								CREATE NONCLUSTERED INDEX IX_TimesheetUID ON #Inserted (TimesheetUID ASC) ON [PRIMARY]

								update
									TimesheetExpenseDetails
								set
									_CostValue@0 = i._CostValue@0, _CostValue@1 = i._CostValue@1,
									_CostValue@2 = i._CostValue@2, _CostValue@3 = i._CostValue@3,
									_CostValue@4 = i._CostValue@4, _CostValue@5 = i._CostValue@5,
									_CostValue@6 = i._CostValue@6, _CostValue@7 = i._CostValue@7,
									_CostValue@8 = i._CostValue@8, _CostValue@9 = i._CostValue@9,
									_CostValue@10 = i._CostValue@10, _CostValue@11 = i._CostValue@11,
									_CostValue@12 = i._CostValue@12, _CostValue@13 = i._CostValue@13,
									_CostValue@14 = i._CostValue@14, _CostValue@15 = i._CostValue@15,
									_CostValue@16 = i._CostValue@16, _CostValue@17 = i._CostValue@17,
									_CostValue@18 = i._CostValue@18, _CostValue@19 = i._CostValue@19,
									_CostValue@20 = i._CostValue@20, _CostValue@21 = i._CostValue@21,
									_CostValue@22 = i._CostValue@22, _CostValue@23 = i._CostValue@23,
									_CostValue@24 = i._CostValue@24, _CostValue@25 = i._CostValue@25,
									_CostValue@26 = i._CostValue@26, _CostValue@27 = i._CostValue@27,
									_CostValue@28 = i._CostValue@28, _CostValue@29 = i._CostValue@29,
									_CostValue@30 = i._CostValue@30, _CostValue@31 = i._CostValue@31,
									_CostValue@32 = i._CostValue@32, _CostValue@33 = i._CostValue@33,
									_CostValue@34 = i._CostValue@34, _CostValue@35 = i._CostValue@35,
									_CostValue@36 = i._CostValue@36, _CostValue@37 = i._CostValue@37,
									_CostValue@38 = i._CostValue@38, _CostValue@39 = i._CostValue@39,
									_CostValue@40 = i._CostValue@40, _CostValue@41 = i._CostValue@41,
									_CostValue@42 = i._CostValue@42, _CostValue@43 = i._CostValue@43,
									_CostValue@44 = i._CostValue@44, _CostValue@45 = i._CostValue@45,
									_CostValue@46 = i._CostValue@46, _CostValue@47 = i._CostValue@47,
									_CostValue@48 = i._CostValue@48, _CostValue@49 = i._CostValue@49,
									_CostValue@50 = i._CostValue@50, _CostValue@51 = i._CostValue@51,
									_CostValue@52 = i._CostValue@52, _CostValue@53 = i._CostValue@53,
									_CostValue@54 = i._CostValue@54, _CostValue@55 = i._CostValue@55,
									_CostValue@56 = i._CostValue@56, _CostValue@57 = i._CostValue@57,
									_CostValue@58 = i._CostValue@58, _CostValue@59 = i._CostValue@59,
									_CostValue@60 = i._CostValue@60, _CostValue@61 = i._CostValue@61,
									_CostValue@62 = i._CostValue@62, _CostValue@63 = i._CostValue@63,
									_CostValue@64 = i._CostValue@64, _CostValue@65 = i._CostValue@65,
									_CostValue@66 = i._CostValue@66, _CostValue@67 = i._CostValue@67,
									_CostValue@68 = i._CostValue@68, _CostValue@69 = i._CostValue@69,
									_CostValue@70 = i._CostValue@70, _CostValue@71 = i._CostValue@71,
									_CostValue@72 = i._CostValue@72, _CostValue@73 = i._CostValue@73,
									_CostValue@74 = i._CostValue@74, _CostValue@75 = i._CostValue@75,
									_CostValue@76 = i._CostValue@76, _CostValue@77 = i._CostValue@77,
									_CostValue@78 = i._CostValue@78, _CostValue@79 = i._CostValue@79,
									_CostValue@80 = i._CostValue@80, _CostValue@81 = i._CostValue@81,
									_CostValue@82 = i._CostValue@82, _CostValue@83 = i._CostValue@83,
									_CostValue@84 = i._CostValue@84, _CostValue@85 = i._CostValue@85,
									_CostValue@86 = i._CostValue@86, _CostValue@87 = i._CostValue@87,
									_CostValue@88 = i._CostValue@88, _CostValue@89 = i._CostValue@89,
									_CostValue@90 = i._CostValue@90, _CostValue@91 = i._CostValue@91,
									_CostValue@92 = i._CostValue@92, _CostValue@93 = i._CostValue@93,
									_CostValue@94 = i._CostValue@94, _CostValue@95 = i._CostValue@95,
									_CostValue@96 = i._CostValue@96, _CostValue@97 = i._CostValue@97,
									_CostValue@98 = i._CostValue@98, _CostValue@99 = i._CostValue@99,
									_CostValue@100 = i._CostValue@100, _CostValue@101 = i._CostValue@101,
									_CostValue@102 = i._CostValue@102,
									IgnoreAccrual = i.IgnoreAccrual,
									Quantity = i.Quantity,
									TotalCost = i.TotalCost,
									AlternateUnitOfMeasureUID = i.AlternateUnitOfMeasureUID,
									IsBillable = i.IsBillable,
									UnitCost = i.UnitCost,
									UnitOfMeasureUID = i.UnitOfMeasureUID,
									SaveID = i.SaveID
								from #Inserted i 
								inner join TimesheetExpenseDetails ted on ted.CostItemProgressUID = i.CostItemProgressUID
									and ted.TimesheetExpenseUID = i.TimesheetExpenseUID
								where i.TimesheetUID in (select UID from Timesheet)
								and i.CostItemProgressUID in (select UID from CostItemProgress)
								and i.TimesheetExpenseUID in (select UID from TimesheetExpenses)
							
								insert into TimesheetExpenseDetails
								select * from #Inserted i
								where not exists(select * from TimesheetExpenseDetails ted where ted.CostItemProgressUID = i.CostItemProgressUID
											and ted.TimesheetExpenseUID = i.TimesheetExpenseUID)
								and i.TimesheetUID in (select UID from Timesheet)
								and i.CostItemProgressUID in (select UID from CostItemProgress)
								and i.TimesheetExpenseUID in (select UID from TimesheetExpenses)
							
								DROP TABLE #Inserted
							END
							ELSE
							BEGIN
							
								update
									TimesheetExpenseDetails
								set
									_CostValue@0 = i._CostValue@0, _CostValue@1 = i._CostValue@1,
									_CostValue@2 = i._CostValue@2, _CostValue@3 = i._CostValue@3,
									_CostValue@4 = i._CostValue@4, _CostValue@5 = i._CostValue@5,
									_CostValue@6 = i._CostValue@6, _CostValue@7 = i._CostValue@7,
									_CostValue@8 = i._CostValue@8, _CostValue@9 = i._CostValue@9,
									_CostValue@10 = i._CostValue@10, _CostValue@11 = i._CostValue@11,
									_CostValue@12 = i._CostValue@12, _CostValue@13 = i._CostValue@13,
									_CostValue@14 = i._CostValue@14, _CostValue@15 = i._CostValue@15,
									_CostValue@16 = i._CostValue@16, _CostValue@17 = i._CostValue@17,
									_CostValue@18 = i._CostValue@18, _CostValue@19 = i._CostValue@19,
									_CostValue@20 = i._CostValue@20, _CostValue@21 = i._CostValue@21,
									_CostValue@22 = i._CostValue@22, _CostValue@23 = i._CostValue@23,
									_CostValue@24 = i._CostValue@24, _CostValue@25 = i._CostValue@25,
									_CostValue@26 = i._CostValue@26, _CostValue@27 = i._CostValue@27,
									_CostValue@28 = i._CostValue@28, _CostValue@29 = i._CostValue@29,
									_CostValue@30 = i._CostValue@30, _CostValue@31 = i._CostValue@31,
									_CostValue@32 = i._CostValue@32, _CostValue@33 = i._CostValue@33,
									_CostValue@34 = i._CostValue@34, _CostValue@35 = i._CostValue@35,
									_CostValue@36 = i._CostValue@36, _CostValue@37 = i._CostValue@37,
									_CostValue@38 = i._CostValue@38, _CostValue@39 = i._CostValue@39,
									_CostValue@40 = i._CostValue@40, _CostValue@41 = i._CostValue@41,
									_CostValue@42 = i._CostValue@42, _CostValue@43 = i._CostValue@43,
									_CostValue@44 = i._CostValue@44, _CostValue@45 = i._CostValue@45,
									_CostValue@46 = i._CostValue@46, _CostValue@47 = i._CostValue@47,
									_CostValue@48 = i._CostValue@48, _CostValue@49 = i._CostValue@49,
									_CostValue@50 = i._CostValue@50, _CostValue@51 = i._CostValue@51,
									_CostValue@52 = i._CostValue@52, _CostValue@53 = i._CostValue@53,
									_CostValue@54 = i._CostValue@54, _CostValue@55 = i._CostValue@55,
									_CostValue@56 = i._CostValue@56, _CostValue@57 = i._CostValue@57,
									_CostValue@58 = i._CostValue@58, _CostValue@59 = i._CostValue@59,
									_CostValue@60 = i._CostValue@60, _CostValue@61 = i._CostValue@61,
									_CostValue@62 = i._CostValue@62, _CostValue@63 = i._CostValue@63,
									_CostValue@64 = i._CostValue@64, _CostValue@65 = i._CostValue@65,
									_CostValue@66 = i._CostValue@66, _CostValue@67 = i._CostValue@67,
									_CostValue@68 = i._CostValue@68, _CostValue@69 = i._CostValue@69,
									_CostValue@70 = i._CostValue@70, _CostValue@71 = i._CostValue@71,
									_CostValue@72 = i._CostValue@72, _CostValue@73 = i._CostValue@73,
									_CostValue@74 = i._CostValue@74, _CostValue@75 = i._CostValue@75,
									_CostValue@76 = i._CostValue@76, _CostValue@77 = i._CostValue@77,
									_CostValue@78 = i._CostValue@78, _CostValue@79 = i._CostValue@79,
									_CostValue@80 = i._CostValue@80, _CostValue@81 = i._CostValue@81,
									_CostValue@82 = i._CostValue@82, _CostValue@83 = i._CostValue@83,
									_CostValue@84 = i._CostValue@84, _CostValue@85 = i._CostValue@85,
									_CostValue@86 = i._CostValue@86, _CostValue@87 = i._CostValue@87,
									_CostValue@88 = i._CostValue@88, _CostValue@89 = i._CostValue@89,
									_CostValue@90 = i._CostValue@90, _CostValue@91 = i._CostValue@91,
									_CostValue@92 = i._CostValue@92, _CostValue@93 = i._CostValue@93,
									_CostValue@94 = i._CostValue@94, _CostValue@95 = i._CostValue@95,
									_CostValue@96 = i._CostValue@96, _CostValue@97 = i._CostValue@97,
									_CostValue@98 = i._CostValue@98, _CostValue@99 = i._CostValue@99,
									_CostValue@100 = i._CostValue@100, _CostValue@101 = i._CostValue@101,
									_CostValue@102 = i._CostValue@102,
									IgnoreAccrual = i.IgnoreAccrual,
									Quantity = i.Quantity,
									TotalCost = i.TotalCost,
									AlternateUnitOfMeasureUID = i.AlternateUnitOfMeasureUID,
									IsBillable = i.IsBillable,
									UnitCost = i.UnitCost,
									UnitOfMeasureUID = i.UnitOfMeasureUID,
									SaveID = i.SaveID
								from Inserted i 
								inner join TimesheetExpenseDetails ted on ted.CostItemProgressUID = i.CostItemProgressUID
									and ted.TimesheetExpenseUID = i.TimesheetExpenseUID
								where i.TimesheetUID in (select UID from Timesheet)
								and i.CostItemProgressUID in (select UID from CostItemProgress)
								and i.TimesheetExpenseUID in (select UID from TimesheetExpenses)
							
								insert into TimesheetExpenseDetails
								select * from Inserted 
								where uid not in 
									(select i.uid from Inserted i 
									inner join TimesheetExpenseDetails ted on ted.CostItemProgressUID = i.CostItemProgressUID
									and ted.TimesheetExpenseUID = i.TimesheetExpenseUID)
								and TimesheetUID in (select UID from Timesheet)
								and CostItemProgressUID in (select UID from CostItemProgress)
								and TimesheetExpenseUID in (select UID from TimesheetExpenses)
							END
						END",

@"CREATE TRIGGER dbo.[EmployeeTime_Delete]
						   ON  [dbo].[EmployeeTime] for DELETE
						AS 
						BEGIN
							DECLARE @UseTemps	bit
							DECLARE	@RowCount	int

							SET @RowCount = @@RowCount
							IF @RowCount = 0
								RETURN
							ELSE
								SET @UseTemps = CASE WHEN @RowCount > 20 THEN CAST(1 as BIT) ELSE CAST(0 as BIT) END

							SET NOCOUNT ON;

							IF @UseTemps = 1
							BEGIN
								SELECT x.TimesheetDetailUID INTO
									#xxx
								FROM
									(select TimesheetDetailUID from inserted
									union all	
									select TimesheetDetailUID from deleted) x

								SELECT x.TimesheetDetailUID INTO
									#DetailUIDs
								FROM
									(select distinct TimesheetDetailUID from #xxx) x

								CREATE CLUSTERED INDEX IX_TimesheetDetailUID ON #DetailUIDs (TimesheetDetailUID ASC) ON [PRIMARY]

								update 
									TimesheetDetail
								set 
									TotalHours = x.Total,
									AddOnTotal = x.AddOnTotal
								from
									( 
										select
											TimesheetDetailUID,
											Sum(Hours + Hours2 + Hours3) as Total, 
											Sum(AddOnTotal) as AddOnTotal
										from EmployeeTime
										where TimesheetDetailUID in 
											(select TimesheetDetailUID from #DetailUIDs)
										Group By TimesheetDetailUID
									) x
									inner join TimesheetDetail t on t.uid = x.TimesheetDetailUID

								DROP TABLE #DetailUIDs
								DROP TABLE #xxx
							END
							ELSE
							BEGIN
								update 
									TimesheetDetail
								set 
									TotalHours = x.Total,
									AddOnTotal = x.AddOnTotal
								from
									( 
										select 
											TimesheetDetailUID,
											Sum(Hours + Hours2 + Hours3) as Total, 
											Sum(AddOnTotal) as AddOnTotal
										from EmployeeTime
										where TimesheetDetailUID in 
											(select distinct TimesheetDetailUID from inserted
											union	
											select distinct TimesheetDetailUID from deleted
											)
										Group By TimesheetDetailUID
									) x
									inner join TimesheetDetail t on t.uid = x.TimesheetDetailUID
							END
						END",

@"CREATE TRIGGER dbo.[EmployeeTime_InsertUpdate]
						   ON  [dbo].[EmployeeTime] for INSERT, UPDATE
						AS 
						BEGIN
							DECLARE @UseTemps	bit
							DECLARE	@RowCount	int

							SET @RowCount = @@RowCount
							IF @RowCount = 0
								RETURN
							ELSE
								SET @UseTemps = CASE WHEN @RowCount > 20 THEN CAST(1 as BIT) ELSE CAST(0 as BIT) END

							SET NOCOUNT ON;

							if update(Hours) OR update(Hours2) OR update(Hours3) OR update(AddOnTotal)
							begin
								IF @UseTemps = 1
								BEGIN
									SELECT x.TimesheetDetailUID INTO
										#xxx
									FROM
										(select TimesheetDetailUID from inserted
										union all	
										select TimesheetDetailUID from deleted) x

									SELECT x.TimesheetDetailUID INTO
										#DetailUIDs
									FROM
										(select distinct TimesheetDetailUID from #xxx) x

									CREATE CLUSTERED INDEX IX_TimesheetDetailUID ON #DetailUIDs (TimesheetDetailUID ASC) ON [PRIMARY]
							
									update 
										TimesheetDetail
									set 
										TotalHours = x.Total,
										AddOnTotal = x.AddOnTotal
									from
										( 
											select 
												TimesheetDetailUID,
												Sum(Hours + Hours2 + Hours3) as Total, 
												Sum(AddOnTotal) as AddOnTotal
											from EmployeeTime
											where TimesheetDetailUID in 
												(select TimesheetDetailUID from #DetailUIDs)
											Group By TimesheetDetailUID
										) x
										inner join TimesheetDetail t on t.uid = x.TimesheetDetailUID
							
									DROP TABLE #DetailUIDs
									DROP TABLE #xxx
								END
								ELSE
								BEGIN
									update 
										TimesheetDetail
									set 
										TotalHours = x.Total,
										AddOnTotal = x.AddOnTotal
									from
										( 
											select 
												TimesheetDetailUID,
												Sum(Hours + Hours2 + Hours3) as Total, 
												Sum(AddOnTotal) as AddOnTotal
											from EmployeeTime
											where TimesheetDetailUID in 
												(select distinct TimesheetDetailUID from inserted
												union	
												select distinct TimesheetDetailUID from deleted)
											Group By TimesheetDetailUID
										) x
										inner join TimesheetDetail t on t.uid = x.TimesheetDetailUID
								END
							END

							if update(AddOntotal) or update(ResourceTotal)
							begin

								IF @UseTemps = 1
								BEGIN
									SELECT x.CostItemProgressUID INTO
										#yyy
									FROM
										(select CostItemProgressUID from inserted
										union all	
										select CostItemProgressUID from deleted) x

									SELECT x.CostItemProgressUID INTO
										#ProgressUIDs
									FROM
										(select distinct CostItemProgressUID from #yyy) x

									CREATE CLUSTERED INDEX IX_CostItemProgressUID ON #ProgressUIDs (CostItemProgressUID ASC) ON [PRIMARY]

									update 
										CostitemProgress
									set 
										ActualTotalcost = x.TotalCost
									from
										( 
											select 
												CostItemProgressUID,
												Sum(isnull(AddOnTotal,0)) + Sum(isnull(ResourceTotal, 0)) as TotalCost
											from EmployeeTime
											where CostItemProgressUID in 
												(select CostItemProgressUID from #ProgressUIDs)
											Group By CostItemProgressUID
										) x
										inner join CostItemProgress cip on cip.uid = x.CostItemProgressUID

									DROP TABLE #ProgressUIDs
									DROP TABLE #yyy
								END
								ELSE
								BEGIN
									update 
										CostitemProgress
									set 
										ActualTotalcost = x.TotalCost
									from
										( 
											select 
												CostItemProgressUID,
												Sum(isnull(AddOnTotal,0)) + Sum(isnull(ResourceTotal, 0)) as TotalCost
											from EmployeeTime
											where CostItemProgressUID in 
												(select distinct CostItemProgressUID from inserted
												union	
												select distinct CostItemProgressUID from deleted)
											Group By CostItemProgressUID
										) x
										inner join CostItemProgress cip on cip.uid = x.CostItemProgressUID
								END
							end
						END",

@"Create TRIGGER [dbo].[EmployeeTime_InsteadOfInsert]
						   ON  [dbo].[EmployeeTime] Instead OF INSERT
						AS 
						BEGIN
							DECLARE @UseTemps	bit
							DECLARE	@RowCount	int

							SET @RowCount = @@RowCount
							IF @RowCount = 0
								RETURN
							ELSE
								SET @UseTemps = CASE WHEN @RowCount > 20 THEN CAST(1 as BIT) ELSE CAST(0 as BIT) END

							SET NOCOUNT ON;

							IF @UseTemps = 1
							BEGIN
								SELECT * INTO #Inserted FROM Inserted

								CREATE NONCLUSTERED INDEX IX_CostItemProgressUID ON #Inserted (CostItemProgressUID ASC) ON [PRIMARY]
								CREATE NONCLUSTERED INDEX IX_TimesheetDetailUID ON #Inserted (TimesheetDetailUID ASC) ON [PRIMARY]
								CREATE NONCLUSTERED INDEX IX_TimesheetUID ON #Inserted (TimesheetUID ASC) ON [PRIMARY]

								update EmployeeTime
								set Hours = i.Hours, Hours2 = i.Hours2, Hours3 = i.Hours3, 
									ChargeRate1 = i.ChargeRate1, ChargeRate2 = i.ChargeRate2, 
									ChargeRate3 = i.ChargeRate3, AddOnTotal = i.AddOnTotal,
									IsBillable = i.IsBillable, ResourceTotal = i.ResourceTotal,
									LastExportDate = i.LastExportDate, SaveID = i.SaveID
								from #Inserted i 
								inner join EmployeeTime et on et.CostItemProgressUID = i.CostItemProgressUID
									and et.TimesheetDetailUID = i.TimesheetDetailUID
								where i.TimesheetUID in (select UID from Timesheet)
								and i.CostItemProgressUID in (select UID from CostItemProgress)
								and i.TimesheetDetailUID in (select UID from TimesheetDetail)

								insert into EmployeeTime
								select * from #Inserted
								where uid not in 
									(select i.uid from #Inserted i 
									inner join EmployeeTime et on et.CostItemProgressUID = i.CostItemProgressUID
									and et.TimesheetDetailUID = i.TimesheetDetailUID)
								and TimesheetUID in (select UID from Timesheet)
								and CostItemProgressUID in (select UID from CostItemProgress)
								and TimesheetDetailUID in (select UID from TimesheetDetail)
							
								DROP TABLE #Inserted
							END
							ELSE
							BEGIN
								update EmployeeTime
								set Hours = i.Hours, Hours2 = i.Hours2, Hours3 = i.Hours3, 
									ChargeRate1 = i.ChargeRate1, ChargeRate2 = i.ChargeRate2, 
									ChargeRate3 = i.ChargeRate3, AddOnTotal = i.AddOnTotal,
									IsBillable = i.IsBillable, ResourceTotal = i.ResourceTotal,
									LastExportDate = i.LastExportDate, SaveID = i.SaveID
								from Inserted i 
								inner join EmployeeTime et on et.CostItemProgressUID = i.CostItemProgressUID
									and et.TimesheetDetailUID = i.TimesheetDetailUID
								where i.TimesheetUID in (select UID from Timesheet)
								and i.CostItemProgressUID in (select UID from CostItemProgress)
								and i.TimesheetDetailUID in (select UID from TimesheetDetail)
							
								insert into EmployeeTime
								select * from Inserted  
								where uid not in 
									(select i.uid from Inserted i 
									inner join EmployeeTime et on et.CostItemProgressUID = i.CostItemProgressUID
									and et.TimesheetDetailUID = i.TimesheetDetailUID)
								and TimesheetUID in (select UID from Timesheet)
								and CostItemProgressUID in (select UID from CostItemProgress)
								and TimesheetDetailUID in (select UID from TimesheetDetail)
							END
						END",

			@"CREATE TRIGGER dbo.[CostItemProgress_InsertUpdateDelete]
						   ON  [dbo].[CostItemProgress] AFTER INSERT,DELETE,UPDATE
						AS 
						BEGIN
							DECLARE @UseTemps	bit
							DECLARE	@RowCount	int

							SET @RowCount = @@RowCount
							IF @RowCount = 0
								RETURN
							ELSE
								SET @UseTemps = CASE WHEN @RowCount > 20 THEN CAST(1 as BIT) ELSE CAST(0 as BIT) END

							SET NOCOUNT ON;

							IF @UseTemps = 1
							BEGIN
								SELECT
									x.TimesheetUID
								INTO
									#TimesheetUIDs
								FROM
									(SELECT DISTINCT TimesheetUID FROM Inserted
									UNION SELECT DISTINCT TimesheetUID FROM Deleted) x

								CREATE CLUSTERED INDEX IX_TimesheetUID ON #TimesheetUIDs (TimesheetUID ASC) ON [PRIMARY]

								UPDATE
									Timesheet
								SET
									ReferenceJobCode = dbo.fnts_JobCodes(t.UID, ', ', 200, 0),
									FilterableJobCodes = dbo.fnts_JobCodes(t.UID, '_', 200, 1)
								FROM
									Timesheet t
										INNER JOIN #TimesheetUIDs x on t.UID = x.TimesheetUID
							END
							ELSE
							BEGIN
								UPDATE
									Timesheet
								SET
									ReferenceJobCode = dbo.fnts_JobCodes(t.UID, ', ', 200, 0),
									FilterableJobCodes = dbo.fnts_JobCodes(t.UID, '_', 200, 1)
								FROM
									Timesheet t
										INNER JOIN (SELECT DISTINCT TimesheetUID FROM Inserted
													UNION SELECT DISTINCT TimesheetUID FROM Deleted) x on t.UID = x.TimesheetUID
							END
						END",

@"CREATE TRIGGER dbo.[CostItemProgress_Delete]
						   ON  dbo.CostItemProgress AFTER DELETE
						AS 
						BEGIN
							SET NOCOUNT ON;

							delete from TimesheetExpenseDetails where CostItemProgressUID in (select UID from DELETED)
							delete from EmployeeTime where CostItemProgressUID in (select UID from DELETED)
						END",

@"CREATE TRIGGER dbo.TimesheetDetail_Delete 
						   ON  dbo.TimesheetDetail AFTER DELETE
						AS 
						BEGIN
							SET NOCOUNT ON;

							delete from EmployeeTime where TimesheetDetailUID in (select UID from DELETED)
						END",

@"CREATE TRIGGER dbo.TimesheetExpenses_Delete 
							ON  dbo.TimesheetExpenses AFTER DELETE
						AS 
						BEGIN
							SET NOCOUNT ON;

							delete from TimesheetExpenseDetails where TimesheetExpenseUID in (select UID from DELETED)
						END",

@"CREATE TRIGGER [dbo].[CostItemProgress_InsertOfInsert] 
						   ON  [dbo].[CostItemProgress] 
						   INSTEAD OF Insert
						AS 
						BEGIN
							DECLARE @UseTemps	bit
							DECLARE	@RowCount	int

							SET @RowCount = @@RowCount
							IF @RowCount = 0
								RETURN
							ELSE
								SET @UseTemps = CASE WHEN @RowCount > 20 THEN CAST(1 as BIT) ELSE CAST(0 as BIT) END
							SET NOCOUNT ON;

							IF @UseTemps = 1
							BEGIN
								SELECT * INTO #Inserted FROM Inserted

								CREATE NONCLUSTERED INDEX IX_TimesheetUID ON #Inserted (TimesheetUID ASC) ON [PRIMARY]

								insert into CostItemProgress
								select * from #Inserted
								where TimesheetUID in (select UID from Timesheet)
							
								DROP TABLE #Inserted
							END
							ELSE
							BEGIN

								insert into CostItemProgress
								select * from Inserted  
								where TimesheetUID in (select UID from Timesheet)
							END
						END",

						@"CREATE TRIGGER [dbo].[TimesheetExpenses_InsertOfInsert] 
						   ON  [dbo].[TimesheetExpenses] 
						   INSTEAD OF Insert
						AS 
						BEGIN
							DECLARE @UseTemps	bit
							DECLARE	@RowCount	int

							SET @RowCount = @@RowCount
							IF @RowCount = 0
								RETURN
							ELSE
								SET @UseTemps = CASE WHEN @RowCount > 20 THEN CAST(1 as BIT) ELSE CAST(0 as BIT) END
							SET NOCOUNT ON;

							IF @UseTemps = 1
							BEGIN
								SELECT * INTO #Inserted FROM Inserted

								CREATE NONCLUSTERED INDEX IX_TimesheetUID ON #Inserted (TimesheetUID ASC) ON [PRIMARY]

								insert into TimesheetExpenses
								select * from #Inserted
								where TimesheetUID in (select UID from Timesheet)
							
								DROP TABLE #Inserted
							END
							ELSE
							BEGIN

								insert into TimesheetExpenses
								select * from Inserted  
								where TimesheetUID in (select UID from Timesheet)
							END
						END",

						@"CREATE TRIGGER [dbo].[TimesheetDetail_InsertOfInsert] 
						   ON  [dbo].[TimesheetDetail] 
						   INSTEAD OF Insert
						AS 
						BEGIN
							DECLARE @UseTemps	bit
							DECLARE	@RowCount	int

							SET @RowCount = @@RowCount
							IF @RowCount = 0
								RETURN
							ELSE
								SET @UseTemps = CASE WHEN @RowCount > 20 THEN CAST(1 as BIT) ELSE CAST(0 as BIT) END
							SET NOCOUNT ON;

							IF @UseTemps = 1
							BEGIN
								SELECT * INTO #Inserted FROM Inserted

								CREATE NONCLUSTERED INDEX IX_TimesheetUID ON #Inserted (TimesheetUID ASC) ON [PRIMARY]

								insert into TimesheetDetail
								select * from #Inserted
								where TimesheetUID in (select UID from Timesheet)
							
								DROP TABLE #Inserted
							END
							ELSE
							BEGIN

								insert into TimesheetDetail
								select * from Inserted  
								where TimesheetUID in (select UID from Timesheet)
							END
						END"
			};

			/// <summary>
			/// Lists table and column pairs for clustered indexes. The main child tables cluster on
			/// TimesheetUID, matching the TimesheetUID joins in spGetTimesheetData and the
			/// triggers. Timesheet clusters on PeriodStart, which suits spGetTimesheetData's
			/// default range filter and sort on that column. The _TW_I_ and _TW_D_ tables cluster
			/// on TransactionUID; spGetTimesheetData filters _TW_D_Timesheet on that column.
			/// </summary>
			private static readonly string[][] ClusteredIndexes = {
		new string[] {"Timesheet", "PeriodStart"},
		new string[] {"TimesheetDetail", "TimesheetUID"},
		new string[] {"CostItemProgress", "TimesheetUID"},
		new string[] {"EmployeeTime", "TimesheetUID"},
		new string[] {"TimesheetExpenses", "TimesheetUID"},
		new string[] {"TimesheetExpenseDetails", "TimesheetUID"},
		new string[] {"_TW_I_Timesheet", "TransactionUID"},
		new string[] {"_TW_I_TimesheetDetail", "TransactionUID"},
		new string[] {"_TW_I_CostItemProgress", "TransactionUID"},
		new string[] {"_TW_I_EmployeeTime", "TransactionUID"},
		new string[] {"_TW_I_TimesheetExpenses", "TransactionUID"},
		new string[] {"_TW_I_TimesheetExpenseDetails", "TransactionUID"},
		new string[] {"_TW_D_Timesheet", "TransactionUID"},
		new string[] {"_TW_D_TimesheetDetail", "TransactionUID"},
		new string[] {"_TW_D_CostItemProgress", "TransactionUID"},
		new string[] {"_TW_D_EmployeeTime", "TransactionUID"},
		new string[] {"_TW_D_TimesheetExpenses", "TransactionUID"},
		new string[] {"_TW_D_TimesheetExpenseDetails", "TransactionUID"}};

            /// <summary>
            /// Lists table and column pairs for nonclustered indexes. EmployeeTime and
            /// TimesheetExpenseDetails index their parent keys, which the rollup, cascade and
            /// instead-of-insert triggers join or filter on. Timesheet indexes ReferenceNumber and
            /// OriginalUID: spUnpublishTimesheets filters on ReferenceNumber, and
            /// fnts_LatestTimesheetRevision groups by OriginalUID. Every _TW_D_ table gets a UID
            /// index alongside its TransactionUID clustering.
            /// </summary>
            private static readonly string[][] NonClusteredIndexes = {
		new string[] {"Timesheet", "ForemanUID"},
		new string[] {"Timesheet", "ReferenceNumber"},
		new string[] {"Timesheet", "SaveID"},
		new string[] {"Timesheet", "OriginalUID"},
		new string[] {"TimesheetDetail", "ActualResourceUID"},
		new string[] {"TimesheetDetail", "SaveID"},
		new string[] {"CostItemProgress", "SaveID"},
		new string[] {"EmployeeTime", "TimesheetDetailUID"},
		new string[] {"EmployeeTime", "CostItemProgressUID"},
		new string[] {"EmployeeTime", "SaveID"},
		new string[] {"TimesheetExpenses", "SaveID"},
		new string[] {"TimesheetExpenseDetails", "TimesheetExpenseUID"},
		new string[] {"TimesheetExpenseDetails", "CostItemProgressUID"},
		new string[] {"TimesheetExpenseDetails", "SaveID"},
		new string[] {"_TW_D_Timesheet", "UID"},
		new string[] {"_TW_D_TimesheetDetail", "UID"},
		new string[] {"_TW_D_CostItemProgress", "UID"},
		new string[] {"_TW_D_EmployeeTime", "UID"},
		new string[] {"_TW_D_TimesheetExpenses", "UID"},
		new string[] {"_TW_D_TimesheetExpenseDetails", "UID"}};
		}
	}
}
