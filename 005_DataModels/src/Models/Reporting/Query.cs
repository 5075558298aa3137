/*
 * Stores a reporting query whose SQL is kept encrypted and turns it back into runnable text on
 * demand. The Sql, Sql_Legacy and SqlServerVersionSql getters decrypt a stored definition and drop
 * a leading part before a '|' separator. They cache the result and, when HasAssociatedQuery is
 * set, expand {{Name:...}} placeholders into parenthesized SQL taken from other queries. Those
 * queries come from a static, process-wide linkage registry that SetAssociatedQueries fills, so it
 * must run before any placeholder is resolved. CreateQuery and Parse wrap ad hoc SQL in an instant
 * query, encrypting it through SecuredSql and optionally reading a leading PARAMETERS header, and
 * GetCompatibleSqlServerQuery rewrites expanded text into SQL Server syntax through a chain of
 * string and regex substitutions.
 */
using DataModels.Security;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

namespace DataModels.Models.Reporting
{
    /// <summary>
    /// Only members marked DataMember take part in data-contract serialization, so TargetPlatform,
    /// QueryCategories, the computed Sql properties and the private caches stay out of it.
    /// </summary>
    [DataContract]
    public class Query : AuditableUniqueNameDescriptionBasedModel, IHashable
    {
        #region Constants
        /// <summary>
        /// Fixed Name and Description given to every query built by CreateQuery.
        /// </summary>
        private const string INSTANT_QUERY_NAME = "INSTANT_QUERY_NAME";
        private const string INSTANT_QUERY_DESCRIPTION = "INSTANT_QUERY_DESCRIPTION";
        #endregion

        #region Member variables
        /// <summary>
        /// Cache for the Sql getter, also used by Sql_Legacy; a blank value means not yet computed,
        /// and the Definition_SHA512 setter resets it to null.
        /// </summary>
        private string _Sql = null;   // calculated during run time
        private string _Definition_SHA512 = null;
        /// <summary>
        /// Cache for SqlServerVersionSql, reset by the SqlServerVersionDefinition setter.
        /// </summary>
        private string _SqlServerVersionSql = null;   // calculated during run time
        private string _SqlServerVersionDefinition = null;
        private string _LinkageName = null;
        /// <summary>
        /// When true, the Sql getters expand {{...}} placeholders in the decrypted text;
        /// CreateQuery leaves it false.
        /// </summary>
        private bool _HasAssociatedQuery = false;
        #endregion

