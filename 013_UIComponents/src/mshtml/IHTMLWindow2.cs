/*
 * Declares part of the MSHTML window COM interface: its default item member and scrollTo, which
 * scrolls the window to x, y.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace mshtml
{
    [Guid("332C4427-26CB-11D0-B483-00C04FD90119")]
    [ComImport]
    [DefaultMember("item")]
    [TypeIdentifier]
    public interface IHTMLWindow2 : IHTMLFramesCollection2
    {
        /// <summary>
        /// COM interop requires base members redeclared here; new silences the hiding warning.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Struct)]
        new object item([In][MarshalAs(UnmanagedType.Struct)] ref object pvarIndex);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1168)]
        void scrollTo([In] int x, [In] int y);
    }
}
