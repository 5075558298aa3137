/*
 * Stores named application settings as text and upserts them by name through the database context.
 * Save and SaveAsync take a name and a value. The object overloads turn the value into text with
 * ToString and pass it to the string versions. Those look the row up by Name, insert it if it is
 * absent or overwrite Value if it is present, and commit at once. ValueDataType later infers how
 * the stored text can be read back.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml.Serialization;
using DataModels.Databases;

namespace DataModels
{
    /// <summary>
    /// This class represents the settings associated with this application
    /// </summary>
    [DataContract]
	public class ApplicationSetting : UniqueNameDescriptionBasedModel
    {
        #region Properties

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        /// <value>
        /// The value
        /// </value>
        [Required]
        [DataMember]
        public string Value { get; set; }
        /// <summary>
        /// Gets the data type the value can be parsed as.
        /// </summary>
        /// <returns></returns>
        [NotMapped]
        [XmlIgnore]
        public Type ValueDataType
        {
            // The checks run in order: bool, then DateTime, then a fallback. "True" or "false"
            // reports bool, text that only DateTime can parse reports DateTime, and text such as
            // "abc" reports string. Only the Type is returned; the parsed values are discarded.
            get
            {
                if (bool.TryParse(Value, out bool newValue))
                {
                    return true.GetType();
                }
                else if (DateTime.TryParse(Value, out DateTime result))
                {
                    return DateTime.Now.GetType();
                }
                else
                {
                    return string.Empty.GetType();
                }
            }
        }
        #endregion

        #region setting names

        /// <summary>
        /// Each setting-name constant has a value identical to its identifier, so the stored Name
        /// column reads the same as the constant used in code.
        /// </summary>
        public const string SETTING_ENABLE_LOG_ACTION_EXECUTING = "SETTING_ENABLE_LOG_ACTION_EXECUTING";
        public const string SETTING_ENABLE_LOG_ACTION_EXECUTED = "SETTING_ENABLE_LOG_ACTION_EXECUTED";
        public const string SETTING_ENABLE_LOG_RESULT_EXECUTING = "SETTING_ENABLE_LOG_RESULT_EXECUTING";
        public const string SETTING_ENABLE_LOG_RESULT_EXECUTED = "SETTING_ENABLE_LOG_RESULT_EXECUTED";

        public const string SETTING_TELBEZO2_LATEST_VERSION = "SETTING_TELBEZO2_LATEST_VERSION";
        public const string SETTING_TELBEZO2_STABLE_VERSION = "SETTING_TELBEZO2_STABLE_VERSION";
        public const string SETTING_ANALYTICS_VERSION = "SETTING_ANALYTICS_VERSION";
        public const string CQI_DATA_OPTIMIZATION_TASK_RUNNING = "CQI_DATA_OPTIMIZATION_TASK_RUNNING";
        public const string CQI_DATA_OPTIMIZATION_TASK_START_TIME = "CQI_DATA_OPTIMIZATION_TASK_START_TIME";
        public const string CQI_DATA_OPTIMIZATION_TASK_FINISHED_TIME = "CQI_DATA_OPTIMIZATION_TASK_FINISHED_TIME";
        public const string CQI_DATA_OPTIMIZATION_TASK_RUNNING_TIME = "CQI_DATA_OPTIMIZATION_TASK_RUNNING_TIME";
        public const string CQI_DATA_OPTIMIZATION_TASK_COMPLETED_SUCCESSFULLY = "CQI_DATA_OPTIMIZATION_TASK_COMPLETED_SUCCESSFULLY";
        #endregion

        #region save function

        /// <summary>
        /// Returns false without touching the database when db is null, or when name or value is
        /// null, empty or whitespace; otherwise it returns true after saving. A value of only
        /// spaces therefore cannot be stored, so a setting cannot be blanked through this method.
        /// </summary>
        public static bool Save(string name, string value, DACDbContext db)
        {
            if (db == null)
                return false;
            if (string.IsNullOrWhiteSpace(name))
                return false;
            if (string.IsNullOrWhiteSpace(value))
                return false;

            // SingleOrDefault yields null when no row has this name and throws if more than one
            // row does, so names must stay unique.
            var setting = db.ApplicationSettings.Where(s => s.Name == name).SingleOrDefault();
            if (setting == null)
            {
                // A new row also uses the name as its Description, because no description is
                // supplied.
                setting = new ApplicationSetting
                {
                    Name = name,
                    Description = name,
                    Value = value
                };
                db.ApplicationSettings.Add(setting);
                // SaveChanges runs immediately, so it also commits any other pending changes
                // tracked by the same context.
                db.SaveChanges();
                return true;
            }
            else
            {
                // For an existing row only Value changes; Name and Description are kept.
                setting.Value = value;
                db.SaveChanges();
                return true;
            }
        }

        /// <summary>
        /// Saves the asynchronous.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="db">The database.</param>
        /// <returns></returns>
        public static async Task<bool> SaveAsync(string name, string value, DACDbContext db)
        {
            if (db == null)
                return false;
            if (string.IsNullOrWhiteSpace(name))
                return false;
            if (string.IsNullOrWhiteSpace(value))
                return false;

            // Same lookup and upsert as the synchronous Save, awaiting both the query and the
            // commit.
            var setting = await db.ApplicationSettings.Where(s => s.Name == name).SingleOrDefaultAsync();
            if (setting == null)
            {
                setting = new ApplicationSetting
                {
                    Name = name,
                    Description = name,
                    Value = value
                };
                db.ApplicationSettings.Add(setting);
                await db.SaveChangesAsync();
                return true;
            }
            else
            {
                setting.Value = value;
                await db.SaveChangesAsync();
                return true;
            }
        }

        public static bool Save(string name, object value, DACDbContext db)
        {
            // Null is rejected here because value.ToString() would throw. Non-null values such as
            // 42 or true become "42" or "True" and then pass the string overload's whitespace
            // check.
            if (value == null)
                return false;

            return Save(name, value.ToString(), db);
        }

        public static async Task<bool> SaveAsync(string name, object value, DACDbContext db)
        {
            if (value == null)
                return false;

            return await SaveAsync(name, value.ToString(), db);
        }

        #endregion
    }
}