        #region static variables
        /// <summary>
        /// Maps trimmed LinkageName to query and is rebuilt on each SetAssociatedQueries call from
        /// all platform lists below; ReplacePlaceHolderWithQuery resolves placeholders only against
        /// it, and it is shared by all instances and threads.
        /// </summary>
        private static readonly Dictionary<string, Query> associatedQueries = new Dictionary<string, Query>();
        /// <summary>
        /// Per-target lists of linked queries; a call for one target replaces only that target's
        /// list, so queries registered for other targets stay resolvable.
        /// </summary>
        private static readonly Dictionary<string, List<Query>> platformAssociatedQueries = new Dictionary<string, List<Query>>();
        /// <summary>
        /// The patterns are consts, so these static initializers can use them even though they are
        /// declared further down; every pattern ignores case.
        /// </summary>
        private static readonly Regex regex = new Regex(LINKAGE_NAME_PATTERN, RegexOptions.IgnoreCase);
        private static readonly Regex parameterRegex = new Regex(PARAMETER_REPLACEMENT_PATTERN, RegexOptions.IgnoreCase);
        private static readonly Regex parameterMatchRegex = new Regex(PARAMETER_PATTERN, RegexOptions.IgnoreCase);
        private static readonly Regex dateValueFunctionMatchRegex = new Regex(DATEVALUE_FUNCTION_PATTERN, RegexOptions.IgnoreCase);
        private static readonly Regex isNullFunctionMatchRegex = new Regex(ISNULL_FUNCTION_PATTERN, RegexOptions.IgnoreCase);
        private static readonly Regex valFunctionMatchRegex = new Regex(VAL_FUNCTION_PATTERN, RegexOptions.IgnoreCase);
        private static readonly Regex dateAddDiffFunctionMatchRegex = new Regex(DATE_ADD_DIFF_FUNCTION_PATTERN, RegexOptions.IgnoreCase);
        private static readonly Regex nowDateFunctionMatchRegex = new Regex(NOW_DATE_FUNCTION_PATTERN, RegexOptions.IgnoreCase);
        private static readonly Regex restrictedQueryCommandRegex = new Regex(RESTRICTED_QUERY_COMMAND_PATTERN, RegexOptions.IgnoreCase);
        private const string PARAMETER_PATTERN = @"\[@\w+]";
        /// <summary>
        /// Matches DATEVALUE(...) whose argument is a run of word characters, signs, quotes,
        /// commas, brackets, @ and &amp;; an argument with its own parentheses never matches, so
        /// nested calls stay as written.
        /// </summary>
        private const string DATEVALUE_FUNCTION_PATTERN = @"DATEVALUE\((\w?[+-]?'?""?\,?\[?]?@?&?)*\)";
        /// <summary>
        /// Matches a DATEPART, DATEADD or DATEDIFF call up to the comma after its first argument,
        /// an interval of one to four word characters that may be quoted, e.g. DATEADD('d',.
        /// </summary>
        private const string DATE_ADD_DIFF_FUNCTION_PATTERN = @"(DATEPART|DATEADD|DATEDIFF)\([""']?\w{1,4}[""']?,,?";
        /// <summary>
        /// Matches NOW() or DATE() starting at a word boundary, so the DATE inside GETDATE() is not
        /// matched and already converted text is left alone.
        /// </summary>
        private const string NOW_DATE_FUNCTION_PATTERN = @"(\bNOW|\bDATE)\(\)";
        /// <summary>
        /// As with DATEVALUE, the ISNULL and VAL patterns only match argument lists without inner
        /// parentheses.
        /// </summary>
        private const string ISNULL_FUNCTION_PATTERN = @"ISNULL\((\w?[+-.]?'?""?\[?]?@?&?)*\)";
        private const string VAL_FUNCTION_PATTERN = @"VAL\((\w?[+-.]?'?""?\[?]?@?&?)*\)";
        private const string PARAMETER_REPLACEMENT_PATTERN = @"\[@\w+]->((\[@\w+])|(\{(\w?\(?\)?[+-=<!>]?'?""?\,?\[?]?@?&?)*}))";
        private const string LINKAGE_NAME_PATTERN = @"\{\{\b\w+\b(\:\[@\w+]->((\[@\w+])|(\{(\w?\(?\)?[+-=<!>]?'?""?\,?\[?]?@?&?)*}))(,\[@\w+]->((\[@\w+])|(\{(\w?\(?\)?[+-=<!>]?'?""?\,?\[?]?@?&?)*})))*)?}\}";
        /// <summary>
        /// Whole-word keywords that make IsRestrictedQueryCommand return true; because of the word
        /// boundaries a column named Update matches while LastUpdate does not.
        /// </summary>
        private const string RESTRICTED_QUERY_COMMAND_PATTERN = @"\b(CREATE|INSERT|INTO|UPDATE|DELETE|DROP|FUNCTION|PROCEDURE|ALTER|TRUNCATE|GRANT|DENY|EXEC|EXECUTE|MERGE)\b";
        #endregion

        #region Properties
        /// <summary>
        /// Encrypted definition that the Sql getter decrypts; CreateQuery fills it through
        /// SecuredSql, and GetHash includes it as stored.
        /// </summary>
        [DataMember]
        [Required]
        [DataType(DataType.MultilineText)]
        public string Definition_SHA512
        {
            get
            {
                return _Definition_SHA512;
            }
            set
            {
                // Clearing the cache first makes the next Sql read decrypt the new value instead
                // of returning SQL built from the old one.
                _Sql = null;

                _Definition_SHA512 = value;
                OnPropertyChanged("Definition_SHA512");
                OnPropertyChanged("Sql");
            }
        }

        /// <summary>
        /// Read only by Sql_Legacy, through DataTransformation_Legacy; Sql and GetHash use
        /// Definition_SHA512 instead.
        /// </summary>
        [DataMember]
        [DataType(DataType.MultilineText)]
        public string Definition { get; set; }

        /// <summary>
        /// A second encrypted definition, decoded by SqlServerVersionSql; NotMapped keeps it out of
        /// the database mapping while DataMember still serializes it.
        /// </summary>
        [NotMapped]
        [DataMember]
        [DataType(DataType.MultilineText)]
        public string SqlServerVersionDefinition
        {
            get
            {
                return _SqlServerVersionDefinition;
            }
            set
            {
                // Reset the cache so SqlServerVersionSql recomputes from the new value.
                _SqlServerVersionSql = null;

                _SqlServerVersionDefinition = value;
                OnPropertyChanged("SqlServerVersionDefinition");
                OnPropertyChanged("SqlServerVersionSql");
            }
        }

