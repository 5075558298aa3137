/*
 * Lookup entity whose inherited Name is matched against fixed display names to tell whether a
 * parameter's display option is read-only.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace DataModels.Models.Reporting
{
    /// <summary>
    /// Lookup table that drives how a query parameter is rendered.
    /// </summary>
    [DataContract]
    public class QueryParameterDisplayOption : UniqueNameDescriptionBasedModel
    {
        public const string DROPDOWN_LIST = "Dropdown List";
        public const string TEXT_AUTOCOMPLETE = "Text Autocomple";
        public const string DATE_PICKER = "Date Picker";
        public const string DROPDOWN_BOOLEAN = "Dropdown Boolean Values";
        public const string CHECKBOX = "Checkbox";
        public const string NORMAL_TEXT_INPUT = "Normal Text Input";

        /// <summary>
        /// NotMapped keeps this out of the database, XmlIgnore keeps it out of XML, and the lack of
        /// DataMember keeps it out of the data contract.
        /// </summary>
        [NotMapped, XmlIgnore]
        public bool IsReadOnly
        {
            get
            {
                // The match is exact and case-sensitive, so "Checkbox" gives true, while
                // "checkbox" or a null Name falls to default and gives false.
                switch (Name)
                {
                    case DROPDOWN_BOOLEAN:
                    case DROPDOWN_LIST:
                    case DATE_PICKER:
                    case CHECKBOX:
                    case TEXT_AUTOCOMPLETE:
                    case NORMAL_TEXT_INPUT:
                        return true;
                    default:
                        return false;
                }
            }
        }
    }
}
