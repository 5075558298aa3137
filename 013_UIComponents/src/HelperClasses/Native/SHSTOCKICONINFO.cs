using System.Runtime.InteropServices;

namespace UIComponents.HelperClasses.Native
{
    //
    // Summary:
    //     Receives information about a stock icon via a call to SHGetStockIconInfo.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SHSTOCKICONINFO
    {

        /// <summary>
        /// Fixed length of szPath in characters; with Unicode marshalling the inline buffer is
        /// twice that in bytes, and longer paths are truncated.
        /// </summary>
        public const int MAX_PATH = 260;

        //
        // Summary:
        //     The size of this structure, in bytes.
        public uint cbSize;
        //
        // Summary:
        //     The handle to the icon.
        public nint hIcon;
        //
        // Summary:
        //     The system image list index of the icon.
        public int iSysIconIndex;
        //
        // Summary:
        //     The index of the icon within the system image list.
        public int iIcon;
        //
        // Summary:
        //     A null-terminated string property that contains the path to the icon.
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
        public string szPath;
    }
}
