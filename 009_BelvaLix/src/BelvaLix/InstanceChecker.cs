using BelvaLix.Models;
using System;
using System.Data.SqlClient;

namespace BelvaLix
{
    /// <summary>
    /// Tells whether the product's SQL Server instance is installed on this machine and answers.
    /// </summary>
    public class InstanceChecker
    {
        public bool CheckCTCA_Instance()
        {
            var builder = new SqlConnectionStringBuilder
            {
                // The instance listens on its fixed port, so it is reached without the browser service.
                DataSource = $@"localhost\{DeploymentDefaults.SqlServerInstanceName},{DeploymentDefaults.SqlServerPort}",
                InitialCatalog = "master",
                IntegratedSecurity = true,
                ConnectTimeout = 3
            };
            try
            {
                using (var connection = new SqlConnection(builder.ConnectionString))
                {
                    connection.Open();
                    return true;
                }
            }
            catch (Exception)
            {
                // Not installed, stopped or not listening on its port.
                return false;
            }
        }
    }
}
