/*
 * Declares managed views of three COM interfaces through which this assembly calls an external COM
 * component: two settable monitor slots, read-only text header fields of a data source, and a
 * collection with an indexer, a count and two methods that take data source specification objects.
 * Every accessor and method is marked InternalCall with runtime code, so none has a managed body
 * and the runtime forwards each call to the COM object behind the interface.
 */
namespace mdroapi
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// With TypeIdentifier, the runtime treats any interface carrying this Guid as the same type,
    /// so the Guid must stay exactly as written. Member order fixes the COM vtable slots, so
    /// reordering or inserting members would send calls to the wrong native method.
    /// </summary>
    [ComImport, Guid("19A196B0-C4DB-4EA0-A489-67D7A22C65C0"), TypeIdentifier]
    public interface ICompositeMonitor
    {
        /// <summary>
        /// Get and set share DispId 1 as a property get/put pair, and MarshalAs Interface passes
        /// the Monitor as a COM interface pointer.
        /// </summary>
        [DispId(1)]
        Monitor LogMonitor { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)] get; [param: In, MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)] set; }

        [DispId(2)]
        Monitor ProgressMonitor { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)] get; [param: In, MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)] set; }
    }

    [ComImport, Guid("39D3CAB0-1883-46F3-B209-ABA71871A28C"), TypeIdentifier]
    public interface IDataSourceHeader
    {
        /// <summary>
        /// MarshalAs BStr has the interop marshaller turn each returned COM BSTR into a managed
        /// string; with getters only, callers can read these fields but not change them.
        /// </summary>
        [DispId(1)]
        string SampleName { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)] get; }

        [DispId(2)]
        string SampleId { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)] get; }

        [DispId(3)]
        string Comment { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)] get; }

        [DispId(4)]
        string CreationDate { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)] get; }

        [DispId(5)]
        string Operator { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(5)] get; }

        [DispId(6)]
        string Version { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(6)] get; }

        [DispId(7)]
        string Instrument { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(7)] get; }

        [DispId(8)]
        string InstrumentMethod { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(8)] get; }
    }

    [ComImport, Guid("8EC3F248-9FC1-4D85-9323-682B8717649B"), TypeIdentifier]
    public interface IDataSourceCollection2 : IDataSourceCollection
    {
        /// <summary>
        /// DispId 0 is the COM default member, which is why the item accessor is exposed as the
        /// indexer.
        /// </summary>
        [DispId(0)]
        IDataSourceObj this[[In] int lIndex] { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0)] get; }

        [DispId(1)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)] get; }

        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(0xc), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        IDataSourceObj Open2([In, MarshalAs(UnmanagedType.Interface)] DataSourceSpec piDSSpec);

        [DispId(13), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OpenColln([In, MarshalAs(UnmanagedType.Interface)] DataSourceSpecCollection piDSSpecColln);
    }
}
