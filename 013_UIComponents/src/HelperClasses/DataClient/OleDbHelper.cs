/*
 * Reports whether an ACE OLE DB provider, version 12.0 or 16.0, is among the providers listed by
 * the OLE DB root enumerator. It loads that listing into a DataTable and scans the SOURCES_NAME
 * column of each row.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace UIComponents.HelperClasses.DataClient;

public static class OleDbHelper
{
    public static bool IsOleDb64BitProviderInstalled()
    {
        DataTable DataSourceTable = new DataTable();
        OleDbDataReader EnumeratorReader = OleDbEnumerator.GetRootEnumerator();
        DataSourceTable.Load(EnumeratorReader);

        foreach (DataRow Row in DataSourceTable.Rows)
        {
            string OleDbProviderInfo = Row["SOURCES_NAME"]?.ToString();

            // The match ignores case, and the first matching row ends the scan, so duplicate rows
            // make no difference.
            if (string.Equals(OleDbProviderInfo, "Microsoft.ACE.OLEDB.12.0", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(OleDbProviderInfo, "Microsoft.ACE.OLEDB.16.0", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }
}
