/*
 * Adds attribute columns to a result table by running named queries against a dataset and merging
 * their result tables onto the source rows by PatientID. Loaded tables are cached in two places.
 * The date-based path keeps one DataSet per dataset and analysis date. The pharmacy-module path
 * keeps a single DataSet per dataset. Each GetDataTable overload first loads any missing attribute
 * tables and then merges copies of them onto the source. The custom and TELBEZO2 attributes are
 * re-run on every call with the query and parameters from SetCustomQueryAttribute, so that method
 * must be called before either is requested.
 */
using DataModels.Models.Reporting;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using UIComponents.Models;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Windows;
using DataModels.Models;
using System.Data.Common;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO.Compression;
using UIComponents.HelperClasses;

namespace UIComponents.HelperClasses
{
    public class ClientAttributesExtender
    {
        /// <summary>
        /// Column that every attribute table is merged on; it is also moved to the front of custom
        /// results.
        /// </summary>
        const string PRIMARY_COLUMN = "PatientID";
        /// <summary>
        /// These three parameter names are filled in for the standard attribute queries: the
        /// analysis date goes into both date parameters and the day count into the
        /// lost-to-follow-up one.
        /// </summary>
        const string GENERAL_PARAM = "@AnalysisDate";
        const string DAYS_BEFORE_LOST_PARAMETER_NAME = "@DaysBeforeLTFU";
        const string END_DATE_PARAMETER_NAME = "@EndDate";
        public const string ATTRIBUTE_ART = "ATTRIBUTE_ART";
        public const string ATTRIBUTE_IPT = "ATTRIBUTE_IPT";
        public const string ATTRIBUTE_CD4 = "ATTRIBUTE_CD4";
        public const string ATTRIBUTE_HVL = "ATTRIBUTE_HVL";
        public const string ATTRIBUTE_GENERAL = "ATTRIBUTE_GENERAL";
        public const string ATTRIBUTE_LOCATION = "ATTRIBUTE_LOCATION";
        public const string ATTRIBUTE_APPOINTMENT_AND_STATUS = "ATTRIBUTE_APPOINTMENT_AND_STATUS";
        public const string ATTRIBUTE_CATEGORIZATION = "ATTRIBUTE_CATEGORIZATION";
        public const string ATTRIBUTE_CUSTOM = "ATTRIBUTE_CUSTOM";
        public const string ATTRIBUTE_TELBEZO2_DATA = "ATTRIBUTE_TELBEZO2_DATA";
        public const string ATTRIBUTE_PHARMACY_MODULE_DATA = "ATTRIBUTE_PHARMACY_MODULE_DATA";
        public const string ATTRIBUTE_BIOMETRIC = "ATTRIBUTE_BIOMETRIC";
        private const string ATTRIBUTE_QUERY_ART = "ART clients general information";
        private const string ATTRIBUTE_QUERY_IPT = "General information of clients on IPT Update status";
        private const string ATTRIBUTE_QUERY_CD4 = "CD4 testing general information";
        private const string ATTRIBUTE_QUERY_HVL = "Viral load testing general information";
        private const string ATTRIBUTE_QUERY_GENERAL = "General information of clients living with HIV";
        private const string ATTRIBUTE_QUERY_LOCATION = "Location client attributes";
        private const string ATTRIBUTE_QUERY_APPOINTMENT_AND_STATUS = "ART clients status and appointment general information";
        private const string ATTRIBUTE_QUERY_CATEGORIZATION = "Client categorization";
        private const string ATTRIBUTE_QUERY_CUSTOM_QUERY = "ATTRIBUTE_QUERY_CUSTOM_QUERY";
        private const string ATTRIBUTE_QUERY_BIOMETRIC = "Biometric";

