#pragma warning disable 1591

namespace PM
{
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// TypeLibType 4160 is TypeLibTypeFlags.FDual (64) plus FDispatchable (4096). With no
    /// InterfaceType attribute the runtime treats the interface as dual, so early-bound calls go
    /// through vtable slots in declaration order. Reordering, inserting or removing a member shifts
    /// every later slot away from the layout the server expects. DispIds still serve late-bound
    /// callers, so each one must keep matching the server's.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4160)))]
    [System.Runtime.InteropServices.GuidAttribute("D437E217-24B7-11D4-B7D5-00104B873249")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IApplication
    {
        
        /// <summary>
        /// Each member carries InternalCall because it has no managed body; the runtime forwards
        /// the call to the COM object behind the interface. The VARIANT result arrives as object,
        /// so callers must check its runtime type before using it. This DispId is far larger than
        /// the rest, which is harmless because DispIds are identifiers and need not be contiguous
        /// or ordered.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610743808)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object CreateProject([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProjectShortName, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ParentWBS);
        
        /// <summary>
        /// TableName, KeyValues and FieldName cross as BSTRs in that order, and the VARIANT result
        /// comes back as object. GetFormattedData takes the same three arguments in the same order
        /// but returns a string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object GetData([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string TableName, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string KeyValues, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string FieldName);
        
        /// <summary>
        /// Argument order differs from GetData: FieldName comes second, Value third and KeyValues
        /// last. Copying a GetData call and inserting a value would therefore put the key text in
        /// the field slot. Value is marshaled as a VARIANT, and the bool result crosses as
        /// VARIANT_BOOL.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        bool SetData([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string TableName, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string FieldName, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object Value, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string KeyValues);
        
        /// <summary>
        /// ProjId is a string here, while GetCurrentProjectID and GetProjectId return int, so a
        /// numeric id has to be turned into text before this call. Mode is a plain 32-bit integer.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        bool OpenProject([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProjId, [System.Runtime.InteropServices.InAttribute()] int Mode);
        
        /// <summary>
        /// URL is passed by reference to a VARIANT but marked In only, so a change the server makes
        /// to it is not copied back into the caller's variable.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        bool NavigateTo([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object URL);
        
        /// <summary>
        /// Both parameters carry Optional, so callers that honor it may leave them out. DefaultDate
        /// travels as a VARIANT, and the result is a VARIANT as well.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object GetCalendarDate([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object DefaultDate, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] bool ShowHours);
        
        /// <summary>
        /// The signature does not preserve the HRESULT, so a failure reported by the server
        /// surfaces as a managed exception rather than through a return value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        void ExecuteMenuItem([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ItemName);
        
        /// <summary>
        /// Project, activity and resource code members form three parallel groups, each with a
        /// value getter and setter keyed by integer ids, a value list, name and description lookups
        /// by id, and a lookup from a name to an int. Here both ids and the result are int.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        int GetProjectCodeValue([System.Runtime.InteropServices.InAttribute()] int projectid, [System.Runtime.InteropServices.InAttribute()] int projectcodeid);
        
        /// <summary>
        /// Takes the same two ids as GetProjectCodeValue, in the same order, and adds the new value
        /// as the third argument.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        void SetProjectCodeValue([System.Runtime.InteropServices.InAttribute()] int projectid, [System.Runtime.InteropServices.InAttribute()] int projectcodeid, [System.Runtime.InteropServices.InAttribute()] int projectcodevalue);
        
        /// <summary>
        /// Keyed only by the code id; the list comes back as a single VARIANT, so its element type
        /// is whatever the server places in it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object GetProjectCodeValueList([System.Runtime.InteropServices.InAttribute()] int projectcodeid);
        
        /// <summary>
        /// Takes one int id and returns a BSTR. GetProjectCodeValueDescription below has the same
        /// shape.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetProjectCodeValueName([System.Runtime.InteropServices.InAttribute()] int id);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetProjectCodeValueDescription([System.Runtime.InteropServices.InAttribute()] int id);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        int GetProjectCategoryCode([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string CategoryName);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(17)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object GetActivityCodeValueList([System.Runtime.InteropServices.InAttribute()] int activitycodeid);
        
        /// <summary>
        /// Takes taskid before projectid, then the code id. SetActivityCodeValue uses the same
        /// three in the same order and adds the value last.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(19)]
        int GetActivityCodeValue([System.Runtime.InteropServices.InAttribute()] int taskid, [System.Runtime.InteropServices.InAttribute()] int projectid, [System.Runtime.InteropServices.InAttribute()] int activitycodeid);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(20)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetActivityCodeValueName([System.Runtime.InteropServices.InAttribute()] int id);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetActivityCodeValueDescription([System.Runtime.InteropServices.InAttribute()] int id);
        
        /// <summary>
        /// DispIds are not in declaration order: 23 sits after 21, and 24 comes before 18. This is
        /// harmless for dispatch, which finds members by id, but the vtable still follows
        /// declaration order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(23)]
        int GetActivityCodeID([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string activitycodename);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(24)]
        void SetActivityCodeValue([System.Runtime.InteropServices.InAttribute()] int taskid, [System.Runtime.InteropServices.InAttribute()] int projectid, [System.Runtime.InteropServices.InAttribute()] int activitycodeid, [System.Runtime.InteropServices.InAttribute()] int activitycodevalue);
        
        /// <summary>
        /// Resource members take one entity id where activity members take two (taskid and
        /// projectid). DispId 18 falls among the ids of the activity members without affecting
        /// dispatch.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(18)]
        int GetResourceCodeValue([System.Runtime.InteropServices.InAttribute()] int resourceid, [System.Runtime.InteropServices.InAttribute()] int resourcecodeid);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(22)]
        void SetResourceCodeValue([System.Runtime.InteropServices.InAttribute()] int resourceid, [System.Runtime.InteropServices.InAttribute()] int resourcecodeid, [System.Runtime.InteropServices.InAttribute()] int resourcecodevalue);
        
        /// <summary>
        /// Matches the project and activity list getters: one int code id in, one VARIANT out.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object GetResourceCodeValueList([System.Runtime.InteropServices.InAttribute()] int resourcecodeid);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(26)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetResourceCodeValueName([System.Runtime.InteropServices.InAttribute()] int id);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(27)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetResourceCodeValueDescription([System.Runtime.InteropServices.InAttribute()] int id);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(28)]
        int GetResourceIDCode([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string CategoryName);
        
        /// <summary>
        /// Takes no arguments, so the result depends only on state the server holds at the time of
        /// the call. GetCurrentRowKey below works the same way.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(29)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object GetCurrentRowTable();
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(30)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object GetCurrentRowKey();
        
        /// <summary>
        /// Returns an int with no argument, unlike DeleteProject and OpenProject, which take
        /// project ids as strings.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        int GetCurrentProjectID();
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(31)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetCurrentProjectName();
        
        /// <summary>
        /// Takes no project id and returns nothing, so it acts on state the server holds rather
        /// than on a project named by the caller.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(33)]
        void CloseProject();
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(34)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object GetCurrentColumn();
        
        /// <summary>
        /// Like the other GetCurrent members, it takes no arguments and hands back a VARIANT.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(35)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object GetCurrentRowState();
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(36)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetFormattedData([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string TableName, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string KeyValues, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string FieldName);
        
        /// <summary>
        /// UserName and Password cross as BSTRs, so the password exists as an ordinary managed
        /// string on this side. Named is passed as VARIANT_BOOL, and the result is an int.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(37)]
        int AddUser([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string UserName, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Password, [System.Runtime.InteropServices.InAttribute()] bool Named);
        
        /// <summary>
        /// The id parameter is a string, so an int from GetProjectId has to be converted to text
        /// first.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(38)]
        bool DeleteProject([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string projectid);
        
        /// <summary>
        /// Last slot in the vtable layout. A member appended after it leaves every earlier slot
        /// unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(39)]
        int GetProjectId([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProjectShortName);
    }
    
    /// <summary>
    /// InterfaceIsIDispatch makes this a pure dispinterface: the server invokes each method through
    /// IDispatch::Invoke by DispId, so member order does not matter, but each DispId must match
    /// what the server raises. TypeLibType 4096 is FDispatchable alone, without the FDual flag set
    /// on IApplication.
    /// </summary>
    [System.Runtime.InteropServices.InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4096)))]
    [System.Runtime.InteropServices.GuidAttribute("1DF28923-3AED-11D4-B2A9-00C04F6BC1B3")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IApplicationEvents
    {
        
        /// <summary>
        /// The eight event methods use DispIds 1 through 8 in declaration order. A handler for an
        /// id the server never raises is simply never called.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        void OnRowChange();
        
        /// <summary>
        /// Cancel and TableName are passed by reference and marked In and Out. A handler can set
        /// Cancel to true, and the changed value is marshaled back to the server when the call
        /// returns. TableName arrives as a VARIANT and can be replaced the same way.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        void OnRowDeleteRequest([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref bool Cancel, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object TableName);
        
        /// <summary>
        /// Scheduling start and end are separate callbacks with no arguments, so any work that
        /// spans both has to keep its own state between them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        void OnSchedulingStart();
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        void OnSchedulingEnd();
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        void OnTabEnter();
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        void OnTabExit();
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        void OnTerminate();
        
        /// <summary>
        /// NewTab is an In/Out BSTR passed by reference, so a handler can replace the string and
        /// the new value goes back to the server.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        void OnTabChange([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string NewTab);
    }
    
    /// <summary>
    /// Each delegate copies the signature of one IApplicationEvents method, including ref and the
    /// In/Out and MarshalAs attributes. ComVisible(false) keeps the delegate out of what is exposed
    /// to COM.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IApplicationEvents_OnRowChangeEventHandler();
    
    /// <summary>
    /// Both parameters stay ref with In/Out, so a handler that assigns Cancel or TableName changes
    /// the values passed back along the event's marshaling path.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IApplicationEvents_OnRowDeleteRequestEventHandler([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref bool Cancel, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object TableName);
    
    /// <summary>
    /// The delegates here are in alphabetical order rather than DispId order; pairing with the
    /// event methods rests on their names and signatures.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IApplicationEvents_OnSchedulingEndEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IApplicationEvents_OnSchedulingStartEventHandler();
    
    /// <summary>
    /// Mirrors OnTabChange, keeping NewTab as a ref BSTR so a replacement string can flow back.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IApplicationEvents_OnTabChangeEventHandler([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string NewTab);
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IApplicationEvents_OnTabEnterEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IApplicationEvents_OnTabExitEventHandler();
    
    /// <summary>
    /// Last of the eight delegates, one for each event method. An event method added without a
    /// matching delegate has no handler type here.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IApplicationEvents_OnTerminateEventHandler();
}
#pragma warning restore 1591