        /// <summary>
        /// Key under which SetAssociatedQueries registers this query after trimming; a blank value
        /// keeps the query out of the registry.
        /// </summary>
        [DataMember]
        public string LinkageName
        {
            get
            {
                return _LinkageName;
            }
            set
            {
                _LinkageName = value;
                OnPropertyChanged("LinkageName");
            }
        }

        [DataMember]
        public bool HasAssociatedQuery
        {
            get
            {
                return _HasAssociatedQuery;
            }
            set
            {
                _HasAssociatedQuery = value;
                OnPropertyChanged("HasAssociatedQuery");
            }
        }

        /// <summary>
        /// GetHash reads the QueryGroup and TargetPlatform objects, not these ids, so a set id
        /// whose navigation is not loaded still hashes as '*'.
        /// </summary>
        [DataMember]
        [ForeignKey("QueryGroup")]
        public int? QueryGroupId { get; set; }

        [DataMember]
        public QueryGroup QueryGroup { get; set; }

        [DataMember]
        [ForeignKey("TargetPlatform")]
        public int? TargetPlatformId { get; set; }

        /// <summary>
        /// Not a DataMember, so it is left out of data-contract serialization, unlike QueryGroup.
        /// </summary>
        public TargetPlatform TargetPlatform { get; set; }

        [DataMember]
        [StringLength(10)]
        public string Code { get; set; }

        [Browsable(false)]
        public string Sql
        {
            get
            {
                // The value is computed once and cached; a blank cache, null after the
                // Definition_SHA512 setter, triggers decryption.
                if (String.IsNullOrWhiteSpace(_Sql))
                {
                    var fips = DataModels.Security.DataTransformation.Decrypt(this.Definition_SHA512);
                    // A blank decryption result throws an ArgumentException with no message.
                    if (String.IsNullOrWhiteSpace(fips))
                        throw new ArgumentException();

                    // One part is the SQL itself; two parts, as SecuredSql produces from
                    // 'ticks|sql', keep only the second, so '1234|SELECT 1' gives 'SELECT 1'.
                    // Three or more parts, for example SQL that itself contains '|', reach the
                    // final throw.
                    var singleOrDoubleStatement = fips.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                    if (singleOrDoubleStatement.Length == 1)
                    {
                        _Sql = singleOrDoubleStatement.First().Trim();
                    }
                    else if (singleOrDoubleStatement.Length == 2)
                    {
                        // Expansion resolves every {{...}} placeholder through the static
                        // registry, so SetAssociatedQueries must already have registered each
                        // linked name or this read throws.
                        if (HasAssociatedQuery)
                        {
                            var draftSql = singleOrDoubleStatement[1];
                            _Sql = regex.Replace(draftSql, new MatchEvaluator(ReplacePlaceHolderWithQuery)).Trim();
                        }
                        else
                        {
                            _Sql = singleOrDoubleStatement[1].Trim();
                        }
                    }
                    else throw new ArgumentException();
                }

                return _Sql;
            }
        }

        [Browsable(false)]
        public string Sql_Legacy
        {
            get
            {
                // This getter shares the _Sql cache with Sql, so once either has filled it the
                // other returns that value without decrypting; otherwise the steps match Sql but
                // decrypt Definition through DataTransformation_Legacy.
                if (String.IsNullOrWhiteSpace(_Sql))
                {
                    var sha512 = DataModels.Security.DataTransformation_Legacy.Decrypt(this.Definition);
                    if (String.IsNullOrWhiteSpace(sha512))
                    {
                        throw new ArgumentException();
                    }

                    var singleOrDoubleStatement = sha512.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                    if (singleOrDoubleStatement.Length == 1)
                    {
                        _Sql = singleOrDoubleStatement.First().Trim();
                    }
                    else if (singleOrDoubleStatement.Length == 2)
                    {
                        if (HasAssociatedQuery)
                        {
                            var draftSql = singleOrDoubleStatement[1];
                            _Sql = regex.Replace(draftSql, new MatchEvaluator(ReplacePlaceHolderWithQuery)).Trim();
                        }
                        else
                        {
                            _Sql = singleOrDoubleStatement[1].Trim();
                        }
                    }
                    else throw new ArgumentException();
                }

                return _Sql;
            }
        }

