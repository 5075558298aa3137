using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace DataModels
{
    /// <summary>
    /// This class represent models that contain a name and description metadata
    /// </summary>
    [DataContract]
    public class DescriptionBasedModel : NameBasedModel
    {
        /// <summary>
        /// The backing field lets the setter raise a change notification.
        /// </summary>
        string _Description;

        /// <summary>
        /// Gets or sets the description of this model
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        [DataType(DataType.MultilineText)]
        [StringLength(3000)]
        [DataMember]
        public string Description
        {
            get => _Description;
            // Raises the notification on every set, even when the value does not change. The
            // 3000-character cap is checked on save.
            set
            {
                _Description = value;
                OnPropertyChanged("Description");
            }
        }
    }
}
