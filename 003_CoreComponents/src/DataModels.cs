namespace CoreComponents
{
    /// <summary>
    /// Value 1 is left unassigned; values are fixed explicitly.
    /// </summary>
    public enum EncryptionMethod : int { NO_ENCRYPTION = 0, AES = 2 }
    public enum LoadableAssemblyHeaderVersion : int { VERSION_1 = 1 }
}
namespace CoreComponents.Logging
{
    public enum Destination : int { ANALYTICS = 0, SERVICE = 1, LAUNCHER = 2, FACILITY_MODE_CONFIRMATION = 3 }
    /// <summary>
    /// Bit values allow combined masks; VERBOSE is 255, all eight bits set, so it overlaps every
    /// other type. All (every bit) stands for no filter.
    /// </summary>
    [System.Flags]
    public enum LogType : int { ERROR = 1, WARNING = 2, INFO = 4, DEBUG = 8, SUCCESS = 16, FAILURE = 32, NOTIFICATION = 64, FATAL = 128, VERBOSE = 255, All = -1 }
}
