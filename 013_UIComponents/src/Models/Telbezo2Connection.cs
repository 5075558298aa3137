using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DataModels;

namespace UIComponents.Models
{
    /// <summary>
    /// Represents the information for one connection within this type
    /// of file:
    /// 
    /// !Notes
    /// VIEW INFORMATION ON ALL YOUR SUPPORTED FACILITY CONNECTIONS HERE:
    /// !Numbered Lines: begin with a pipe and/or any number of numbers:
    /// !Labeled Lines: a# Id:#must not contain pipe
    /// Id: - Connection Id used in troubleshooting. Not a database id field.
    /// Host: - Computer being connected to. May be internet connection.
    /// Unit: - Your facility id code.
    /// Status: - Valid values include (Active, Not Active)
    /// LastConnect: - Date of last connection update from CoreProcessor.
    /// Desc: - Text describing the parameters of the connection.
    /// </summary>
    public class Telbezo2Connection
    {
        /// <summary>
        /// A timeout of 0 means no limit, going by the common ADO.NET convention.
        /// </summary>
        private const int COMMAND_TIMEOUT = 0;
        private const string PREFIX_ID = "Id:";
        private const string PREFIX_HOST = "Host:";
        private const string PREFIX_UNIT = "Unit:";
        private const string PREFIX_STATUS = "Status:";
        private const string PREFIX_LAST_CONNECT = "LastConnect:";
        private const string PREFIX_DESCRIPTION = "Desc:";
        private const string PREFIX_TARGET_DATABASE = "TELBEZO2data";
        private const string SUFFIX_DATA_LINKAGE = "Data Linkage";
        public const string ACTIVE = "Active";
        public const string NOT_ACTIVE = "Not Active";

        /// <summary>
        /// Exact formats tried for LastConnect, parsed with the current culture, so month names
        /// must be in that culture.
        /// </summary>
        private static string[] LAST_CONNECT_DATE_FORMATS = new[]
        {
      "dd-MMM-yyyy HH:mm:ss",
      "d-MMM-yyyy HH:mm:ss",
      "yyyy-MMM-dd HH:mm:ss",
      "yyyy-MMM-d HH:mm:ss",
      "yyyy-MM-dd HH:mm:ss",
    };

        /// <summary>
        /// Id code to highlight the connection being referenced.
        /// </summary>
        public int Id { get; private set; }
        /// <summary>
        /// The Sql IP adress of the AppDataSource being referenced in the connection.
        /// </summary>
        public string Host { get; private set; }
        /// <summary>
        /// The HFRCode being referenced in the connection.
        /// </summary>
        public string HFRCode { get; private set; }
        /// <summary>
        /// Status: could be Active or Not Active.
        /// </summary>
        public string Status { get; private set; }
        /// <summary>
        /// Last time the connection was updated.
        /// </summary>
        public DateTime? LastConnect { get; private set; }
        /// <summary>
        /// Free text description including the FacilityName in our SCOPE.
        /// </summary>
        public string Description { get; private set; }


        /// <summary>
        /// Description without "Data Linkage", trimmed, then joined to the code. Example: "Mbeya
        /// Hospital Data Linkage" with code 105 gives "Mbeya Hospital - 105". Returns null if
        /// either part is blank.
        /// </summary>
        public string QualifiedName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(HFRCode))
                    return null;

                if (string.IsNullOrWhiteSpace(Description))
                    return null;

                var value = Description.Replace(SUFFIX_DATA_LINKAGE, string.Empty);

                value = value.Trim();

                if (string.IsNullOrWhiteSpace(value))
                    return null;

                var qualifiedName = value + " - " + HFRCode;

