/*
 * Declares a runtime-callable wrapper through which managed code reaches a COM application object.
 * None of the members has a managed body, so the runtime forwards each call to the COM object
 * created from the class GUID. Text goes out as BSTRs and loose values as VARIANTs, and results
 * come back as string, object, int or bool. A failing HRESULT from any call is raised as an
 * exception rather than returned. Event subscriptions run the other way: they register managed
 * handlers with the object's IApplicationEvents source so it can call back in. Members are
 * declared out of dispatch-ID order, so each member's DispId, not its position, decides which COM
 * member it binds to.
 */
namespace PM {
    /// <summary>
    /// ComImport with the GUID makes new ApplicationClass() ask COM to create the object registered
    /// under that class ID, and that fails with a COMException when none is registered.
    /// ClassInterfaceType.None means no class interface is generated, so the object is reached only
    /// through the interfaces listed on the class. The source-interface string is a null-separated
    /// list ending in a double null. It names IApplicationEvents as the interface whose connection
    /// point the events below attach to, so renaming that interface without changing the string
    /// would break event wiring.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.GuidAttribute("D437E219-24B7-11D4-B7D5-00104B873249")]
    [System.Runtime.InteropServices.ComSourceInterfacesAttribute("PM.IApplicationEvents\0\0")]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    public class ApplicationClass : IApplication, Application, IApplicationEvents_Event {
        
        /// <summary>
        /// Its DispId is far larger than the small integers used by the other members, so a
        /// late-bound caller must use this exact value rather than assume a sequence. The result
        /// arrives as a VARIANT unpacked into object, so its runtime type is set by the COM side
        /// and has to be checked before casting.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610743808)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        public virtual extern object CreateProject([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProjectShortName, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string ParentWBS);
        
        /// <summary>
        /// Takes table, key values and field name in that order, all as BSTRs, and returns a
        /// VARIANT as object. A null string argument is sent as a null BSTR.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        public virtual extern object GetData([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string TableName, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string KeyValues, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string FieldName);
        
        /// <summary>
        /// The argument order differs from GetData: the field name comes second, the new value
        /// third and the key values last. Passing arguments in GetData's order would send the key
        /// values as the field name. Value must be something COM can hold in a VARIANT, and the
        /// bool result is converted from a VARIANT_BOOL.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        public virtual extern bool SetData([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string TableName, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string FieldName, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Value, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string KeyValues);
        
        /// <summary>
        /// Mode is passed as a plain 32-bit integer with no enum on the managed side, so the
        /// accepted values are whatever the COM object accepts.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        public virtual extern bool OpenProject([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProjId, [System.Runtime.InteropServices.In()] int Mode);
        
        /// <summary>
        /// Because URL is a ref object, a C# caller must pass an assignable variable, so a literal
        /// string has to be stored in an object local first. The In attribute limits marshaling to
        /// the inward direction, so changes the COM side makes to the VARIANT are not copied back.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        public virtual extern bool NavigateTo([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object URL);
        
        /// <summary>
        /// Both parameters are marked Optional, so C# lets either be left out. An omitted object is
        /// passed as Type.Missing, which COM receives as a missing-argument VARIANT, and an omitted
        /// bool is passed as false. The result comes back as a VARIANT in object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        public virtual extern object GetCalendarDate([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Optional()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object DefaultDate, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Optional()] bool ShowHours);
        
        /// <summary>
        /// The item name is the only input and nothing is returned, so a failure can only show up
        /// as an exception from the COM call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        public virtual extern void ExecuteMenuItem([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string ItemName);
        
        /// <summary>
        /// Takes a project ID and a code ID and returns an int directly. SetProjectCodeValue below
        /// takes the same two keys in the same order, followed by the value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        public virtual extern int GetProjectCodeValue([System.Runtime.InteropServices.In()] int projectid, [System.Runtime.InteropServices.In()] int projectcodeid);
        
        /// <summary>
        /// The three ints pass straight through with no managed-side check, so nothing here ties
        /// the value to an entry from GetProjectCodeValueList.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        public virtual extern void SetProjectCodeValue([System.Runtime.InteropServices.In()] int projectid, [System.Runtime.InteropServices.In()] int projectcodeid, [System.Runtime.InteropServices.In()] int projectcodevalue);
        
        /// <summary>
        /// The list arrives as a single VARIANT in object. Its element layout, for example whether
        /// it is an array, is set by the COM object and must be inspected at runtime.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        public virtual extern object GetProjectCodeValueList([System.Runtime.InteropServices.In()] int projectcodeid);
        
        /// <summary>
        /// An int id goes in and a BSTR comes back, converted to a managed string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string GetProjectCodeValueName([System.Runtime.InteropServices.In()] int id);
        
        /// <summary>
        /// Same int-in, BSTR-out shape as the name lookup above, bound through dispatch ID 15.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string GetProjectCodeValueDescription([System.Runtime.InteropServices.In()] int id);
        
        /// <summary>
        /// The category name goes in as a BSTR, and the int comes back directly rather than wrapped
        /// in a VARIANT.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        public virtual extern int GetProjectCategoryCode([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string CategoryName);
        
        /// <summary>
        /// Follows the same pattern as the project code list: one int in, one VARIANT out as
        /// object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(17)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        public virtual extern object GetActivityCodeValueList([System.Runtime.InteropServices.In()] int activitycodeid);
        
        /// <summary>
        /// Key order is task ID, then project ID, then code ID. SetActivityCodeValue keeps that
        /// order and appends the value, so the same three arguments can be reused for both calls.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(19)]
        public virtual extern int GetActivityCodeValue([System.Runtime.InteropServices.In()] int taskid, [System.Runtime.InteropServices.In()] int projectid, [System.Runtime.InteropServices.In()] int activitycodeid);
        
        /// <summary>
        /// Int id in, BSTR out, matching the project and resource name lookups.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(20)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string GetActivityCodeValueName([System.Runtime.InteropServices.In()] int id);
        
        /// <summary>
        /// Same shape as the name lookup, bound through dispatch ID 21.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string GetActivityCodeValueDescription([System.Runtime.InteropServices.In()] int id);
        
        /// <summary>
        /// Name in as a BSTR, int out directly.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(23)]
        public virtual extern int GetActivityCodeID([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string activitycodename);
        
        /// <summary>
        /// Takes four ints in the order task, project, code, value and returns nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(24)]
        public virtual extern void SetActivityCodeValue([System.Runtime.InteropServices.In()] int taskid, [System.Runtime.InteropServices.In()] int projectid, [System.Runtime.InteropServices.In()] int activitycodeid, [System.Runtime.InteropServices.In()] int activitycodevalue);
        
        /// <summary>
        /// The resource code calls take the resource ID first and the code ID second. They use
        /// dispatch IDs 18 and 22, which fall among the activity code IDs, so the numbering does
        /// not follow the grouping here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(18)]
        public virtual extern int GetResourceCodeValue([System.Runtime.InteropServices.In()] int resourceid, [System.Runtime.InteropServices.In()] int resourcecodeid);
        
        /// <summary>
        /// Same key order as GetResourceCodeValue with the value appended, and no result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(22)]
        public virtual extern void SetResourceCodeValue([System.Runtime.InteropServices.In()] int resourceid, [System.Runtime.InteropServices.In()] int resourcecodeid, [System.Runtime.InteropServices.In()] int resourcecodevalue);
        
        /// <summary>
        /// Returns one VARIANT as object, like the project and activity list calls.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        public virtual extern object GetResourceCodeValueList([System.Runtime.InteropServices.In()] int resourcecodeid);
        
        /// <summary>
        /// Int id in, BSTR out.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(26)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string GetResourceCodeValueName([System.Runtime.InteropServices.In()] int id);
        
        /// <summary>
        /// Int id in, BSTR out, bound through dispatch ID 27.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(27)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string GetResourceCodeValueDescription([System.Runtime.InteropServices.In()] int id);
        
        /// <summary>
        /// Like the other name lookups, it takes the name as a BSTR and returns an int directly.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(28)]
        public virtual extern int GetResourceIDCode([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string CategoryName);
        
        /// <summary>
        /// Takes no arguments, so the result depends only on state held inside the COM object. That
        /// result comes back as a VARIANT in object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(29)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        public virtual extern object GetCurrentRowTable();
        
        /// <summary>
        /// Also argument-free and VARIANT-returning; it is a separate call from GetCurrentRowTable,
        /// so the two results are read at different moments.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(30)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        public virtual extern object GetCurrentRowKey();
        
        /// <summary>
        /// Dispatch ID 11 is declared after IDs 29 and 30, another case where position says nothing
        /// about binding.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        public virtual extern int GetCurrentProjectID();
        
        /// <summary>
        /// Returns the name as a BSTR converted to string, while the ID call above returns a plain
        /// int.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(31)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string GetCurrentProjectName();
        
        /// <summary>
        /// Returns nothing, so a caller learns of failure only through an exception raised from a
        /// failing HRESULT.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(33)]
        public virtual extern void CloseProject();
        
        /// <summary>
        /// No arguments, with a VARIANT result returned as object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(34)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        public virtual extern object GetCurrentColumn();
        
        /// <summary>
        /// No arguments, with a VARIANT result returned as object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(35)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        public virtual extern object GetCurrentRowState();
        
        /// <summary>
        /// Takes the same three arguments in the same order as GetData, but the result is marshaled
        /// as a BSTR, so it arrives as a string rather than an arbitrary VARIANT.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(36)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string GetFormattedData([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string TableName, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string KeyValues, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string FieldName);
        
        /// <summary>
        /// Both strings are sent as BSTRs, Named is marshaled as a VARIANT_BOOL, and the int result
        /// is returned unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(37)]
        public virtual extern int AddUser([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string UserName, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Password, [System.Runtime.InteropServices.In()] bool Named);
        
        /// <summary>
        /// The project argument here is a string while GetProjectId returns an int, so a value from
        /// that call must be converted to text before it can be passed in.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(38)]
        public virtual extern bool DeleteProject([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string projectid);
        
        /// <summary>
        /// Takes the short name as a BSTR and returns an int.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(39)]
        public virtual extern int GetProjectId([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProjectShortName);
        
        /// <summary>
        /// The event members are extern, and the runtime implements their add and remove accessors.
        /// Subscribing connects a managed handler to the IApplicationEvents source named on the
        /// class, and unsubscribing detaches it.
        /// </summary>
        [method: System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern event IApplicationEvents_OnRowChangeEventHandler OnRowChange;
        
        /// <summary>
        /// Unlike the methods, the events carry no DispId. Which COM callback raises each one is
        /// decided by its delegate type and the source interface, not by anything on this class.
        /// </summary>
        [method: System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern event IApplicationEvents_OnRowDeleteRequestEventHandler OnRowDeleteRequest;
        
        /// <summary>
        /// Scheduling start and end are separate events, so a handler that needs both must
        /// subscribe to each.
        /// </summary>
        [method: System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern event IApplicationEvents_OnSchedulingStartEventHandler OnSchedulingStart;
        
        [method: System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern event IApplicationEvents_OnSchedulingEndEventHandler OnSchedulingEnd;
        
        /// <summary>
        /// Tab enter and tab exit are separate events, each with its own delegate type.
        /// </summary>
        [method: System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern event IApplicationEvents_OnTabEnterEventHandler OnTabEnter;
        
        [method: System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern event IApplicationEvents_OnTabExitEventHandler OnTabExit;
        
        [method: System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern event IApplicationEvents_OnTerminateEventHandler OnTerminate;
        
        [method: System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern event IApplicationEvents_OnTabChangeEventHandler OnTabChange;
    }
}
