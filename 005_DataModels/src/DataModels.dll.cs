/*
 * Defines the base model types and entities of the data layer. ModelBase raises property-change
 * notifications, builds entities from DataRow values by matching column names to property names
 * through reflection, and offers null-tolerant Add helpers. Abstract name, person and description
 * bases add validated, data-contract properties that derived entities such as UploadedFile,
 * Stakeholder and UserProfile inherit. The entities link to other models through foreign-key
 * attributes and virtual navigation properties. A set of comparison attributes builds validation
 * messages from the display names and values held by their LogicOperatorAttribute base, and
 * UtilityMethods flattens an exception and its inner exceptions into readable text.
 */
using System;
using DataModels;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Reflection;
using System.Data;
using System.Runtime.Serialization;
using System.Text;
using System.ComponentModel;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace DataModels
{
    /// <summary>
    /// Root of the model hierarchy: serialized as a data contract and able to notify bindings of
    /// changes, with shared length limits and conversion helpers for derived models.
    /// </summary>
    [DataContract]
    public abstract class ModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Character limits used by StringLength attributes in derived models; for example, both
        /// Name properties use STRING_LENGTH_MODERATE, so a name may hold up to 250 characters.
        /// </summary>
        protected const int STRING_LENGTH_TINY = 10;

        protected const int STRING_LENGTH_SMALL = 50;

        protected const int STRING_LENGTH_MEDIUM_SMALL = 128;

        protected const int STRING_LENGTH_MODERATE = 250;

        protected const int STRING_LENGTH_LONG = 1000;

        protected const int STRING_LENGTH_PARAGRAPH = 3000;

        protected const int STRING_LENGTH_PAGE = 4000;

        protected const int STRING_LENGTH_JOURNAL = 8000;

        /// <summary>
        /// Type handles set once by the static constructor; Create compares column and property
        /// types against them to choose how a value is converted.
        /// </summary>
        private static readonly Type IntType;
        private static readonly Type LongType;
        private static readonly Type NullableIntType;
        private static readonly Type NullableLongType;
        private static readonly Type FloatType;
        private static readonly Type NullableFloatType;
        private static readonly Type DoubleType;
        private static readonly Type NullableDoubleType;
        private static readonly Type DateTimeType;
        private static readonly Type NullableDateTimeType;
        private static readonly Type StringType;

        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; the name passed must match the
        /// property's name exactly for bindings to refresh.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Runs before any static member of ModelBase is used, so the cached types are set before
        /// Create reads them.
        /// </summary>
        static ModelBase()
        {
            IntType = typeof(Int32);
            LongType = typeof(Int64);
            NullableIntType = typeof(Int32?);
            NullableLongType = typeof(Int64?);
            FloatType = typeof(Single);
            NullableFloatType = typeof(Single?);
            DoubleType = typeof(Double);
            NullableDoubleType = typeof(Double?);
            DateTimeType = typeof(DateTime);
            NullableDateTimeType = typeof(DateTime?);
            StringType = typeof(String);
        }

        /// <summary>
        /// Method for creating an entity from a DataRow
        /// </summary>
        /// <typeparam name="T">the entity</typeparam>
        /// <param name="dataRow">the data row with the values</param>
        /// <returns>NULL if the data row parameter or the resulted entity is NULL, otherwise a new entity with the correspondent values in the data row</returns>
        public static T Create<T>(DataRow dataRow) where T : class
        {
            if (dataRow == null) { return null; }
            if (dataRow.Table == null) { return null; }

            Type type = typeof(T);

            // A type without a public parameterless constructor makes Create return null instead
            // of an entity.
            var ci = type.GetConstructor(Type.EmptyTypes);
            if (ci == null) { return null; }


            T entity = ci.Invoke(null) as T;
            if (entity == null) { return null; }

            BindingFlags bindingFlags =  BindingFlags.Public | BindingFlags.Instance;
            // Only public instance properties can be filled, and they are kept in a list so that a
            // property can be dropped once it has been assigned.
            var properties = type.GetProperties(bindingFlags).ToList();

            // Each column is matched against the properties still unassigned, by name and ignoring
            // case: a column "FIRSTNAME" fills FirstName, but "first_name" fills nothing.
            // Properties with no matching column keep their constructor defaults.
            foreach (DataColumn column in dataRow.Table.Columns)
            {
                foreach (var property in properties)
                {
                    if (property.Name.Equals(column.ColumnName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Object value = dataRow[column];
                        // Database nulls become plain null, so nullable and reference properties
                        // receive null rather than DBNull.
                        if (value == System.DBNull.Value) { value = null; }

                        // A text column feeding a numeric or date property is parsed with TryParse
                        // in the current culture, and any failure gives null. For example, "42"
                        // becomes 42 for an int? property, while "4x" becomes null. Text going to
                        // other property types, such as string, passes through unchanged.
                        if(value != null && column.DataType == StringType)
                        {
                            if(property.PropertyType == NullableIntType || property.PropertyType == IntType)
                            {
                                int val;
                                if(Int32.TryParse(value.ToString(), out val)) { value = val; }
                                else { value = null; }
                            }
                            else if (property.PropertyType == NullableLongType || property.PropertyType == LongType)
                            {
                                long val;
                                if (Int64.TryParse(value.ToString(), out val)) { value = val; }
                                else { value = null; }
                            }
                            else if(property.PropertyType == NullableFloatType || property.PropertyType == FloatType)
                            {
                                float val;
                                if (Single.TryParse(value.ToString(), out val)) { value = val; }
                                else { value = null; }
                            }
                            else if(property.PropertyType == NullableDoubleType || property.PropertyType == DoubleType)
                            {
                                double val;
                                if (Double.TryParse(value.ToString(), out val)) { value = val; }
                                else { value = null; }
                            }
                            else if(property.PropertyType == NullableDateTimeType || property.PropertyType == DateTimeType)
                            {
                                DateTime val;
                                if (DateTime.TryParse(value.ToString(), out val)) { value = val; }
                                else { value = null; }
                            }
                        }
                        else if(value != null)
                        {
                            // Only the case of an integer column feeding a double property is
                            // converted here, by going through its string form, so 7 becomes 7.0.
                            // Any other pair of column and property types is handed to SetValue
                            // unchanged.
                            if(column.DataType == IntType || column.DataType == NullableIntType)
                            {
                                if(property.PropertyType == NullableDoubleType || property.PropertyType == DoubleType)
                                {
                                    double val;
                                    if (Double.TryParse(value.ToString(), out val)) { value = val; }
                                    else { value = null; }
                                }
                            }
                        }

                        property.SetValue(entity, value);
                        // Removing from the list while inside its foreach is allowed only because
                        // the break right after ends that loop before it advances. Removal also
                        // stops a later column whose name differs only in case from overwriting
                        // the value.
                        properties.Remove(property);
                        break;
                    }
                }
            }

            return entity;
        }

        /// <summary>
        /// Treats null as a missing operand rather than as zero: Add(null, 5) is 5, Add(3, null) is
        /// 3, Add(null, null) is null and Add(3, 5) is 8.
        /// </summary>
        protected static int? Add(int? value1, int? value2)
        {
            if (value1 == null)
            {
                return value2;
            }

            if (value2 == null)
            {
                return value1;
            }

            return value1 + value2;
        }

        /// <summary>
        /// Double version with the same null rules: Add(null, 2.5) is 2.5, and Add(null, null)
        /// stays null.
        /// </summary>
        protected static double? Add(double? value1, double? value2)
        {
            if (value1 == null)
            {
                return value2;
            }

            if (value2 == null)
            {
                return value1;
            }

            return value1 + value2;
        }
    }

    
    /// <summary>
    /// Base for entities identified by a required name of at most 250 characters that sort by that
    /// name.
    /// </summary>
    [DataContract]
    public abstract class NameBasedModel : IdentityModelBase, IComparable
    {
        private string _Name;

        /// <summary>
        /// Name is required and can be no longer 250 characters.
        /// </summary>
        [Required, StringLength(ModelBase.STRING_LENGTH_MODERATE), DataMember]
        public string Name
        {
            get { return _Name; }
            set 
            { 
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Orders by Name using culture-aware string comparison. A null argument sorts before this
        /// instance (the method returns 1), and any object that is not a NameBasedModel throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(Object obj)
        {
            if (obj == null) { return 1; }

            NameBasedModel comparedObject = obj as NameBasedModel;
            if(comparedObject != null)
            {
                return this.Name.CompareTo(comparedObject.Name);
            }

            throw new ArgumentException("Object is not a NameBasedModel");
        }
    }
    /// <summary>
    /// Base for people: name parts, contact details and designation, each limited in length and
    /// mostly required.
    /// </summary>
    [DataContract]
    public abstract class Person : IdentityModelBase
    {
        /// <summary>
        /// Placeholder values for a designation or phone number that is not known.
        /// </summary>
        public const string MISSING_DESIGNATION = "<< Missing Designation >>";
        public const string MISSING_PHONE_NUMBER = "1234567890";

        [DataMember, StringLength(ModelBase.STRING_LENGTH_SMALL)]
        public string NamePrefix { get; set; }
        /// <summary>
        /// FirstName, LastName, Email, PhoneNumber and Designation use a literal limit of 256
        /// characters rather than one of the shared constants.
        /// </summary>
        [DataMember, Required, StringLength(256)]
        public string FirstName { get; set; }
        [DataMember, Required, StringLength(256)]
        public string LastName { get; set; }
        [DataMember, StringLength(ModelBase.STRING_LENGTH_SMALL)]
        public string NameSuffix { get; set; }

        [DataMember, Required, StringLength(256), DataType(DataType.EmailAddress)]
        public string Email { get; set; }

        [DataMember, Required, StringLength(256), DataType(DataType.PhoneNumber)]
        public string PhoneNumber { get; set; }

        [DataMember, Required, StringLength(256)]
        public string Designation { get; set; }

        /// <summary>
        /// Computed only and not mapped, so it is never stored; its private setter ignores the value.
        /// </summary>
        [DataMember, NotMapped, Display(Name="Full Name")]
        public string FullName
        {
            // Trims the prefix and suffix and puts a comma before a suffix that is not blank. For
            // example, prefix "Dr ", first "Ann", last "Lee" and suffix "Jr" give "Dr Ann Lee,
            // Jr". With no prefix the result begins with a space (" Ann Lee"), and the first and
            // last names are not trimmed.
            get
            {
                string namePrefix = this.NamePrefix == null ? null : this.NamePrefix.Trim();
                string nameSuffix = this.NameSuffix == null ? null : this.NameSuffix.Trim();

                if (!string.IsNullOrWhiteSpace(nameSuffix)) { nameSuffix = ", " + nameSuffix; }

                return string.Format("{0} {1} {2}{3}", namePrefix, FirstName, LastName, nameSuffix);
            }
            private set { }
        }
    }

    /// <summary>
    /// Plain holder for a single hash string.
    /// </summary>
    public class QueryHash
    {
        public string Hash
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Like NameBasedModel, but the Index attribute asks the database schema for a unique index on
    /// Name, so two rows with the same name cannot be stored.
    /// </summary>
    [DataContract]
    public abstract class UniqueNameBasedModel : IdentityModelBase, IComparable
    {
        private string _Name;

        [DataMember, Required, StringLength(ModelBase.STRING_LENGTH_MODERATE), Index(IsUnique = true)]
        public string Name
        {
            get { return _Name; }
            set 
            { 
                _Name = value;
                OnPropertyChanged("Name");
            }
        }
        #region IComparable Members

        /// <summary>
        /// Declared with new, so a call made through a reference of another type in the hierarchy
        /// may resolve to a different CompareTo. It compares only with other UniqueNameBasedModel
        /// instances, returns 1 for null and throws for any other type.
        /// </summary>
        public new int CompareTo(Object obj)
        {
            if (obj == null) { return 1; }

            UniqueNameBasedModel comparedObject = obj as UniqueNameBasedModel;
            if (comparedObject != null)
            {
                return Name.CompareTo(comparedObject.Name);
            }

            throw new ArgumentException("Object is not a NameBasedModel");
        }

        #endregion
    }
    /// <summary>
    /// Adds an optional multi-line Description of up to 3000 characters to the unique-name base.
    /// </summary>
    [DataContract]
    public abstract class UniqueNameDescriptionBasedModel : UniqueNameBasedModel
    {
        private string _Description;

        [DataMember, DataType(DataType.MultilineText), StringLength(ModelBase.STRING_LENGTH_PARAGRAPH)]
        public string Description
        {
            get { return _Description; }
            set 
            { 
                _Description = value;
                OnPropertyChanged("Description");
            }
        }
    }
    public static class UtilityMethods
    {
        /// <summary>
        /// Extension form for WPF windows, so window code-behind can call
        /// this.ExceptionDetails(ex). The window itself is not used; the call goes straight to the
        /// static overload.
        /// </summary>
        public static string ExceptionDetails(this System.Windows.Window window, Exception ex, bool detailed = false)
        {
            return ExceptionDetails(ex, detailed);
        }

        /// <summary>
        /// Writes the outer message, then walks the InnerException chain, adding a blank line and
        /// an "Inner Exception" header before each inner message. Stack traces are added only when
        /// detailed is true and the trace is not blank, so an exception that was never thrown
        /// contributes no trace. One inner exception yields two message blocks.
        /// </summary>
        public static string ExceptionDetails(Exception ex, bool detailed = false)
        {
            StringBuilder msg = new StringBuilder();
            msg.AppendLine("General Error Description:");
            msg.AppendLine(ex.Message);
            if (detailed == true && !string.IsNullOrWhiteSpace(ex.StackTrace))
            {
                msg.AppendLine("Stack Trace:");
                msg.AppendLine(ex.StackTrace);
            }


            Exception innerException = ex.InnerException;

            while (innerException != null)
            {
                msg.AppendLine();
                msg.AppendLine("Inner Exception");
                msg.AppendLine(innerException.Message);
                if (detailed == true && !string.IsNullOrWhiteSpace(innerException.StackTrace))
                {
                    msg.AppendLine("Stack Trace:");
                    msg.AppendLine(innerException.StackTrace);
                }

                innerException = innerException.InnerException;
            }

            return msg.ToString();
        }
    }
}
namespace DataModels.Validations
{
    /// <summary>
    /// Validation attribute that requires the decorated value to equal another property, a sum of
    /// several properties, or the given numbers, using the EQUALS comparison.
    /// </summary>
    public class EqualsAttribute : LogicOperatorAttribute
    {
        public EqualsAttribute(params String[] properties)
            : base(Comparison.EQUALS, properties)
        {
        }

        public EqualsAttribute(params long[] values)
            : base(Comparison.EQUALS, values)
        {
        }

        /// <summary>
        /// Overload that passes complementProperties to the base; the base is always called with
        /// EQUALS, whatever value comparison holds.
        /// </summary>
        public EqualsAttribute(string complementProperties, Comparison comparison, params string[] properties)
            : base(complementProperties, Comparison.EQUALS, properties) { }

        /// <summary>
        /// Joins the display names with ", " and cuts off the trailing separator, then says "the
        /// sum of:" when there is more than one property. For example, "Total [5] should be equals
        /// to the sum of: A, B [7]". The list needs at least one display name: with none, Substring
        /// gets a length of -2 and throws ArgumentOutOfRangeException.
        /// </summary>
        public override string FormatErrorMessage(string name)
        {
            StringBuilder builder = new StringBuilder();
            foreach (string displayName in this.propertyDisplayNames.Values) { builder.Append(displayName + ", "); }
            string msg = builder.ToString();
            msg = msg.Substring(0, msg.Length - 2);

            return string.Format("{0} [{3}] should be equals to{1} {2} [{4}]",
                name, this.properties.Count > 1 ? " the sum of:" : string.Empty, msg, this.propertyValue, this.otherPropertyValue);
        }
    }
    /// <summary>
    /// GREATER_THAN form of the comparison attribute, built from property names or from numbers.
    /// </summary>
    public class GreaterThanAttribute : LogicOperatorAttribute
    {
        public GreaterThanAttribute(params String[] properties)
            : base(Comparison.GREATER_THAN, properties)
        {
        }

        public GreaterThanAttribute(params long[] values)
            : base(Comparison.GREATER_THAN, values)
        {
        }

        /// <summary>
        /// Builds its message the same way as EqualsAttribute, choosing the "sum of" wording by the
        /// number of properties.
        /// </summary>
        public override string FormatErrorMessage(string name)
        {
            StringBuilder builder = new StringBuilder();
            foreach (string displayName in this.propertyDisplayNames.Values) { builder.Append(displayName + ", "); }
            string msg = builder.ToString();
            msg = msg.Substring(0, msg.Length - 2);

            return string.Format("{0} [{3}] should be greater than{1} {2} [{4}]",
                name, this.properties.Count > 1 ? " the sum of:" : string.Empty, msg, this.propertyValue, this.otherPropertyValue);
        }
    }
    /// <summary>
    /// GREATER_THAN_OR_EQUALS form, which can only be built from property names.
    /// </summary>
    public class GreaterThanOrEqualsAttribute : LogicOperatorAttribute
    {
        public GreaterThanOrEqualsAttribute(params String[] properties)
            : base(Comparison.GREATER_THAN_OR_EQUALS, properties)
        {
        }

        /// <summary>
        /// Chooses the "sum of" wording by the number of display names rather than the number of
        /// properties; the two counts differ only if the base records them differently.
        /// </summary>
        public override string FormatErrorMessage(string name)
        {
            StringBuilder builder = new StringBuilder();
            foreach (string displayName in this.propertyDisplayNames.Values) { builder.Append(displayName + ", "); }
            string msg = builder.ToString();
            msg = msg.Substring(0, msg.Length - 2);

            return string.Format("{0} [{3}] should be greater than or equals to{1} {2} [{4}]",
                name, this.propertyDisplayNames.Count > 1 ? " the sum of:" : string.Empty, msg, this.propertyValue, this.otherPropertyValue);
        }
    }
    /// <summary>
    /// LESS_THAN form, which can only be built from property names.
    /// </summary>
    public class LessThanAttribute : LogicOperatorAttribute
    {
        public LessThanAttribute(params String[] properties)
            : base(Comparison.LESS_THAN, properties)
        {
        }

        public override string FormatErrorMessage(string name)
        {
            StringBuilder builder = new StringBuilder();
            foreach (string displayName in this.propertyDisplayNames.Values) { builder.Append(displayName + ", "); }
            string msg = builder.ToString();
            msg = msg.Substring(0, msg.Length - 2);

            return string.Format("{0} [{3}] should be less than{1} {2} [{4}]",
                name, this.properties.Count > 1 ? " the sum of:" : string.Empty, msg, this.propertyValue, this.otherPropertyValue);
        }
    }
    /// <summary>
    /// LESS_THAN_OR_EQUAL form, built from property names, from numbers, or from complement
    /// properties.
    /// </summary>
    public class LessThanOrEqualsAttribute : LogicOperatorAttribute
    {
        public LessThanOrEqualsAttribute(params String[] properties)
            : base(Comparison.LESS_THAN_OR_EQUAL, properties)
        {
        }

        public LessThanOrEqualsAttribute(params long[] values)
            : base(Comparison.LESS_THAN_OR_EQUAL, values)
        {
        }

        public LessThanOrEqualsAttribute(string complementProperties, Comparison comparison, params string[] properties)
            : base(complementProperties, Comparison.LESS_THAN_OR_EQUAL, properties) { }

        /// <summary>
        /// Message in the same pattern, for example "Cost [9] should be less than or equals to
        /// Budget [8]" when there is a single property.
        /// </summary>
        public override string FormatErrorMessage(string name)
        {
            StringBuilder builder = new StringBuilder();
            foreach (string displayName in this.propertyDisplayNames.Values) { builder.Append(displayName + ", "); }
            string msg = builder.ToString();
            msg = msg.Substring(0, msg.Length - 2);

            return string.Format("{0} [{3}] should be less than or equals to{1} {2} [{4}]",
                name, this.properties.Count>1? " the sum of:" :string.Empty, msg, this.propertyValue, this.otherPropertyValue);
        }
    }
}
namespace DataModels.Models
{
    /// <summary>
    /// Records an uploaded file: its resource id, name, size, upload and download history, and
    /// optional links to a file type and a routine task.
    /// </summary>
    public class UploadedFile : IdentityModelBase
    {
        [Required, StringLength(ModelBase.STRING_LENGTH_MODERATE)]
        public string ResourceId
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable foreign key, so a file may have no type. The attribute names the FileType
        /// navigation property below.
        /// </summary>
        [ForeignKey("FileType")]
        public int? FileTypeId
        {
            get;
            set;
        }

        /// <summary>
        /// Virtual, so the data framework can load the related type on demand.
        /// </summary>
        public virtual FileType FileType
        {
            get;
            set;
        }

        [StringLength(ModelBase.STRING_LENGTH_MODERATE)]
        public string DisplayName
        {
            get;
            set;
        }

        public DateTime DateUploaded
        {
            get;
            set;
        }

        public DateTime? LastTimeDownloaded
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so a file that has never been downloaded can carry no count at all instead of
        /// zero.
        /// </summary>
        public int? DownloadCount
        {
            get;
            set;
        }

        [Required, StringLength(ModelBase.STRING_LENGTH_PARAGRAPH)]
        public string Filename
        {
            get;
            set;
        }

        public long FileSize
        {
            get;
            set;
        }

        [StringLength(ModelBase.STRING_LENGTH_SMALL)]
        public string HFRCode
        {
            get;
            set;
        }

        /// <summary>
        /// String key with no ForeignKey attribute; it pairs with the RoutineTask navigation
        /// property below only through the matching name.
        /// </summary>
        [StringLength(ModelBase.STRING_LENGTH_MODERATE)]
        public string RoutineTaskId { get; set; }

        public virtual DataModels.Models.Sync.RoutineTask RoutineTask { get; set; }
    }
}
namespace DataModels.Models.Users
{
    /// <summary>
    /// A person outside the user accounts, with an optional organization and the facility mode
    /// configurations tied to them.
    /// </summary>
    [DataContract]
    public class Stakeholder : Person
    {
        [DataMember, StringLength(ModelBase.STRING_LENGTH_MODERATE)]
        public string Organization
        {
            get;
            set;
        }

        /// <summary>
        /// Virtual collection of related configurations, which the data framework can load on
        /// demand.
        /// </summary>
        public virtual List<DataModels.Models.Configurations.FacilityModeConfiguration> FacilityModeConfigurations { get; set; }
    }
    /// <summary>
    /// Account profile for a person, linked to a login user, an implementing partner and
    /// organization units, with soft-delete and history flags.
    /// </summary>
    public class UserProfile : Person
    {
        /// <summary>
        /// Non-nullable, so every profile must belong to an implementing partner.
        /// </summary>
        [ForeignKey("ImplementingPartner")]
        public int ImplementingPartnerId
        {
            get;
            set;
        }

        [ForeignKey("OrganizationUnitLevel")]
        public int? OrganizationUnitLevelId
        {
            get;
            set;
        }

        /// <summary>
        /// The attribute names the navigation property as it is spelled below ("OrgazationUnit");
        /// renaming either one means renaming the other.
        /// </summary>
        [ForeignKey("OrgazationUnit")]
        public int? OrganizationUnitId
        {
            get;
            set;
        }

        /// <summary>
        /// String key to the membership User, matching that type's identifier.
        /// </summary>
        [ForeignKey("User")]
        public string UserId
        {
            get;
            set;
        }

        /// <summary>
        /// A second link to OrganizationUnit. The ForeignKey attributes on the two keys keep the
        /// two relationships to the same type apart.
        /// </summary>
        [ForeignKey("LastSelectedDistrict")]
        public int? LastSelectedDistrictId
        {
            get;
            set;
        }

        /// <summary>
        /// True if the record has been deleted
        /// </summary>
        public bool Deleted
        {
            get;
            set;
        }

        /// <summary>
        /// True if the user should see historic data
        /// </summary>
        public bool? EnableHistoricData
        {
            get;
            set;
        }

        public virtual AspNetMembership.User User
        {
            get;
            set;
        }

        public virtual DataModels.Models.Administration.OrganizationUnit OrgazationUnit
        {
            get;
            set;
        }

        public virtual DataModels.Models.Administration.OrganizationUnit LastSelectedDistrict
        {
            get;
            set;
        }

        public virtual DataModels.Models.Administration.OrganizationUnitLevel OrganizationUnitLevel
        {
            get;
            set;
        }

        public virtual DataModels.Models.Administration.ImplementingPartner ImplementingPartner
        {
            get;
            set;
        }
    }
}