                return qualifiedName;
            }
        }

        /// <summary>
        /// Retrieves the TELBEZO2 Connections dumped by CoreProcessor onto the local drive.
        /// </summary>
        /// <returns>A List of all the telbezo2Connections that are saved in the default CoreProcessor file.</returns>
        public static List<Telbezo2Connection> GetTELBEZO2Connections()
        {
            // Looks only at this fixed folder and returns null if it is absent.
            var hardDrive = new DirectoryInfo(@"C:\OBLAREX");

            if (!hardDrive.Exists)
                return null;

            var fileSearch = hardDrive.GetFiles("MyConnsInfo.txt");

            // Not enough files
            if (fileSearch.Length == 0)
                return null;

            // Too many files
            if (fileSearch.Length != 1)
                return null;

            return GetTELBEZO2Connections(fileSearch[0].FullName);
        }

        /// <summary>
        /// Retrieves all valid telbezo2Connections that are specifically dumped by CoreProcessor into the local drive.
        /// </summary>
        /// <param name="targetFilename">The path to the CoreProcessor saved file</param>
        /// <returns>A List of all the Telbezo2Connections in the filename received.</returns>
        public static List<Telbezo2Connection> GetTELBEZO2Connections(string targetFilename)
        {
            // Returns null for an empty file, but an empty list when no line is usable.
            var lines = File.ReadAllLines(targetFilename);

            if (lines.Length == 0)
                return null;

            var results = new List<Telbezo2Connection>();
            foreach (var line in lines)
            {
                // Empty segments are dropped, so "||Id:3" still yields a single segment.
                var segments = line.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                // A line needs at least two segments, so a line with only one labelled field is
                // skipped.
                if (segments.Length < 2)
                    continue;

                var row = new Telbezo2Connection();
                var addRow = false;
                foreach (var segment in segments)
                {
                    // The Id text is not trimmed, so "Id: 5" still parses because int.TryParse
                    // allows leading spaces, while an unparsable Id is simply ignored.
                    if (segment.StartsWith(PREFIX_ID, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (int.TryParse(segment.Substring(PREFIX_ID.Length),
                            out var id))
                        {
                            row.Id = id;
                            addRow = true;
                        }
                    }
                    else if (segment.StartsWith(PREFIX_HOST, StringComparison.InvariantCultureIgnoreCase))
                    {
                        var host = segment.Substring(PREFIX_HOST.Length);
                        host = host?.Trim();

                        if (!string.IsNullOrWhiteSpace(host))
                        {
                            row.Host = host;
                            addRow = true;
                        }
                    }
                    else if (segment.StartsWith(PREFIX_UNIT, StringComparison.InvariantCultureIgnoreCase))
                    {
                        var unit = segment.Substring(PREFIX_UNIT.Length);
                        unit = unit?.Trim();

                        if (!string.IsNullOrWhiteSpace(unit))
                        {
                            row.HFRCode = unit;
                            addRow = true;
                        }
                    }
                    else if (segment.StartsWith(PREFIX_STATUS, StringComparison.InvariantCultureIgnoreCase))
                    {
                        var status = segment.Substring(PREFIX_STATUS.Length);
                        status = status?.Trim();

                        if (!string.IsNullOrWhiteSpace(status))
                        {
                            row.Status = status;
                            addRow = true;
                        }
                    }
                    else if (segment.StartsWith(PREFIX_LAST_CONNECT, StringComparison.InvariantCultureIgnoreCase))
                    {
                        var lastConnectStr = segment.Substring(
                            PREFIX_LAST_CONNECT.Length)?.Trim();

                        if (DateTime.TryParseExact(lastConnectStr,
                          LAST_CONNECT_DATE_FORMATS,
                          CultureInfo.CurrentCulture,
                          DateTimeStyles.None,
                          out var lastConnect))
                        {
                            row.LastConnect = lastConnect;
                            addRow = true;
                        }
                    }
                    else if (segment.StartsWith(PREFIX_DESCRIPTION, StringComparison.InvariantCultureIgnoreCase))
                    {
                        var description = segment.Substring(PREFIX_DESCRIPTION.Length);
                        description = description?.Trim();

                        if (!string.IsNullOrWhiteSpace(description))
                        {
                            row.Description = description;
                            addRow = true;
                        }
                    }
                }

                // A row is kept if any one field parsed; the other properties stay null or 0.
                if (addRow) results.Add(row);
            }

            // might still have only invalid lines even though file is not empty
            return results;
        }

        /// <summary>
        /// Extract the AppDataSource couple host and HFRCode in the target collection by filtering and picking the first element.
        /// </summary>
        /// <param name="connections"></param>
        /// <param name="targetHFRCode"></param>
        /// <returns></returns>
        public static Telbezo2Connection GetTELBEZO2Connection(
          IEnumerable<Telbezo2Connection> connections, string targetHFRCode)
        {
            // The HFRCode match is exact and case-sensitive.
            var filtered = connections.Where(c =>
              c.HFRCode == targetHFRCode).ToList();

            if (filtered.Count == 0)     // not found
                return null;

            if (filtered.Count == 1)     // found exactly matching
                return filtered.First();

            // search for ACTIVE connection
            var active = filtered.Where(c => c.Status == ACTIVE).ToList();
            if (active.Count == 0)       // if not found, select the first
                return filtered.First();

            if (active.Count == 1)       // found 1 ACTIVE connection
                return active.First();

            // found more than one ACTIVE connection
            return filtered.First();     // select the first
        }


    }
}
