/*
 * Declares the MSHTML frames collection COM interface with only its item member, which takes a
 * VARIANT index by reference and returns a VARIANT.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace mshtml
{
    [Guid("332C4426-26CB-11D0-B483-00C04FD90119")]
    [ComImport]
    [DefaultMember("item")]
    [TypeIdentifier]
    public interface IHTMLFramesCollection2
    {
        /// <summary>
        /// Dispatch ID 0 marks item as the default member.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object item([In][MarshalAs(UnmanagedType.Struct)] ref object pvarIndex);
    }
}
