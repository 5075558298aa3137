using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace DataModels.Models.Sync
{
    /// <summary>
    /// A kind of query a routine task can execute. The rows come from the server; no type is built
    /// into this version, so seeding adds none.
    /// </summary>
    [DataContract]
    public class ExecutableQueryType : UniqueNameBasedModel
    {
        [DataMember, StringLength(ModelBase.STRING_LENGTH_PARAGRAPH)]
        public string Statement { get; set; }

        public static ExecutableQueryType[] GetExecutableQueryTypes()
        {
            return new ExecutableQueryType[0];
        }
    }
}