        #region Attribute query names
        /// <summary>
        /// Maps attribute keys to the query names looked up in the supplied queries. The
        /// ATTRIBUTE_CUSTOM entry is never looked up, and ATTRIBUTE_TELBEZO2_DATA and
        /// ATTRIBUTE_PHARMACY_MODULE_DATA have no entry here.
        /// </summary>
        public static readonly Dictionary<string, string> ATTRIBUTES_QUERIES = new Dictionary<string, string>()
        {
            { ATTRIBUTE_ART, ATTRIBUTE_QUERY_ART },
            { ATTRIBUTE_IPT, ATTRIBUTE_QUERY_IPT },
            { ATTRIBUTE_CD4, ATTRIBUTE_QUERY_CD4 },
            { ATTRIBUTE_HVL, ATTRIBUTE_QUERY_HVL },
            { ATTRIBUTE_GENERAL, ATTRIBUTE_QUERY_GENERAL },
            { ATTRIBUTE_LOCATION, ATTRIBUTE_QUERY_LOCATION },
            { ATTRIBUTE_APPOINTMENT_AND_STATUS, ATTRIBUTE_QUERY_APPOINTMENT_AND_STATUS },
            { ATTRIBUTE_CATEGORIZATION, ATTRIBUTE_QUERY_CATEGORIZATION },
            { ATTRIBUTE_CUSTOM, ATTRIBUTE_QUERY_CUSTOM_QUERY },
            { ATTRIBUTE_BIOMETRIC, ATTRIBUTE_QUERY_BIOMETRIC }
        };

        #endregion

        /// <summary>
        /// Per dataset and per analysis date, a DataSet whose tables are named by attribute key.
        /// </summary>
        Dictionary<Dataset, Dictionary<DateTime, DataSet>> datasets;
        /// <summary>
        /// Per dataset, one DataSet for the pharmacy-module path, not split by date.
        /// </summary>
        Dictionary<Dataset, DataSet> pharmacyModuleDatasets;
        Dictionary<int, ARV> arvCodes;
        IEnumerable<Query> queries;
        /// <summary>
        /// Attribute key to resolved query, or null when no query of the expected name was
        /// supplied.
        /// </summary>
        Dictionary<string, Query> targetQueries;
        string remoteServer;
        Query customAttributeQuery;
        Dictionary<string, object> customAttributeQueryParameters;

        /// <summary>
        /// Seeds both caches with an empty entry for each given dataset. A dataset not passed here
        /// later makes the dictionary indexers throw KeyNotFoundException.
        /// </summary>
        public ClientAttributesExtender(IEnumerable<Dataset> datasets, IEnumerable<Query> queries, string remoteServer, Dictionary<int, ARV> arvCodes)
        {
            this.queries = queries;
            this.remoteServer = remoteServer;
            this.arvCodes = arvCodes;
            this.datasets = new Dictionary<Dataset, Dictionary<DateTime, DataSet>>();
            this.pharmacyModuleDatasets = new Dictionary<Dataset, DataSet>();
            foreach (var dataset in datasets)
            {
                this.datasets[dataset] = new Dictionary<DateTime, DataSet>();
                this.pharmacyModuleDatasets[dataset] = new DataSet();
            }

            PrepareTargetQueries();
        }

        private void PrepareTargetQueries()
        {
            targetQueries = new Dictionary<string, Query>();
            foreach (var pair in ATTRIBUTES_QUERIES)
            {
                string attribute = pair.Key;
                if (attribute == ATTRIBUTE_CUSTOM)
                {
                    targetQueries[attribute] = null;
                    continue;
                }
                string queryName = pair.Value;
                // SingleOrDefault throws if two queries share the name. A missing query is stored
                // as null and only fails once that attribute is requested.
                Query query = queries.SingleOrDefault(q => q.Name == queryName);
                if (query != null)
                    targetQueries[attribute] = query;
                else
                {
                    targetQueries[attribute] = null;
                }
            }
        }

        /// <summary>
        /// Used by both ATTRIBUTE_CUSTOM and ATTRIBUTE_TELBEZO2_DATA. It stays in place until
        /// replaced by another call.
        /// </summary>
        public void SetCustomQueryAttribute(Query query, Dictionary<string, object> parameters)
        {
            this.customAttributeQuery = query;
            this.customAttributeQueryParameters = parameters;
        }


        public AttributedData GetDataTable(Dataset dataset, DataTable dataTable, DateTime analysisDate, int daysBeforeConsideredLost, IEnumerable<string> attributes, bool closeConnection)
        {
            Dictionary<string, string> errenousAttributes = new Dictionary<string, string>();
            // Attributes whose data could not be produced come back in errenousAttributes, and the
            // merge step skips them.
            MakeSureEveryAttributeIsPresent(dataset, analysisDate, daysBeforeConsideredLost, attributes, out errenousAttributes, closeConnection);
            DataTable attributedDataTable = BuildAttributedResults(dataset, dataTable, analysisDate, attributes, errenousAttributes);
            return new AttributedData {
                Dataset = dataset,
                DataTable = attributedDataTable,
                OriginalDataTable = dataTable,
                Attributes = attributes,
                ErroneousAttributes = errenousAttributes
            };
        }

