namespace UIComponents.HelperClasses.Native
{
    //
    // Summary:
    //     Specifies a predefined stock icon.
    public enum SHSTOCKICONID : uint
    {
        //
        // Summary:
        //     Specifies a document icon with no associated application.
        SIID_DOCNOASSOC,
        //
        // Summary:
        //     Specifies a document with an associated application.
        SIID_DOCASSOC,
        //
        // Summary:
        //     Specifies an application.
        SIID_APPLICATION,
        //
        // Summary:
        //     Specifies a folder.
        SIID_FOLDER,
        //
        // Summary:
        //     Specifies an open folder.
        SIID_FOLDEROPEN,
        //
        // Summary:
        //     Specifies a 5.25" floppy disk drive.
        SIID_DRIVE525,
        //
        // Summary:
        //     Specifies a 3.5" floppy disk drive.
        SIID_DRIVE35,
        //
        // Summary:
        //     Specifies a removable drive.
        SIID_DRIVEREMOVE,
        //
        // Summary:
        //     Specifies a fixed drive.
        SIID_DRIVEFIXED,
        //
        // Summary:
        //     Specifies a network drive.
        SIID_DRIVENET,
        //
        // Summary:
        //     Specifies a disabled network drive.
        SIID_DRIVENETDISABLED,
        //
        // Summary:
        //     Specifies a CD-ROM drive.
        SIID_DRIVECD,
        //
        // Summary:
        //     Specifies a RAM disk drive.
        SIID_DRIVERAM,
        //
        // Summary:
        //     Specifies the entire network.
        SIID_WORLD,
        //
        // Summary:
        //     Specifies a computer on the network.
        SIID_SERVER = 15u,
        //
        // Summary:
        //     Specifies a printer.
        SIID_PRINTER,
        //
        // Summary:
        //     Specifies My Network Places.
        SIID_MYNETWORK,
        //
        // Summary:
        //     Specifies the Search feature.
        SIID_FIND = 22u,
        //
        // Summary:
        //     Specifies the Help and Support feature.
        SIID_HELP,
        //
        // Summary:
        //     Overlay used to apply a Shared icon overlay.
        SIID_SHARE = 28u,
        //
        // Summary:
        //     Overlay used to identify a Shortcut icon overlay.
        SIID_LINK,
        //
        // Summary:
        //     Overlay used to identify Offline status icon overlay.
        SIID_SLOWFILE,
        //
        // Summary:
        //     Specifies the Recycle Bin icon (empty).
        SIID_RECYCLER,
        //
        // Summary:
        //     Specifies the Recycle Bin icon (not empty).
        SIID_RECYCLERFULL,
        //
        // Summary:
        //     Specifies an audio CD media icon.
        SIID_MEDIACDAUDIO = 40u,
        //
        // Summary:
        //     Overlay used to identify a Locked file (file is in use).
        SIID_LOCK = 47u,
        //
        // Summary:
        //     Overlay used to identify a folder containing files that Autoplay treats differently.
        SIID_AUTOLIST = 49u,
        //
        // Summary:
        //     Overlay used to identify a network printer.
        SIID_PRINTERNET,
        //
        // Summary:
        //     Overlay used to identify a Shared folder.
        SIID_SERVERSHARE,
        //
        // Summary:
        //     Specifies a fax machine.
        SIID_PRINTERFAX,
        //
        // Summary:
        //     Specifies a network fax machine.
        SIID_PRINTERFAXNET,
        //
        // Summary:
        //     Specifies a print to file selection.
        SIID_PRINTERFILE,
        //
        // Summary:
        //     Overlay used to identify a Stack.
        SIID_STACK,
        //
        // Summary:
        //     Specifies a Super Video CD (SVCD) media icon.
        SIID_MEDIASVCD,
        //
        // Summary:
        //     Specifies a folder containing other items.
        SIID_STUFFEDFOLDER,
        //
        // Summary:
        //     Specifies an unknown drive type.
        SIID_DRIVEUNKNOWN,
        //
        // Summary:
        //     Specifies a DVD drive.
        SIID_DRIVEDVD,
        //
        // Summary:
        //     Specifies a DVD media icon.
        SIID_MEDIADVD,
        //
        // Summary:
        //     Specifies a DVD-RAM media icon.
        SIID_MEDIADVDRAM,
        //
        // Summary:
        //     Specifies a rewriteable DVD media icon.
        SIID_MEDIADVDRW,
        //
        // Summary:
        //     Specifies a writeable DVD media icon.
        SIID_MEDIADVDR,
        //
        // Summary:
        //     Specifies a ROM DVD media icon.
        SIID_MEDIADVDROM,
        //
        // Summary:
        //     Specifies an auto-play CD-Audio media icon.
        SIID_MEDIACDAUDIOPLUS,
        //
        // Summary:
        //     Specifies a rewriteable CD media icon.
        SIID_MEDIACDRW,
        //
        // Summary:
        //     Specifies a writeable CD media icon.
        SIID_MEDIACDR,
        //
        // Summary:
        //     Specifies a blank writable CD media icon.
        SIID_MEDIACDBURN,
        //
        // Summary:
        //     Specifies a blank CD media icon.
        SIID_MEDIABLANKCD,
        //
        // Summary:
        //     Specifies a CD-ROM media icon.
        SIID_MEDIACDROM,
        //
        // Summary:
        //     Specifies a group of audio files.
        SIID_AUDIOFILES,
        //
        // Summary:
        //     Specifies a group of image files.
        SIID_IMAGEFILES,
        //
        // Summary:
        //     Specifies a group of video files.
        SIID_VIDEOFILES,
        //
        // Summary:
        //     Specifies a group of mixed files.
        SIID_MIXEDFILES,
        //
        // Summary:
        //     Specifies the background of a folder.
        SIID_FOLDERBACK,
        //
        // Summary:
        //     Specifies the foreground of a folder.
        SIID_FOLDERFRONT,
        //
        // Summary:
        //     Overlay used to identify a secure file.
        SIID_SHIELD,
        //
        // Summary:
        //     Overlay used to identify a warning image.
        SIID_WARNING,
        //
        // Summary:
        //     Specifies an information icon.
        SIID_INFO,
        //
        // Summary:
        //     Specifies an error icon.
        SIID_ERROR,
        //
        // Summary:
        //     Specifies a key icon.
        SIID_KEY,
        //
        // Summary:
        //     Specifies software.
        SIID_SOFTWARE,
        //
        // Summary:
        //     Specifies a rename object.
        SIID_RENAME,
        //
        // Summary:
        //     Specifies delete an object.
        SIID_DELETE,
        //
        // Summary:
        //     Specifies a audio DVD media icon.
        SIID_MEDIAAUDIODVD,
        //
        // Summary:
        //     Specifies a movie DVD media icon.
        SIID_MEDIAMOVIEDVD,
        //
        // Summary:
        //     Specifies an Enhanced CD media icon.
        SIID_MEDIAENHANCEDCD,
        //
        // Summary:
        //     Specifies an Enhanced DVD media icon.
        SIID_MEDIAENHANCEDDVD,
        //
        // Summary:
        //     Specifies a HD-DVD media icon.
        SIID_MEDIAHDDVD,
        //
        // Summary:
        //     Specifies a BluRay media icon.
        SIID_MEDIABLURAY,
        //
        // Summary:
        //     Specifies a Video CD (VCD) media icon.
        SIID_MEDIAVCD,
        //
        // Summary:
        //     Specifies a DVD+R media icon.
        SIID_MEDIADVDPLUSR,
        //
        // Summary:
        //     Specifies a DVD+RW media icon.
        SIID_MEDIADVDPLUSRW,
        //
        // Summary:
        //     Specifies a desktop computer.
        SIID_DESKTOPPC,
        //
        // Summary:
        //     Specifies a mobile computer (laptop or notebook).
        SIID_MOBILEPC,
        //
        // Summary:
        //     Specifies users.
        SIID_USERS,
        //
        // Summary:
        //     Specifies smart media.
        SIID_MEDIASMARTMEDIA,
        //
        // Summary:
        //     Specifies compact flash.
        SIID_MEDIACOMPACTFLASH,
        //
        // Summary:
        //     Specifies a cell phone.
        SIID_DEVICECELLPHONE,
        //
        // Summary:
        //     Specifies a camera.
        SIID_DEVICECAMERA,
        //
        // Summary:
        //     Specifies a video camera.
        SIID_DEVICEVIDEOCAMERA,
        //
        // Summary:
        //     Specifies an audio player.
        SIID_DEVICEAUDIOPLAYER,
        //
        // Summary:
        //     Specifies the Connect to Network feature.
        SIID_NETWORKCONNECT,
        //
        // Summary:
        //     Specifies the Network and Internet feature.
        SIID_INTERNET,
        //
        // Summary:
        //     Specifies a compressed file.
        SIID_ZIPFILE,
        //
        // Summary:
        //     Specifies the Additional Options in User Accounts.
        SIID_SETTINGS,
        //
        // Summary:
        //     Specifies an HD DVD drive.
        SIID_DRIVEHDDVD = 132u,
        //
        // Summary:
        //     Specifies a BluRay drive.
        SIID_DRIVEBD,
        //
        // Summary:
        //     Specifies a HD-DVD-ROM media icon.
        SIID_MEDIAHDDVDROM,
        //
        // Summary:
        //     Specifies a HD-DVD-R media icon.
        SIID_MEDIAHDDVDR,
        //
        // Summary:
        //     Specifies a HD-DVD-RAM media icon.
        SIID_MEDIAHDDVDRAM,
        //
        // Summary:
        //     Specifies a BluRay ROM media icon.
        SIID_MEDIABDROM,
        //
        // Summary:
        //     Specifies a BluRay R media icon.
        SIID_MEDIABDR,
        //
        // Summary:
        //     Specifies a BluRay RE media icon.
        SIID_MEDIABDRE,
        //
        // Summary:
        //     Specifies a clustered disk.
        SIID_CLUSTEREDDRIVE,
        //
        // Summary:
        //     Provided for systems that define maximum icons.
        SIID_MAX_ICONS = 175u
    }
}
