/*
 * Declares an empty TableMigrationService class with no members.
 */
using System.Data.OleDb;

namespace LorlaZo.Services {
    public class TableMigrationService {
    }
}