        /// <summary>
        /// Pharmacy-module path. The result carries neither Dataset nor ErroneousAttributes, and
        /// attributes with no loaded table are simply left out of the merge.
        /// </summary>
        public AttributedData GetDataTable(Dataset dataset, DataTable dataTable, IEnumerable<string> attributes, bool closeConnection)
        {
            MakeSureEveryAttributeIsPresent(dataset, attributes, closeConnection);
            DataTable attributedDataTable = BuildAttributedResults(dataset, dataTable, attributes);
            return new AttributedData
            {
                DataTable = attributedDataTable,
                OriginalDataTable = dataTable,
                Attributes = attributes
            };
        }

        private void MakeSureEveryAttributeIsPresent(Dataset dataset, DateTime analysisDate, int daysBeforeConsideredLost, IEnumerable<string> attributes, out Dictionary<string, string> erroneousAttributes, bool closeConnection)
        {
            erroneousAttributes = new Dictionary<string, string>();
            // Cached attribute tables for this dataset, keyed by analysis date.
            Dictionary<DateTime, DataSet> datasetAttributeCache = datasets[dataset];
            Dictionary<string, bool> attributePresence = new Dictionary<string, bool>();
            bool foundMissing = false;

            // Check for pre-existing tables
            DataSet attributeDataset = null;
            // A date seen before reuses its DataSet, and only the tables it lacks are queried.
            if (datasetAttributeCache.ContainsKey(analysisDate))
            {
                attributeDataset = datasetAttributeCache[analysisDate];
                foreach (string attribute in attributes)
                {
                    // The custom attribute always counts as missing, so its query is re-run on
                    // every call.
                    if (attribute == ATTRIBUTE_CUSTOM)
                    {
                        attributePresence[attribute] = false;
                        foundMissing = true;
                        continue;
                    }
                    bool present = attributeDataset.Tables.Contains(attribute);
                    attributePresence[attribute] = present;
                    if (!present)
                        foundMissing = true;
                }
            }
            else
            {
                // The empty DataSet is cached before any query runs, so if a later query throws,
                // the tables loaded up to that point stay cached for this date.
                attributeDataset = new DataSet();
                datasetAttributeCache[analysisDate] = attributeDataset;
                foreach (string attribute in attributes)
                    attributePresence[attribute] = false;
                foundMissing = true;
            }

            // Every requested table is already cached, so nothing is queried.
            if (!foundMissing)
                return;

            // Find missing tables
            IEnumerable<string> missingTables =
                    from i in attributePresence
                    where !i.Value
                    select i.Key;

            // Load missing tables
            foreach (string attribute in missingTables)
            {
                DataTable rawAttributeData = null;
                if (attribute == ATTRIBUTE_CUSTOM)
                {
                    Query query = customAttributeQuery;
                    rawAttributeData = GenericTools.RunQuery(dataset, query, this.customAttributeQueryParameters, remoteServer, arvCodes, null, true, QueryCompatibility.SqlServer);
                    // A null result marks the attribute as erroneous. The message is only filled
                    // in when the dataset has no pharmacy module connection string, and is an
                    // empty string otherwise.
                    if (rawAttributeData == null)
                    {
                        string errorMessage = string.Empty;
                        if (string.IsNullOrWhiteSpace(dataset.PharmacyModuleConnectionString))
                            errorMessage = "Missing pharmacy module dataset";
                        erroneousAttributes[attribute] = errorMessage;
                        continue;
                    }

                    // Make sure the PatientID column exist and move the result
                    // to the front
                    DataColumn primaryColumn = null;
                    // Only the first column named exactly PatientID is moved to position 0.
                    foreach (DataColumn column in rawAttributeData.Columns)
                    {
                        if (column.ColumnName == PRIMARY_COLUMN)
                        {
                            column.SetOrdinal(0);
                            primaryColumn = column;
                            break;
                        }
                    }

                    if (primaryColumn != null)
                    {
                        // A result holding only PatientID gets a string copy of it named
                        // "_PatientID", so the merge still adds a column. For example, a row with
                        // PatientID 17 gains _PatientID "17".
                        if (rawAttributeData.Columns.Count == 1)
                        {
                            rawAttributeData.Columns.Add("_" + primaryColumn.ColumnName, typeof(string));
                            foreach (DataRow row in rawAttributeData.Rows)
                                row[1] = row[0];
                        }
                        // Let us update the names of the generic temporary. Only apply to non-attribute columns
                        for (int j = 1; j < rawAttributeData.Columns.Count; j++)
                        {
                            DataColumn column = rawAttributeData.Columns[j];
                            if (column.ColumnName.StartsWith("ATTRIBUTE_"))
                                continue;
                            // Set new name for columns
                            column.ColumnName = $"ATTRIBUTE_CUSTOM_{column.ColumnName}";
                        }
                    }
                    rawAttributeData.TableName = attribute;
                    // The custom table from an earlier call is removed first, because adding a
                    // second table with the same name to the collection throws.
                    if (attributeDataset.Tables.Contains(attribute))
                        attributeDataset.Tables.Remove(attribute);
                    attributeDataset.Tables.Add(rawAttributeData);
                }
                else
                {
                    // An attribute key with no entry in ATTRIBUTES_QUERIES makes this indexer
                    // throw KeyNotFoundException, and a known key whose query was not found throws
                    // just below.
                    Query query = targetQueries[attribute];
                    if (query == null)
                    {
                        string errorMessage = "Missing query for generating data for " + attribute + " attribute";
                        throw new ArgumentNullException(errorMessage);
                    }
                    Dictionary<string, object> parameters = new Dictionary<string, object>()
                    {
                        { GENERAL_PARAM, analysisDate },
                        { END_DATE_PARAMETER_NAME, analysisDate },
                        { DAYS_BEFORE_LOST_PARAMETER_NAME, daysBeforeConsideredLost}
                    };

                    rawAttributeData = GenericTools.RunQuery(dataset, query, parameters, remoteServer, arvCodes, null, true, QueryCompatibility.SqlServer);
                    rawAttributeData.TableName = attribute;
                    // Only missing attributes reach this point, so the name is not already in the
                    // DataSet.
                    attributeDataset.Tables.Add(rawAttributeData);
                }
            }
        }