        [Browsable(false)]
        public string SqlServerVersionSql
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_SqlServerVersionSql))
                {
                    // A blank definition yields null here rather than an exception, unlike Sql.
                    if (String.IsNullOrWhiteSpace(this.SqlServerVersionDefinition))
                    {
                        return null;
                    }

                    // From here the steps mirror Sql, caching into _SqlServerVersionSql.
                    var fips = DataModels.Security.DataTransformation.Decrypt(this.SqlServerVersionDefinition);
                    if (String.IsNullOrWhiteSpace(fips))
                        throw new ArgumentException();

                    var singleOrDoubleStatement = fips.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                    if (singleOrDoubleStatement.Length == 1)
                    {
                        _SqlServerVersionSql = singleOrDoubleStatement.First().Trim();
                    }
                    else if (singleOrDoubleStatement.Length == 2)
                    {
                        if (HasAssociatedQuery)
                        {
                            var draftSql = singleOrDoubleStatement[1];
                            _SqlServerVersionSql = regex.Replace(draftSql, new MatchEvaluator(ReplacePlaceHolderWithQuery)).Trim();
                        }
                        else
                        {
                            _SqlServerVersionSql = singleOrDoubleStatement[1].Trim();
                        }
                    }
                    else throw new ArgumentException();
                }

                return _SqlServerVersionSql;
            }
        }

        /// <summary>
        /// Parse fills this from a PARAMETERS header; CreateQuery(sql) sets an empty list.
        /// </summary>
        [DataMember]
        public virtual List<QueryParameter> Parameters { get; set; }

        /// <summary>
        /// Not a DataMember, so it is not serialized with the query.
        /// </summary>
        public virtual List<QueryCategory> QueryCategories { get; set; }

        [DataMember]
        [StringLength(250)]
        public string Guid { get; set; }

        [DataMember]
        [StringLength(256)]
        public string Checksum { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Hash over the fields in a fixed order, with "*" for blank ones; a null TargetPlatform or
        /// QueryGroup also hashes as "*". Changing the order or the fields invalidates stored
        /// checksums.
        /// </summary>
        public string GetHash()
        {
            // Example: Guid 'g1', Name 'Q', nothing else set and no platform or group gives the
            // input 'g1,Q,*,*,*,*,False,*,*'. HasAssociatedQuery always contributes 'True' or
            // 'False', and Definition, Parameters and Checksum are not part of the input.
            return DataModels.Security.DataTransformation.Hash(
                        String.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}",
                            String.IsNullOrWhiteSpace(this.Guid) ? "*" : this.Guid.Trim(),
                            String.IsNullOrWhiteSpace(this.Name) ? "*" : this.Name.Trim(),
                            String.IsNullOrWhiteSpace(this.Description) ? "*" : this.Description.Trim(),
                            String.IsNullOrWhiteSpace(this.Definition_SHA512) ? "*" : this.Definition_SHA512.Trim(),
                            String.IsNullOrWhiteSpace(this.LinkageName) ? "*" : this.LinkageName.Trim(),
                            String.IsNullOrWhiteSpace(this.Code) ? "*" : this.Code.Trim(),
                            String.IsNullOrWhiteSpace(this.HasAssociatedQuery.ToString()) ? "*" : this.HasAssociatedQuery.ToString().Trim(),
                            this.TargetPlatform == null || String.IsNullOrWhiteSpace(this.TargetPlatform.Name) ? "*" : this.TargetPlatform.Name.Trim(),
                            this.QueryGroup == null || String.IsNullOrWhiteSpace(this.QueryGroup.Name) ? "*" : this.QueryGroup.Name.Trim()));
        }

        /// <summary>
        /// Returns Guid as stored, possibly null; unlike GetHash it does not trim.
        /// </summary>
        public string GetGuid()
        {
            return this.Guid;
        }

        /// <summary>
        /// A value that decrypts to non-blank text counts as already secured and is returned
        /// unchanged, so calling this twice does not encrypt twice. Otherwise it encrypts
        /// 'ticks|text' using DateTime.Now.Ticks, the two-part form the Sql getter splits; the tick
        /// prefix makes the plaintext differ on every call, even for identical SQL.
        /// </summary>
        public static string SecuredSql(string plainOrCipherText)
        {
            var attempt = DataModels.Security.DataTransformation.Decrypt(plainOrCipherText);
            if (String.IsNullOrWhiteSpace(attempt))
            {
                var ticks = DateTime.Now.Ticks;
                return DataModels.Security.DataTransformation.Encrypt(String.Format("{0}|{1}", ticks, plainOrCipherText));
            }
            return plainOrCipherText;
        }

        /// <summary>
        /// Returns the decrypted text, or the input unchanged when decryption gives blank, so plain
        /// SQL passes through; a SecuredSql value comes back with its 'ticks|' prefix still
        /// attached, because nothing here splits on '|'.
        /// </summary>
        public static string Decrypt(string plainOrCipherText)
        {
            var attempt = DataModels.Security.DataTransformation.Decrypt(plainOrCipherText);
            if (String.IsNullOrWhiteSpace(attempt))
            {
                return plainOrCipherText;
            }

            return attempt;
        }

        /// <summary>
        /// Same as SecuredSql but through DataTransformation_Legacy, the transformation Sql_Legacy
        /// reads with.
        /// </summary>
        public static string SecuredSql_Legacy(string plainOrCipherText)
        {
            var attempt = DataModels.Security.DataTransformation_Legacy.Decrypt(plainOrCipherText);
            if (String.IsNullOrWhiteSpace(attempt))
            {
                var ticks = DateTime.Now.Ticks;
                return DataModels.Security.DataTransformation_Legacy.Encrypt(String.Format("{0}|{1}", ticks, plainOrCipherText));
            }
            return plainOrCipherText;
        }

        /// <summary>
        /// Replaces the linked queries for one target with those in the list that have a non-blank
        /// LinkageName, then rebuilds the name registry from every target's list. The registry
        /// holds the passed Query objects themselves. A null target throws from the dictionary
        /// lookup, and a null list throws in the foreach.
        /// </summary>
        public static void SetAssociatedQueries(List<Query> queries, string target)
        {
            List<Query> platform_queries;
            if (platformAssociatedQueries.ContainsKey(target))
            {
                platform_queries = platformAssociatedQueries[target];
            }
            else
            {
                platform_queries = new List<Query>();
                platformAssociatedQueries[target] = platform_queries;
            }

            // The list is cleared in place, so a target's queries are replaced rather than merged
            // with its earlier ones.
            platform_queries.Clear();
            foreach (Query query in queries)
            {
                if (!String.IsNullOrWhiteSpace(query.LinkageName))
                {
                    platform_queries.Add(query);
                }
            }

            // Rebuilding from scratch drops names that no longer appear under any target;
            // duplicate trimmed names collapse to one entry, the one visited last.
            associatedQueries.Clear();
            foreach (KeyValuePair<string, List<Query>> querieslist in platformAssociatedQueries)
            {
                foreach (Query query in querieslist.Value)
                {
                    var linkageName = query.LinkageName.Trim();
                    if (!String.IsNullOrWhiteSpace(linkageName))
                    {
                        associatedQueries[linkageName] = query;
                    }
                }
            }
        }

        /// <summary>
        /// Trims the name before an ordinal, case-sensitive lookup, so ' Sales ' finds 'Sales' but
        /// 'sales' does not; an unknown name returns null and a null name throws on Trim.
        /// </summary>
        public static Query GetQuery(string linkageName)
        {
            if (associatedQueries == null)
            {
                return null;
            }

            linkageName = linkageName.Trim();
            if (associatedQueries.ContainsKey(linkageName))
            {
                return associatedQueries[linkageName];
            }

            return null;
        }

        /// <summary>
        /// Builds an instant query from plain SQL, taking parameter declarations from a leading
        /// PARAMETERS statement.
        /// </summary>
        public static Query Parse(string sql)
        {
            var parameters = ParseQueryParameters(sql);
            return CreateQuery(sql, parameters);
        }

        private static List<QueryParameter> ParseQueryParameters(string sql)
        {
            var parameters = new List<QueryParameter>();
            // Only text of exactly two non-empty ';'-separated pieces is parsed. 'PARAMETERS [@A]
            // Text; SELECT ...' qualifies, while text with no header, extra statements, or
            // whitespace after a final ';' (a third piece) gives an empty list.
            var statements = sql.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            if (statements.Length != 2)
                return parameters;

            // The loop stops at the first piece that does not start with PARAMETERS, so the SELECT
            // after the header ends it.
            for (int i = 0; i < statements.Length; i++)
            {
                var statement = statements[i].Trim();
                if (!statement.StartsWith("PARAMETERS", StringComparison.InvariantCultureIgnoreCase))
                    break;

                var parameterList = statement.Substring("PARAMETERS".Length).Trim();
                // Each comma-separated entry is split on spaces into name and type; entries with
                // fewer than two tokens, or names shorter than three characters, are skipped.
                var paramDefinitions = parameterList.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var paramDefinition in paramDefinitions)
                {
                    var parts = paramDefinition.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length < 2)
                        continue;

                    var internalName = parts[0].Trim();
                    var internalDataType = parts[1].Trim();
                    if (internalName.Length < 3)
                        continue;

                    // A name whose second character is '@', such as '[@StartDate]', loses its
                    // brackets and becomes '@StartDate'; any other name is kept as written.
                    if (internalName[1] == '@')
                    {
                        internalName = internalName.Replace("[", string.Empty);
                        internalName = internalName.Replace("]", string.Empty);
                        internalName = internalName.Trim();
                    }

                    // Name and Description default to the internal name.
                    var parameter = new QueryParameter
                    {
                        InternalName = internalName,
                        Name = internalName,
                        Description = internalName,
                        DataType = internalDataType
                    };
                    parameters.Add(parameter);

                    // DATETIME in any case becomes 'System.DateTime', while every other type keeps
                    // its declared text, e.g. 'Text'. Changing it after Add still counts because
                    // the list holds the same object.
                    if (internalDataType.Equals("DATETIME", StringComparison.InvariantCultureIgnoreCase))
                    {
                        parameter.DataType = typeof(DateTime).FullName;
                    }
                }
            }

            return parameters;
        }

        /// <summary>
        /// Expands every {{...}} placeholder in the text regardless of HasAssociatedQuery;
        /// GetCompatibleSqlServerQuery calls it first.
        /// </summary>
        public static string ReplacePlaceHolderWithQuery(string draftSql)
        {
            return regex.Replace(draftSql, new MatchEvaluator(ReplacePlaceHolderWithQuery));
        }

        /// <summary>
        /// Instant query with an empty parameter list.
        /// </summary>
        public static Query CreateQuery(string sql)
        {
            return CreateQuery(sql, new List<QueryParameter>());
        }

        /// <summary>
        /// Looks for the keywords as whole words in any case anywhere in the text, including string
        /// literals and comments; it checks words, not statement structure.
        /// </summary>
        public static bool IsRestrictedQueryCommand(string sql)
        {
            bool isMatch = restrictedQueryCommandRegex.IsMatch(sql);
            return isMatch;
        }

        /// <summary>
        /// Reads query.Sql, so the definition is decrypted and its placeholders expanded before the
        /// scan, and any exception from that getter propagates.
        /// </summary>
        public static bool IsRestrictedQueryCommand(Query query)
        {
            return IsRestrictedQueryCommand(query.Sql);
        }

        /// <summary>
        /// Builds an unsaved query in a new INSTANT group; SecuredSql encrypts plain SQL and passes
        /// already-encrypted text through. HasAssociatedQuery stays false, so Sql on the result
        /// does not expand placeholders, and Guid and TargetPlatform stay null.
        /// </summary>
        public static Query CreateQuery(string sql, List<QueryParameter> queryParameters)
        {
            return new Query
            {
                Name = INSTANT_QUERY_NAME,
                Description = INSTANT_QUERY_DESCRIPTION,
                Definition_SHA512 = SecuredSql(sql),
                Parameters = queryParameters,
                QueryGroup = new QueryGroup { Name = QueryGroup.INSTANT, Description = QueryGroup.INSTANT }
            };
        }

        /// <summary>
        /// Regex.Replace calls this once per placeholder match; DebuggerStepThrough makes the
        /// debugger step over it.
        /// </summary>
        [DebuggerStepThrough]
        private static string ReplacePlaceHolderWithQuery(Match match)
        {
            if (!match.Success)
                return String.Empty;

            // Strip the outer braces, so '{{Sales:[@From]->[@Start]}}' becomes
            // 'Sales:[@From]->[@Start]'.
            var innerMatch = match.Value.Replace("{{", string.Empty).Replace("}}", string.Empty).Trim();
            if (String.IsNullOrWhiteSpace(innerMatch))
                throw new ArgumentException("The instruction '" + match.Value + "' could not be resolved");

            // The linkage name is the text before the first ':'; more than one ':', which a braced
            // expression may contain, throws ArgumentOutOfRangeException.
            var parts = innerMatch.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);

            var queryLinkageName = parts.First().Trim();
            var proposedParameters = string.Empty;
            if (parts.Length == 2)
            {
                proposedParameters = parts[1].Trim();
            }
            else if (parts.Length > 1 && parts.Length != 2)
            {
                throw new ArgumentOutOfRangeException("The instruction '" + match.Value + "' is invalid or contains more parameters than expected");
            }

            // An unregistered name throws with a two-line message naming the missing linkage and
            // the placeholder.
            if (!associatedQueries.ContainsKey(queryLinkageName))
            {
                var builder = new StringBuilder();
                builder.AppendLine("The query linkage name is not found or missing: '" + queryLinkageName + "'");
                builder.AppendLine("The instruction '" + match.Value + "' could not be resolved");
                throw new ArgumentException(builder.ToString());
            }

            // Reading the linked query's Sql expands its own placeholders when its
            // HasAssociatedQuery is set, so links can nest.
            var sql = associatedQueries[queryLinkageName].Sql;
            // The linked SQL may carry one leading PARAMETERS header, which is dropped; any other
            // two-piece text, or three or more pieces, throws. A trailing ';' alone is accepted
            // because empty pieces are removed.
            parts = sql.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2)
            {
                if (parts[0].StartsWith("PARAMETERS", StringComparison.InvariantCultureIgnoreCase))
                {
                    sql = parts[1].Trim();
                }
                else
                {
                    throw new ArgumentException("The query is either not written properly or contains extra ';'");
                }
            }
            else if (parts.Length == 1)
            {
                sql = parts[0].Trim();
            }
            else
            {
                throw new ArgumentException("The query is either not written properly or contains extra ';'");
            }

            if (String.IsNullOrWhiteSpace(proposedParameters))
            {
                return "(" + sql + ")";
            }

            // Example: linked 'PARAMETERS [@From] DateTime; SELECT * FROM S WHERE D >= [@From]'
            // with mapping [@From]->[@Start] yields '(SELECT * FROM S WHERE D >= [@Start])'; the
            // parentheses let it stand where a subquery is expected.
            sql = RefactorQueryParameters(sql, proposedParameters, queryLinkageName);
            return "(" + sql + ")";
        }

        private static string RefactorQueryParameters(string sql, string proposedParameters, string queryName)
        {
            var proposedParamMatches = parameterRegex.Matches(proposedParameters);
            if (proposedParamMatches.Count == 0)
                return sql;

            var internalParamsUsedDraft = new Dictionary<string, string>();
            foreach (var paramElement in proposedParamMatches)
            {
                // A mapping that does not split into exactly two pieces on '->' is skipped.
                var paramParts = ((Match)paramElement).Value.Trim().Split(new string[] { "->" }, StringSplitOptions.RemoveEmptyEntries);

                if (paramParts.Length != 2)
                    continue;

                var internalParamName = paramParts[0].Trim();
                if (String.IsNullOrWhiteSpace(internalParamName))
                    continue;

                var reformattedProposedParamName = paramParts[1].Trim();
                // A braced target is inserted as a literal expression, so [@Limit]->{100} puts 100
                // wherever [@Limit] appeared.
                if (reformattedProposedParamName.StartsWith("{"))
                {
                    reformattedProposedParamName = reformattedProposedParamName.Replace("{", string.Empty);
                    reformattedProposedParamName = reformattedProposedParamName.Replace("}", string.Empty);
                    reformattedProposedParamName = reformattedProposedParamName.Trim();

                    var guid = System.Guid.NewGuid().ToString();
                    internalParamsUsedDraft[guid] = reformattedProposedParamName;
                    // This is plain string replacement, so every occurrence changes, including
                    // inside literals; the closing bracket keeps [@From] from matching inside
                    // [@FromDate].
                    sql = sql.Replace(internalParamName, guid);
                }
                else if (reformattedProposedParamName.StartsWith("[") && !String.IsNullOrWhiteSpace(reformattedProposedParamName))
                {
                    var guid = System.Guid.NewGuid().ToString();
                    internalParamsUsedDraft[guid] = reformattedProposedParamName;
                    sql = sql.Replace(internalParamName, guid);
                }
            }

            // Second pass: the GUID strings cannot occur in the SQL otherwise, so only the marked
            // spots receive their targets.
            if (internalParamsUsedDraft.Count > 0)
            {
                foreach (var usedParamPair in internalParamsUsedDraft)
                {
                    var key = usedParamPair.Key;
                    var value = usedParamPair.Value;
                    sql = sql.Replace(key, value);
                }
            }

            return sql;
        }

        /// <summary>
        /// Each step rewrites the output of the one before, so the order of the substitutions below
        /// matters.
        /// </summary>
        public static string GetCompatibleSqlServerQuery(string sql)
        {
            sql = ReplacePlaceHolderWithQuery(sql);

            var compatibleSql = sql;
            var parts = sql.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            // With more than one ';' piece, pieces starting exactly with PARAMETERS, with no
            // leading whitespace, are dropped and the rest are joined with no separator.
            if (parts.Length > 1)
            {
                var builder = new StringBuilder();
                foreach (var part in parts)
                {
                    if (!part.StartsWith("PARAMETERS", StringComparison.InvariantCultureIgnoreCase))
                    {
                        builder.Append(part);
                    }
                }
                compatibleSql = builder.ToString();
            }

            // The two fixed first-of-month forms are rewritten before the generic DateSerial rule
            // below would claim them; both produce @EndDate without brackets.
            compatibleSql = compatibleSql.Replace("DateSerial(Year(@EndDate), Month(@EndDate), 1)", "DATEADD(DAY,1,  EOMONTH(@EndDate, -1))");
            compatibleSql = compatibleSql.Replace("DateSerial(Year([@EndDate]), Month([@EndDate]), 1)", "DATEADD(DAY,1,  EOMONTH(@EndDate, -1))");
            // Both spellings pass through a shared marker before becoming dbo.DateSerial(;
            // String.Replace is case-sensitive, so other spellings such as DATESERIAL( stay
            // unchanged.
            compatibleSql = compatibleSql.Replace("DateSerial(", "customfunction");
            compatibleSql = compatibleSql.Replace("Dateserial(", "customfunction");
            compatibleSql = compatibleSql.Replace("customfunction", "dbo.DateSerial(");
            // Weekday(x) becomes DATEPART(dw,x).
            compatibleSql = compatibleSql.Replace("Weekday(", "DATEPART(dw,");

            // [@x] becomes @x; double quotes then turn into single quotes before the function
            // patterns run, so those patterns only see single quotes.
            compatibleSql = parameterMatchRegex.Replace(compatibleSql, RemoveParameterSquareBrackets);
            compatibleSql = compatibleSql.Replace("\"", "'");
            // NOW() and DATE() become GETDATE().
            compatibleSql = nowDateFunctionMatchRegex.Replace(compatibleSql, "GETDATE()");
            // DATEVALUE(x), ISNULL(x) and VAL(x) become CAST(x AS DATETIME), (x IS NULL) and
            // CAST(x AS REAL).
            compatibleSql = dateValueFunctionMatchRegex.Replace(compatibleSql, new MatchEvaluator(ReplaceDateValueFunction));
            compatibleSql = isNullFunctionMatchRegex.Replace(compatibleSql, new MatchEvaluator(ReplaceIsNullFunction));
            compatibleSql = valFunctionMatchRegex.Replace(compatibleSql, new MatchEvaluator(ReplaceValFunction));
            // Unquote the interval, so DATEDIFF('d', a, b) becomes DATEDIFF(d, a, b).
            compatibleSql = dateAddDiffFunctionMatchRegex.Replace(compatibleSql, new MatchEvaluator(RemoveSingleOrDoubleQuotesInDatePartOfDateAddDiffFunction));
            return compatibleSql;
        }

        private static string RemoveParameterSquareBrackets(Match match)
        {
            if (!match.Success)
                return string.Empty;

            return match.Value.Replace("[", string.Empty).Replace("]", string.Empty).Trim();
        }

        private static string ReplaceDateValueFunction(Match match)
        {
            if (!match.Success)
                return string.Empty;

            var startIndex = "DATEVALUE".Length + 1;
            var length = match.Value.Length - startIndex - 1;
            var replaceOutput = match.Value.Substring(startIndex, length);
            replaceOutput = "CAST(" + replaceOutput + " AS DATETIME)";
            return replaceOutput;
        }

        /// <summary>
        /// Same slicing with a 7-character prefix: 'ISNULL(x)', 9 characters long, keeps 9 - 7 - 1
        /// = 1 character and returns '(x IS NULL)'.
        /// </summary>
        private static string ReplaceIsNullFunction(Match match)
        {
            if (!match.Success)
                return string.Empty;

            var startIndex = "ISNULL".Length + 1;
            var length = match.Value.Length - startIndex - 1;
            var replaceOutput = match.Value.Substring(startIndex, length);
            replaceOutput = "(" + replaceOutput + " IS NULL)";
            return replaceOutput;
        }

        private static string ReplaceValFunction(Match match)
        {
            if (!match.Success)
                return string.Empty;

            var startIndex = "VAL".Length + 1;
            var length = match.Value.Length - startIndex - 1;
            var replaceOutput = match.Value.Substring(startIndex, length);
            replaceOutput = "CAST(" + replaceOutput + " AS REAL)";
            return replaceOutput;
        }

        /// <summary>
        /// Removes every quote in the matched span, which ends at the comma after the interval, so
        /// later arguments keep their quotes.
        /// </summary>
        private static string RemoveSingleOrDoubleQuotesInDatePartOfDateAddDiffFunction(Match match)
        {
            if (!match.Success)
                return string.Empty;

            var output = match.Value.Replace("'", string.Empty).Replace("\"", string.Empty);
            return output;
        }

        #endregion
    }
}
