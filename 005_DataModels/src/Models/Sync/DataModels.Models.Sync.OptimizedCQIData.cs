/*
 * Concrete form of the shared base, mapped to table OptimizedCQIDatas.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.Models.Sync
{
	[Table("OptimizedCQIDatas")]
	public class OptimizedCQIData : OptimizedCQIDataBase
	{
	}
}
