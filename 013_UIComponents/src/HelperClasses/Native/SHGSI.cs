/*
 * Flag values for the Win32 SHGetStockIconInfo call, combined with bitwise OR; SHGSI_LARGEICON and
 * SHGSI_ICONLOCATION are both zero and add no bits.
 */
namespace UIComponents.HelperClasses.Native
{
    using System;

    [Flags]
    public enum SHGSI : uint
    {
        SHGSI_ICONLOCATION = 0,
        SHGSI_ICON = 0x000000100,
        SHGSI_SYSICONINDEX = 0x00004000,
        SHGSI_LINKOVERLAY = 0x000008000,
        SHGSI_SELECTED = 0x000010000,
        SHGSI_LARGEICON = 0x000000000,
        SHGSI_SMALLICON = 0x000000001,
        SHGSI_SHELLICONSIZE = 0x000000004
    }
}