        /// <summary>
        /// Only ATTRIBUTE_TELBEZO2_DATA is ever loaded here. Any other missing attribute has no
        /// branch in the loading loop, so it stays absent and the merge skips it.
        /// </summary>
        private void MakeSureEveryAttributeIsPresent(Dataset pharmacyModuleDataset, IEnumerable<string> attributes, bool closeConnection)
        {
            DataSet datasetAttributeCache = pharmacyModuleDatasets[pharmacyModuleDataset];
            Dictionary<string, bool> attributePresence = new Dictionary<string, bool>();
            bool foundMissing = false;

            // Check for pre-existing tables
            foreach (string attribute in attributes)
            {
                // TELBEZO2 always counts as missing, so it is re-run on every call.
                if (attribute == ATTRIBUTE_TELBEZO2_DATA)
                {
                    attributePresence[attribute] = false;
                    foundMissing = true;
                    continue;
                }
                bool present = datasetAttributeCache.Tables.Contains(attribute);
                attributePresence[attribute] = present;
                if (!present)
                    foundMissing = true;
            }

            if (!foundMissing)
                return;

            // Find missing tables
            IEnumerable<string> missingTables =
                    from i in attributePresence
                    where !i.Value
                    select i.Key;

            // Load missing tables
            foreach (string attribute in missingTables)
            {
                DataTable rawAttributeData = null;
                if (attribute == ATTRIBUTE_TELBEZO2_DATA)
                {
                    Query query = customAttributeQuery;
                    // Uses the same custom query and parameters as ATTRIBUTE_CUSTOM, but against
                    // the pharmacy-module dataset.
                    rawAttributeData = GenericTools.RunQuery(pharmacyModuleDataset, query, this.customAttributeQueryParameters, remoteServer, arvCodes, null, true, QueryCompatibility.SqlServer);
                    if (rawAttributeData == null)
                    {
                        // No result: drop any earlier table so it is left out of the merge.
                        if (datasetAttributeCache.Tables.Contains(attribute))
                            datasetAttributeCache.Tables.Remove(attribute);
                        continue;
                    }
                    // Make sure the PatientID column exist and move the result
                    // to the front
                    DataColumn primaryColumn = null;
                    foreach (DataColumn column in rawAttributeData.Columns)
                    {
                        if (column.ColumnName == PRIMARY_COLUMN)
                        {
                            column.SetOrdinal(0);
                            primaryColumn = column;
                            break;
                        }
                    }

                    if (primaryColumn != null)
                    {
                        // As in the date-based path, a lone PatientID column gets a "_PatientID"
                        // copy and the other non-ATTRIBUTE_ columns get the ATTRIBUTE_CUSTOM_
                        // prefix.
                        if (rawAttributeData.Columns.Count == 1)
                        {
                            rawAttributeData.Columns.Add("_" + primaryColumn.ColumnName, typeof(string));
                            foreach (DataRow row in rawAttributeData.Rows)
                                row[1] = row[0];
                        }
                        // Let us update the names of the generic temporary. Only apply to non-attribute columns
                        for (int j = 1; j < rawAttributeData.Columns.Count; j++)
                        {
                            DataColumn column = rawAttributeData.Columns[j];
                            if (column.ColumnName.StartsWith("ATTRIBUTE_"))
                                continue;
                            // Set new name for columns
                            column.ColumnName = $"ATTRIBUTE_CUSTOM_{column.ColumnName}";
                        }
                    }
                    rawAttributeData.TableName = attribute;
                    // A table from an earlier call is replaced so that the add does not throw.
                    if (datasetAttributeCache.Tables.Contains(rawAttributeData.TableName))
                        datasetAttributeCache.Tables.Remove(rawAttributeData.TableName);
                    datasetAttributeCache.Tables.Add(rawAttributeData);
                }
            }
        }

