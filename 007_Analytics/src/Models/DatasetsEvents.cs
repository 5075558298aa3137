/*
 * Event argument types that carry changed datasets or queries to event handlers. Dataset arguments
 * reject a null list. Query arguments hold both queries and their categories. When only one side
 * is given, the other is built by walking the nested collections and keeping the first item seen
 * under each name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataModels.Models.Reporting;
using UIComponents.Models;

namespace Analytics.Models
{

    public class DatasetsChangedEventArgs : System.EventArgs
    {
        public IList<Dataset> Datasets { get; private set; }

        internal DatasetsChangedEventArgs(IList<Dataset> datasets)
        {
            // A null list is rejected, so Datasets is never null once the object is built.
            if (datasets == null) { throw new ArgumentNullException(); }
            Datasets = datasets;
        }
    }
    public class QueriesChangedEventArgs : System.EventArgs
    {
        public IList<Query> Queries { get; private set; }
        public IList<QueryCategory> QueryCategories { get; private set; }

        internal QueriesChangedEventArgs(IList<Query> queries, IList<QueryCategory> queryCategories)
        {
            // At least one of the two lists is required. The chained constructors below pass null
            // for whichever side they lack.
            if (queries == null && queryCategories == null) { throw new ArgumentNullException(); }
            if (queries != null && queryCategories != null)
            {
                Queries = queries;
                QueryCategories = queryCategories;
            }

            // Exactly one side is null here, so the missing list is derived from the one supplied.
            if (queries == null || queryCategories == null)
            {
                if (queries == null)
                {
                    QueryCategories = queryCategories;
                    Queries = GetQueries(queryCategories);
                }
                else if (queryCategories == null)
                {
                    Queries = queries;
                    QueryCategories = GetQueryCategories(queries);
                }
            }
        }

        internal QueriesChangedEventArgs(IList<Query> queries) : this(queries, null)
        { 
        }
        internal QueriesChangedEventArgs(IList<QueryCategory> queryCategories) : this(null, queryCategories)
        {
        }
        /// <summary>
        /// Flattens every category's queries into one list with no repeated Name. If two categories
        /// both hold a query named A, only the first instance met is kept. The name check rescans
        /// the growing list for each query, so the cost grows quadratically with the number of
        /// queries.
        /// </summary>
        private static IList<Query> GetQueries(IList<QueryCategory> queryCategories)
        {
            var queries = new List<Query>();
            foreach (var queryCategory in queryCategories)
            {
                foreach (var query in queryCategory.Queries)
                {
                    switch (queries.Where(q => q.Name == query.Name).Count())
                    {
                        case 0:
                            {
                                queries.Add(query);
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
            }
            return queries;
        }
        private static IList<QueryCategory> GetQueryCategories(IList<Query> queries)
        {
            var queryCategories = new List<QueryCategory>();
            foreach (var query in queries)
            {
                // Queries with no category list are skipped. Categories are kept once per Name,
                // and the first one seen wins.
                if (query.QueryCategories == null) { continue; }
                foreach (var queryCategory in query.QueryCategories)
                {
                    switch (queryCategories.Where(c => c.Name == queryCategory.Name).Count())
                    {
                        case 0:
                            {
                                queryCategories.Add(queryCategory);
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
            }
            return queryCategories;
        }
    }
}
