using DAC.Resources.Properties;
using System;
using System.Data.SqlClient;

namespace UIComponents.HelperClasses
{
	/// <summary>
	/// Removes databases from the default SQL Server instance whose physical data files are gone,
	/// using a stored procedure held in the resources.
	/// </summary>
	public class DataBaseCleanerService
	{
		/// <summary>
		/// Runs the resource script against master; any failure, such as the procedure already
		/// existing, is swallowed.
		/// </summary>
		private void CreateDatabaseMissingPhysicalFileCleanerStoredProcedure()
		{
			var sqlConnectionStringBuilder = GenericTools.GetSqlConnectionStringBuilderDefaultInstance();
			sqlConnectionStringBuilder.InitialCatalog = "master";
			using (var connection = new SqlConnection(sqlConnectionStringBuilder.ToString()))
			{
				try
				{
					connection.Open();
                    var cmmd = connection.CreateCommand();
                    cmmd.CommandText = DAC.Resources.Properties.Resources.databaseCleanerSp;
                    cmmd.ExecuteNonQuery();
                }
				catch (Exception) { /* we don't care if the procedure is already created */ }
			}
		}

		/// <summary>
		/// Any failure, the connection's included, is ignored: the caller is the service's
		/// cleaner thread, where an exception would end the service.
		/// </summary>
		private void ExecuteDatabaseMissingPhysicalFileCleanerStoredProcedure()
		{
			var sqlConnectionStringBuilder = GenericTools.GetSqlConnectionStringBuilderDefaultInstance();
			sqlConnectionStringBuilder.InitialCatalog = "master";
			using (var connection = new SqlConnection(sqlConnectionStringBuilder.ToString()))
			{
				var command = connection.CreateCommand();
				command.CommandText = "usp_DropDatabasesWithMissingMdf";
				command.CommandType = System.Data.CommandType.StoredProcedure;
				try
				{
					connection.Open();
					command.ExecuteNonQuery();
				}
				catch (Exception) { /* we don't care if this stored procedure fails */ }
			}
		}

		/// <summary>
		/// Creation has to come first, so the call below finds the procedure in master.
		/// </summary>
		private void CleanDatabaseMissingPhysicalFiles()
		{
			CreateDatabaseMissingPhysicalFileCleanerStoredProcedure();
			ExecuteDatabaseMissingPhysicalFileCleanerStoredProcedure();
		}

		public void Run()
		{
			CleanDatabaseMissingPhysicalFiles();
		}
	}
}