        /// <summary>
        /// The merge works on a copy, so the caller's table is left as it was. Each merge result
        /// feeds the next merge, so attributes are applied in the order given.
        /// </summary>
        private DataTable BuildAttributedResults(Dataset dataset, DataTable sourceDataTable, DateTime analysisDate, IEnumerable<string> attributes, Dictionary<string, string> errenousAttributes)
        {

            DataTable attributedDataTable = sourceDataTable.Copy();
            // This date entry exists because MakeSureEveryAttributeIsPresent created it just
            // before.
            DataTableCollection datasetTables = datasets[dataset][analysisDate].Tables;

            foreach (string attribute in attributes)
            {
                // Only attributes recorded as erroneous are skipped. Any other attribute must have
                // a table by now.
                if (errenousAttributes.ContainsKey(attribute))
                    continue;
                DataTable attributeDataTable = datasetTables[attribute];
                attributedDataTable = GenericTools.MergeTables(attributedDataTable, attributeDataTable, PRIMARY_COLUMN);
            }

            return attributedDataTable;
        }

        private DataTable BuildAttributedResults(Dataset pharmacyModuleDataset, DataTable sourceDataTable, IEnumerable<string> attributes)
        {
            DataTable attributedDataTable = sourceDataTable.Copy();
            DataTableCollection datasetTables = pharmacyModuleDatasets[pharmacyModuleDataset].Tables;

            foreach (string attribute in attributes)
            {
                // The collection's name indexer returns null for a missing table, which covers
                // non-TELBEZO2 attributes and TELBEZO2 queries that returned null.
                DataTable attributeDataTable = datasetTables[attribute];
                if (attributeDataTable == null)
                    continue;
                attributedDataTable = GenericTools.MergeTables(attributedDataTable, attributeDataTable, PRIMARY_COLUMN);
            }

            return attributedDataTable;
        }

        /// <summary>
        /// Compares names exactly, so "patientid" does not count.
        /// </summary>
        public static bool CanDataTableBeAttributed(DataTable dataTable)
        {
            bool canBeAttributed = false;
            foreach (DataColumn column in dataTable.Columns)
            {
                if (column.ColumnName == PRIMARY_COLUMN)
                {
                    canBeAttributed = true;
                    break;
                }
            }
            return canBeAttributed;
        }

        /// <summary>
        /// Pairs the i-th entry of each dictionary; both were filled with the same datasets in the
        /// constructor. Date caches are emptied outright. DataSet.Clear removes rows but keeps the
        /// tables, so Tables.Contains still finds them afterwards.
        /// </summary>
        public void ClearCache()
        {
            for (int i = 0; i < datasets.Count; i++)
            {
                KeyValuePair<Dataset, Dictionary<DateTime, DataSet>> dataset = datasets.ElementAt(i);
                Dictionary<DateTime, DataSet> dates = dataset.Value;
                dates.Clear();
                pharmacyModuleDatasets.ElementAt(i).Value.Clear();
            }
        }
    }
}
