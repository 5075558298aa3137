/*
 * Base entity with a database-generated integer key whose setter raises OnPropertyChanged("Id").
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace DataModels
{
    [DataContract]
    public abstract class IdentityModelBase : ModelBase
    {
        int _Id;

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [DataMember]
        public int Id
        {
            get => _Id;
            set
            {
                // The field is written before the notification, so handlers read the new Id.
                _Id = value;
                OnPropertyChanged("Id");
            }
        }
    }
}
