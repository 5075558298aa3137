/*
 * Exchanges messages between processes through files in a shared communication folder. SendMessage
 * serializes a message to JSON and writes it as a GUID-named .log file in the subfolder for its
 * destination. RetrieveMessages reads that subfolder oldest first and records each file's path in
 * Location, and DeleteMessage uses that path to remove the file. A message must therefore be
 * retrieved before it can be deleted. The static helpers build preset messages and send them to
 * the ANALYTICS or SERVICE subfolder.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using DataModels;
using UIComponents.HelperClasses;

namespace UIComponents.Models.Synchronization
{
    [Obsolete("This method will be completely removed in the future versions",true)]
    [DataContract]
    public class Message : ModelBase
    {
        /// <summary>
        /// Each value maps to a subfolder with the same text in both SendMessage and
        /// RetrieveMessages. A new value must be added to both chains, or sending returns false and
        /// retrieving returns null.
        /// </summary>
        public enum Destination
        {
            ANALYTICS,
            SERVICE,
            LAUNCHER,
            FACILITY_MODE_CONFIRMATION
        }
        /// <summary>
        /// Title values that mark the kind of message; the MSG_ constants hold readable text
        /// instead.
        /// </summary>
        public const string REGISTRATION_UPDATE_REQUEST = "REGISTRATION_UPDATE_REQUEST";
        public const string CLEANING_UP_LOG_FILES = "CLEANING_UP_LOG_FILES";
        public const string FACILITY_MODE_CONFIRMATION_UPDATE = "FACILITY_MODE_CONFIRMATION_UPDATE";
        public const string CHECKING_FACILITY_MODE_STATUS = "CHECKING_FACILITY_MODE_STATUS";
        public const string INITIALIZING_LOCAL_STORAGE = "INITIALIZING_LOCAL_STORAGE";
        public const string APPLYING_DATA_MIGRATION = "APPLYING_DATA_MIGRATION";
        public const string GENERATING_SAMPLE_REPORTS = "GENERATING_SAMPLE_REPORTS";
        public const string SYNCHRONIZING_SAMPLE_REPORTS = "SYNCHRONIZING_SAMPLE_REPORTS";
        public const string FACILITY_MODE_CONFIRMATION_FAILED = "FACILITY_MODE_CONFIRMATION_FAILED";
        public const string FACILITY_MODE_CONFIRMATION_COMPLETED = "FACILITY_MODE_CONFIRMATION_COMPLETED";
        public const string MSG_GENERATING_SAMPLE_REPORTS = "Generating sample aggregated reports";
        public const string MSG_SYNCHRONIZING_SAMPLE_REPORTS = "Synchronizing sample reports";
        [DataMember]
        public string Title { get; set; } // For simple messages, this is all we need
        [DataMember]
        public string Subtitle { get; set; }
        /// <summary>
        /// Json.NET honours DataContract, so only the DataMember properties are written to and read
        /// from the files.
        /// </summary>
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string Data { get; set; }
        [DataMember]
        public bool IsActionRequired { get; set; }
        [DataMember]
        public bool IsInternalMessage { get; set; }
        [DataMember]
        public bool IsNotification { get; set; }
        [DataMember]
        public bool IsProgressUpdate { get; set; }
        [DataMember]
        public bool IsPopupNotification { get; set; }
        [DataMember]
        public string TaskId { get; set; }
        /// <summary>
        /// The constructor sets this to local time, and the serialized value keeps the sender's
        /// timestamp.
        /// </summary>
        [DataMember]
        public DateTime DateGenerated { get; set; }
        /// <summary>
        /// Filled in by RetrieveMessages with the full path of the file the message was read from;
        /// DeleteMessage relies on it.
        /// </summary>
        [DataMember]
        public string Location { get; set; }
        public Message()
        {
            DateGenerated = DateTime.Now;
        }

        public bool SendMessage(Destination destination)
        {
            return SendMessage(this, destination);
        }
        #region SYNTAX SUGAR
        /// <summary>
        /// Each read builds a new instance, so changes made by one caller never leak into the next.
        /// </summary>
        public static Message FacilityRegistrationUpdate
        {
            get
            {
                return new Message { Title = REGISTRATION_UPDATE_REQUEST, IsActionRequired = true, DateGenerated = DateTime.Now };
            }
        }
        public static Message FacilityModeConfirmationUpdate
        {
            get
            {
                return new Message { Title = FACILITY_MODE_CONFIRMATION_UPDATE, IsActionRequired = true, DateGenerated = DateTime.Now };
            }
        }
        #endregion
        #region SENDING AND RETRIEVING MESSAGES
        /// <summary>
        /// Serializes first, then resolves the destination folder, so an undefined Destination
        /// value returns false before anything touches the disk.
        /// </summary>
        public static bool SendMessage(Message message,Destination destination)
        {
            string json = JsonConvert.SerializeObject(message);
            if (string.IsNullOrWhiteSpace(json))
                return false;
            string root = GenericTools.GetCommunicationFolder();
            string destinationFolder;
            if (destination == Destination.ANALYTICS)
                destinationFolder = "ANALYTICS";
            else if (destination == Destination.SERVICE)
                destinationFolder = "SERVICE";
            else if (destination == Destination.LAUNCHER)
                destinationFolder = "LAUNCHER";
            else if (destination == Destination.FACILITY_MODE_CONFIRMATION)
                destinationFolder = "FACILITY_MODE_CONFIRMATION";
            else return false;
            string directory = Path.Combine(root,destinationFolder);
            // Creates the folder and widens its permissions only the first time; an existing
            // folder is used as it is.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
                GenericTools.MakeDirectoryAccessibleToEveryone(directory);
            }
            // The random GUID gives each message its own file, so concurrent senders never
            // overwrite one another. An example is "<guid>.log" inside ANALYTICS.
            string location = Path.Combine(directory, Guid.NewGuid().ToString()+".log");
            // Write errors are not caught here, so they reach the caller instead of becoming a
            // false result.
            File.WriteAllText(location,json);
            GenericTools.MakeFileAccessibleToEveryone(location);
            return true;
        }
        /// <summary>
        /// Returns null for an undefined destination, a missing folder, or a folder with no .log
        /// files. Returns a possibly empty list when files exist, because unreadable, blank or
        /// unparsable files are skipped. Callers must handle both null and empty.
        /// </summary>
        public static List<Message> RetrieveMessages(Message.Destination destination)
        {
            string root = GenericTools.GetCommunicationFolder();
            string destinationFolder;
            if (destination == Destination.ANALYTICS)
                destinationFolder = "ANALYTICS";
            else if (destination == Destination.SERVICE)
                destinationFolder = "SERVICE";
            else if (destination == Destination.LAUNCHER)
                destinationFolder = "LAUNCHER";
            else if (destination == Destination.FACILITY_MODE_CONFIRMATION)
                destinationFolder = "FACILITY_MODE_CONFIRMATION";
            else return null;
            var communicationFolder = Path.Combine(root,destinationFolder);
            DirectoryInfo directoryInfo = new DirectoryInfo(communicationFolder);
            if (!directoryInfo.Exists)
                return null;
            FileInfo[] directoryFiles = directoryInfo.GetFiles("*.log");
            if (directoryFiles != null && directoryFiles.Length > 0)
            {
                // Oldest file first, so messages are handled in the order they were created.
                directoryFiles = directoryFiles.OrderBy(f => f.CreationTime).ToArray();
                List<Message> messages = new List<Message>();
                foreach (var fileInfo in directoryFiles)
                {
                    string log;
                    // A file that cannot be read, such as one still open for writing, is skipped.
                    // It is not deleted, so the next call reads it again.
                    try
                    {
                        log = File.ReadAllText(fileInfo.FullName);
                    }
                    catch
                    {
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(log))
                    {
                        continue;
                    }
                    // Invalid JSON is ignored in the same way, and its file stays in the folder.
                    try
                    {
                        var message = JsonConvert.DeserializeObject<Message>(log);
                        if (message != null)
                        {
                            // Overwrites any Location value stored in the JSON with the file's
                            // actual path.
                            message.Location = fileInfo.FullName;
                            messages.Add(message);
                        }
                    }
                    catch { }
                }
                return messages;
            }
            return null;
        }

        /// <summary>
        /// Returns true only when the file was found and deleted. It returns false for a null
        /// message, an empty Location, a file that is already gone, or a failed delete.
        /// </summary>
        public static bool DeleteMessage(Message message)
        {
            if (message == null)
                return false;
            if (string.IsNullOrWhiteSpace(message.Location))
                return false;
            if (!File.Exists(message.Location))
                return false;
            try
            {
                File.Delete(message.Location);
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion
        #region TARGETED METHODS
        /// <summary>
        /// Sends a notification that needs no action, carrying a title and a description.
        /// </summary>
        public static bool NotifyAnalytics(string msg,string description)
        {
            Message message = new Message
            {
                DateGenerated = DateTime.Now,
                Title = msg,
                IsActionRequired = false,
                IsNotification = true,
                Description = description
            };
            return message.SendMessage(Destination.ANALYTICS);
        }

        /// <summary>
        /// Same as NotifyAnalytics but also flagged as a popup; IsActionRequired keeps its default
        /// of false.
        /// </summary>
        public static bool PopupNotify(string msg, string description)
        {
            Message message = new Message
            {
                DateGenerated = DateTime.Now,
                Title = msg,
                Description = description,
                IsNotification = true,
                IsPopupNotification = true
            };
            return message.SendMessage(Destination.ANALYTICS);
        }

        /// <summary>
        /// Sets all three flags at once, so the message counts as a notification, a popup and a
        /// progress update.
        /// </summary>
        public static bool NotifyFacilityRegistationProgress(string msg, string description)
        {
            Message message = new Message
            {
                DateGenerated = DateTime.Now,
                Title = msg,
                Description = description,
                IsPopupNotification = true,
                IsNotification = true,
                IsProgressUpdate = true
            };
            return message.SendMessage(Destination.ANALYTICS);
        }

        /// <summary>
        /// Progress-only overload: IsNotification is false and only Title is set.
        /// </summary>
        public static bool NotifyAnalytics(string progressUpdate)
        {
            Message message = new Message
            {
                DateGenerated = DateTime.Now,
                Title = progressUpdate,
                IsActionRequired = false,
                IsNotification = false,
                IsProgressUpdate = true
            };
            return message.SendMessage(Destination.ANALYTICS);
        }
        /// <summary>
        /// Unlike the notify helpers, this one goes to SERVICE, using the action-required preset
        /// message.
        /// </summary>
        public static bool RequestFacilityRegistrationUpdate()
        {
            Message msg = FacilityRegistrationUpdate;
            return msg.SendMessage(Destination.SERVICE);
        }
        public static bool RequestFacilityModeConfirmationUpdates()
        {
            Message msg = FacilityModeConfirmationUpdate;
            return msg.SendMessage(Destination.SERVICE);
        }
        #endregion
    }
}
