/*
 * Declares COM interop interfaces for the DAO engine, database, recordset and field collection.
 * ComImport and TypeIdentifier match them to the DAO type library through their GUIDs. Calls are
 * dispatched by each member's DispId. A typical path is _DBEngine.OpenDatabase to get a Database,
 * then OpenRecordset on it, then AddNew, setting values through Fields, then Update and Close.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DAO
{
    [ComImport]
    [Guid("00000071-0000-0010-8000-00AA006D2EA4")]
    [DefaultMember("TableDefs")]
    [TypeIdentifier]
    public interface Database : _DAO
    {
        /// <summary>
        /// DispId 0 is the COM default member, which agrees with the DefaultMember attribute on the
        /// interface.
        /// </summary>
        [DispId(0)]
        TableDefs TableDefs
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809358)]
        void Close();

        /// <summary>
        /// Name is passed as a BSTR, and the three optional arguments as VARIANTs
        /// (UnmanagedType.Struct), which C# callers may omit.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809383)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Recordset OpenRecordset([In] [MarshalAs(UnmanagedType.BStr)] string Name, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Type, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Options, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object LockEdit);
    }

    [ComImport]
    [Guid("00000053-0000-0010-8000-00AA006D2EA4")]
    [TypeIdentifier]
    public interface Fields : _DynaCollection
    {
        [DispId(1610743808)]
        short Count
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743808)]
            get;
        }

        /// <summary>
        /// The indexer takes a VARIANT, so a field can be looked up either by name or by position.
        /// </summary>
        [DispId(0)]
        Field this[[In] [MarshalAs(UnmanagedType.Struct)] object Item]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport]
    [Guid("00000031-0000-0010-8000-00AA006D2EA4")]
    [DefaultMember("Fields")]
    [TypeIdentifier]
    public interface Recordset : _DAO
    {
        [DispId(0)]
        Fields Fields
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// In DAO, a record begun with AddNew is saved only when Update is called afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(132)]
        void AddNew();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(133)]
        void Close();

        /// <summary>
        /// The defaults, 1 and false, apply when C# callers omit the arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(168)]
        void Update([In] int UpdateType = 1, [In] bool Force = false);
    }

    [ComImport]
    [Guid("00000021-0000-0010-8000-00AA006D2EA4")]
    [DefaultMember("Workspaces")]
    [TypeIdentifier]
    public interface _DBEngine : _DAO
    {
        [DispId(0)]
        Workspaces Workspaces
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Options, ReadOnly and Connect are optional VARIANTs, and Name is a BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809358)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Database OpenDatabase([In] [MarshalAs(UnmanagedType.BStr)] string Name, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Options, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object ReadOnly, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Connect);
    }
}
