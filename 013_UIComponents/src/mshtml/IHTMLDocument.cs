using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// Base interface of IHTMLDocument2 (embedded interop copy, like its neighbours); none of its
    /// own members is called.
    /// </summary>
    [Guid("626FC520-A41E-11CF-A731-00A0C9082637")]
    [ComImport]
    [TypeIdentifier]
    public interface IHTMLDocument
    {
    }
}
