/*
 * Declares a slice of the MSHTML document COM interface: only its parentWindow getter, dispatch ID
 * 1034, which returns the window as an IHTMLWindow2.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace mshtml
{
    [Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
    [ComImport]
    [TypeIdentifier]
    public interface IHTMLDocument2 : IHTMLDocument
    {
        [DispId(1034)]
        IHTMLWindow2 parentWindow
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1034)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
