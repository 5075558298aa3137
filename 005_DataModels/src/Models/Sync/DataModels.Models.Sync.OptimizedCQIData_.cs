/*
 * Second concrete form of the shared base, mapped to table OptimizedCQIDatas_.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.Models.Sync
{
	[Table("OptimizedCQIDatas_")]

	public class OptimizedCQIData_ : OptimizedCQIDataBase
	{
		
	}
}
