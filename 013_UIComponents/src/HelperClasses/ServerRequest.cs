/*
 * Wraps the HTTP calls a desktop client makes to a remote web application. Each typed method joins
 * the caller's server root with the path fragments below, sends the request, and reads the JSON
 * reply with Newtonsoft.Json. Most GETs go through GetRequest and most POSTs through Post, and
 * both end in SendHttpRequest. SendHttpRequest turns transport failures and HTTP error replies
 * into a RequestResponse unless throwException is set. DownloadDataset instead runs a WebClient
 * asynchronously and blocks on a shared ManualResetEvent until the completion handler stores the
 * bytes in static fields and releases it, so downloads must not overlap. CheckHashChanged is the
 * one method that uses HttpClient.
 */
using CoreComponents.Models;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using CoreComponents;
using Newtonsoft.Json;
using DataModels;
using DataModels.Models.Reporting;
using UIComponents.Models;
using System.Windows;
using UIComponents.HelperClasses;
using System.Linq;
using System.Web;
using DataModels.Models.Configurations;
using System.ComponentModel;
using System.Threading;
using System.Data;
using DataModels.Models.Users;
using DataModels.Models.Sync;
using DataModels.Models.Users.AspNetMembership;

namespace UIComponents.HelperClasses
{
    public static class ServerRequest
    {
        /// <summary>
        /// Read from configuration once, when the type is initialised. Static initialisers run in
        /// textual order, so this field must stay above the two fields that prefix it with a slash;
        /// otherwise they would see null and become just "/" and "/api".
        /// </summary>
        private static readonly string remoteAppName = GlobalConfigurations.Default.RemoteApplicationName;
        public static readonly string WEB_APPLICATION_NAME = "/" + remoteAppName;
        /// <summary>
        /// Example: an application name of "app" gives "/app" for the field above and "/app/api"
        /// here. Most request URLs are the server root followed by this prefix and one of the paths
        /// below.
        /// </summary>
        public static readonly string WEB_API_BASE_ADDRESS = "/" + remoteAppName + "/api";
        /// <summary>
        /// A fixed prefix that does not depend on the configured application name; only
        /// SendMonthlyDatas uses it.
        /// </summary>
        public const string CQI_WEB_API_BASE_ADDRESS = "/cqi-tools/api";
        #region Request Urls
        private const string QUERY_CATEGORIES_URL = "/queryCategories?withQueriesOnly=true";
        private const string QUERY_HASH_URL = "/Queries/GetQueryHash";
        private const string QUERY_COMPARE_HASH_URL = "/Queries/PostCheckHasQueryHashChanged";
        /// <summary>
        /// Ends with "identifier=" so that the caller can append the URL-encoded identifier
        /// directly.
        /// </summary>
        private const string QUERY_CATEGORIES_SECURED_URL = "/queryCategories?withQueriesOnly=true&identifier=";
        /// <summary>
        /// Filled with string.Format: {0} is the encoded identifier and {1} is the target platform,
        /// which is inserted as given.
        /// </summary>
        private const string PLATFORM_QUERY_CATEGORIES_SECURED_URL_TEMPLATE = "/queryCategories?withQueriesOnly=true&identifier={0}&target={1}";
        private const string MONTHLY_TREND_DATAS_URL = "/MonthlyTrendDatas";
        private const string ANALYTICS_UPDATES_URL = "/analyticsUpdates?identifier=";
        private const string DATASET_INFO_URL_TEMPLATE = "/dataset?identifier={0}&userIdentifier={1}";
        private const string DATASETS_INFO_URL_TEMPLATE = "/datasets?userIdentifier={0}";
        /// <summary>
        /// Both the upload and download templates are public, so code outside this class can build
        /// dataset URLs with the same placeholders.
        /// </summary>
        public const string DATASET_UPLOAD_URL_TEMPLATE = "/uploadDataset?identifier={0}&userIdentifier={1}&originalFileHash={2}&zippedFileHash={3}";
        public const string DATASET_DOWNLOAD_URL_TEMPLATE = "/downloadDataset?identifier={0}&userIdentifier={1}";
        private const string USER_INFO_URL = "/user?identifier=";
        private const string RUN_QUERY_URL = "/runQuery";
        private const string FACILITY_MODE_CONFIGURATION_URL = "/FacilityModeConfigurations";
        public const string GET_UPDATE_INFO_URL = "/Resources/GetUpdateInfo";
        private const string GET_LATEST_TELBEZO2_VERSION_URL = "/Resources/GetLatestTELBEZO2Version";
        private const string GET_LATEST_ANALYTICS_VERSION_URL = "/Resources/GetLatestAnalyticsVersion";
        #endregion
        #region Request Methods
        private const string APPLICATION_JSON = "application/json";
        private const string HTTP_GET = "GET";
        private const string HTTP_POST = "POST";
        #endregion
        #region Constants
        /// <summary>
        /// 100,000 ms is 100 seconds, the same as HttpWebRequest's own default timeout.
        /// </summary>
        private const int DEFAULT_REQUEST_TIMEOUT_MILLISECONDS = 100_000;
        /// <summary>
        /// 3,600,000 ms is one hour; the export-for-analysis requests use this longer limit.
        /// </summary>
        private const int DEFAULT_EXPORT_FOR_ANALYSIS_REQUEST_TIMEOUT_MILLISECONDS = 3_600_000;
        /// <summary>
        /// Sent as the ContentType query-string value of the export request, not as an HTTP header.
        /// </summary>
        private const string DEFAULT_EXPORT_FOR_ANALYSIS_CONTENT_TYPE = "application/mssql-db";
        #endregion

        /// <summary>
        /// Unlike the other URL builders, this one takes its base address from configuration for
        /// the given ip and does not use the server-root prefixes above.
        /// </summary>
        public static string GetExportForAnalysisUrl(string ip)
        {
         return GlobalConfigurations.Default.GetTELBEZO2_Web_Api_Address(ip) + "/ExportForAnalysis";
        }
        
        public static List<QueryCategory> GetQueryCategories(string remoteServer, string identifier, string targetPlatform)
        {
            // Example: an identifier "a b" becomes "a+b", giving remoteServer +
            // "/app/api/queryCategories?withQueriesOnly=true&identifier=a+b&target=" followed by
            // the target platform.
            var identifierEncode = HttpUtility.UrlEncode(identifier);
            var requestFullUrl = string.Format(PLATFORM_QUERY_CATEGORIES_SECURED_URL_TEMPLATE, identifierEncode, targetPlatform);
            var url = remoteServer + WEB_API_BASE_ADDRESS + requestFullUrl;
            // throwException is true, so a failed request throws instead of returning a body; an
            // empty body becomes null for the caller.
            var json = GetRequest(url, true, ServerRequest.APPLICATION_JSON);

            if (string.IsNullOrWhiteSpace(json)) return null;

            var categories = JsonConvert.DeserializeObject<List<QueryCategory>>(json);
            return categories;
        }

        public static List<RoutineTask> GetRoutineTasks(string remoteServer, string hfrCode)
        {

            // This path sits directly under "/api" on the server root, not under
            // WEB_API_BASE_ADDRESS.
            var remoteEndpoint = "/api/RoutineTasks/GetRoutineTasksGeneric";
            var url = remoteServer + remoteEndpoint;
            var requestJson = GetRequest(url, true, ServerRequest.APPLICATION_JSON);

            if (string.IsNullOrWhiteSpace(requestJson)) return null;

            var routines = JsonConvert.DeserializeObject<List<RoutineTask>>(requestJson);
            // This returns null when the query response is empty; that is taken as no queries, so
            // the tasks come back with empty query lists.
            var queries = GetRoutineTaskQueries(remoteServer, hfrCode) ?? new List<RoutineTaskQuery>();

            // The queries are fetched once and split by RoutineTaskId. Example: queries with ids
            // 1, 1 and 2 against tasks with ids 1 and 3 give task 1 two queries and task 3 an
            // empty list.
            foreach (var routine in routines)
            {
                routine.RoutineTaskQueries = queries.Where(a => a.RoutineTaskId == routine.Id).ToList();
            }

            return routines;
        }

        public static List<RoutineTaskQuery> GetRoutineTaskQueries(string remoteServer, string hfrCode)
        {

            // hfrCode is appended as given, without URL encoding.
            var remoteEndpoint = "/api/RoutineTasks/GetRoutineTaskQueriesGeneric" + "?hfrCode=" + hfrCode;
            var url = remoteServer + remoteEndpoint;
            var json = GetRequest(url, true, ServerRequest.APPLICATION_JSON);

            if (string.IsNullOrWhiteSpace(json)) return null;

            var routines = JsonConvert.DeserializeObject<List<RoutineTaskQuery>>(json);
            return routines;
        }

        public static string GetQueryHash(string remoteServer)
        {
            var remoteEndpoint = ServerRequest.QUERY_HASH_URL;
            var url = remoteServer + ServerRequest.WEB_API_BASE_ADDRESS + remoteEndpoint;
            var json = GetRequest(url, true, ServerRequest.APPLICATION_JSON);

            if (string.IsNullOrWhiteSpace(json)) return null;

            // The reply is a JSON object whose Hash property is returned.
            var hash = JsonConvert.DeserializeObject<QueryHash>(json).Hash;
            return hash;
        }

        /// <summary>
        /// Posts the client's hash and returns the server's true/false verdict. Any non-success
        /// status counts as changed, so callers treat an unreachable or failing check as needing a
        /// refresh.
        /// </summary>
        public static bool CheckHashChanged(string remoteServer, string clientHash)
        {
            var remoteEndpoint = ServerRequest.QUERY_COMPARE_HASH_URL;
            // The path has no format placeholders, so string.Format returns it unchanged.
            var relativeRemoteUrl = string.Format(ServerRequest.WEB_API_BASE_ADDRESS + remoteEndpoint, clientHash);
            var httpClient = new HttpClient()
            {
                BaseAddress = new Uri(remoteServer)
            };
            var request = new HttpRequestMessage(HttpMethod.Post, relativeRemoteUrl);
            request.Content = new StringContent(JsonConvert.SerializeObject(new QueryHash { Hash = clientHash }), Encoding.UTF8, ServerRequest.APPLICATION_JSON);
            // Blocking on Result makes the call synchronous; a transport failure surfaces as an
            // AggregateException from the Task.
            var response = httpClient.SendAsync(request).Result;
            if (response.IsSuccessStatusCode)
            {
                // The body must be a bare boolean such as "true" or "false"; anything else makes
                // bool.Parse throw.
                var hashChanged = bool.Parse(response.Content.ReadAsStringAsync().Result);
                return hashChanged;
            }
            else
            {
                return true; 
            }
        }

        public static List<MinifiedHFRFacility> GetFacilities(string remoteServer)
        {
            var remoteEndpoint = "/Resources/GetFacilityList";
            // Unlike most endpoints, this one lives under the application root and not under its
            // api prefix.
            var url = remoteServer + WEB_APPLICATION_NAME + remoteEndpoint;
            var json = GetRequest(url, true, ServerRequest.APPLICATION_JSON);

            if (string.IsNullOrWhiteSpace(json)) return null;

            var facilities = JsonConvert.DeserializeObject<List<MinifiedHFRFacility>>(json);
            return facilities;
        }

        public static UpdateStatus GetAnalyticsUpdates(string remoteServer, string identifier)
        {
            var encodedIdentifier =  HttpUtility.UrlEncode(identifier);
            var url = remoteServer + WEB_API_BASE_ADDRESS + ANALYTICS_UPDATES_URL + encodedIdentifier;
            var json = GetRequest(url, true, ServerRequest.APPLICATION_JSON);

            if (string.IsNullOrWhiteSpace(json)) return null;

            var updateStatus = JsonConvert.DeserializeObject<UpdateStatus>(json);
            // A reply carrying this exact message is treated as a server-side failure and reported
            // as null, the same as an empty reply.
            if (updateStatus.Message == "An error has occurred.") return null;
            return updateStatus;
        }

        public static DataModels.Models.Configurations.FacilityModeConfiguration SendFacilityModeConfiguration(string remoteServer,  DataModels.Models.Configurations.FacilityModeConfiguration facilityModeConfiguration)
        {
            var strClientIdentification = JsonConvert.SerializeObject(facilityModeConfiguration);
            var data = Encoding.UTF8.GetBytes(strClientIdentification);
            var url = remoteServer + WEB_API_BASE_ADDRESS + FACILITY_MODE_CONFIGURATION_URL;

            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            req.Method = HTTP_POST;
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.Accept = ServerRequest.APPLICATION_JSON;
            req.ContentType = ServerRequest.APPLICATION_JSON;

            // This write only decides whether to continue. The configuration actually sent and
            // deserialized below comes from a separate Post of the same UTF-8 bytes.
            var status = WriteRequestData(req, data, false, out Exception ex);

            //Send the request
            if (status)
            {
                // throwException is true, so an HTTP failure throws out of this method instead of
                // returning an error response to deserialize.
                var response = Post(url, data, ServerRequest.APPLICATION_JSON, null, true);
                var responseResult = Tuple.Create(response.StatusCode, response.Body);
                strClientIdentification = responseResult.Item2;

                var res = JsonConvert.DeserializeObject<DataModels.Models.Configurations.FacilityModeConfiguration>(strClientIdentification);
                return res;
            }
            else
            {
                return null;
            }
        }

        public static ApplicationSetting GetLatestTELBEZO2Version(string remoteServer)
        {
            // Both version lookups share GetSetting and differ only in the resource path.
            ApplicationSetting settingValue = GetSetting(remoteServer, GET_LATEST_TELBEZO2_VERSION_URL);
            return settingValue;
        }

        public static ApplicationSetting GetLatestAnalyticsVersion(string remoteServer)
        {
            ApplicationSetting settingValue = GetSetting(remoteServer, GET_LATEST_ANALYTICS_VERSION_URL);
            return settingValue;
        }

        private static ApplicationSetting GetSetting(string remoteServer, string settingResourceUrl)
        {
            // Settings are resolved under the application root, not its api prefix.
            var url = remoteServer + WEB_APPLICATION_NAME + settingResourceUrl;
            var fileType = FileType.JSONFormat;

            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            req.Method = HTTP_GET;
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.Accept = fileType.MimeType;
            req.ContentType = fileType.MimeType;

            // The reply is fetched by GetRequest with throwException true, so a failed request
            // throws before the JSON is deserialized.
            var strApplicationSetting = GetRequest(url, true, fileType.MimeType);
            var result = JsonConvert.DeserializeObject<ApplicationSetting>(strApplicationSetting);

            return result;
        }

        public static UploadedDataset GetRemoteDataset(string remoteServer, string identifier, string userIdentifier)
        {
            var identifierEncoded = HttpUtility.UrlEncode(identifier);
            var userIdentifierEncoded = HttpUtility.UrlEncode(userIdentifier);
            var remoteEndpoint = string.Format(DATASET_INFO_URL_TEMPLATE, identifierEncoded, userIdentifierEncoded);
            var url = remoteServer + WEB_API_BASE_ADDRESS + remoteEndpoint;
            // Any failure, network or deserialization, is swallowed and reported as null.
            // GetRemoteDatasets below does not catch, so its errors reach the caller.
            try
            {
                var remoteDatasetJson = GetRequest(url, true, ServerRequest.APPLICATION_JSON);

                if (string.IsNullOrWhiteSpace(remoteDatasetJson)) return null;

                var result = JsonConvert.DeserializeObject<UploadedDataset>(remoteDatasetJson);

                return result;
            }
            catch
            {
                return null;
            }

        }

        public static List<UploadedDataset> GetRemoteDatasets(string remoteServer, string userIdentifier)
        {
            var userIdentifierEncoded = HttpUtility.UrlEncode(userIdentifier);
            var remoteEndpoint = string.Format(DATASETS_INFO_URL_TEMPLATE, userIdentifierEncoded);
            var url = remoteServer + WEB_API_BASE_ADDRESS + remoteEndpoint;
            var remoteDatasetsJson = GetRequest(url, true, ServerRequest.APPLICATION_JSON);

            if (string.IsNullOrWhiteSpace(remoteDatasetsJson)) return null;

            var result = JsonConvert.DeserializeObject<List<UploadedDataset>>(remoteDatasetsJson);

            return result;
        }


        public static bool SendMonthlyDatas(string remoteServer, FacilityMonitoredIndicatorValue datum)
        {
            //Convert the datum to JSON
            var setting = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            // With NullValueHandling.Ignore, properties that are null are left out of the JSON
            // instead of being sent as null.
            var strData = JsonConvert.SerializeObject(datum, setting);
            // Encoding.Unicode produces UTF-16 bytes, unlike the UTF-8 bodies built elsewhere in
            // this class.
            var data = System.Text.Encoding.Unicode.GetBytes(strData.ToCharArray());

            var url = remoteServer + ServerRequest.CQI_WEB_API_BASE_ADDRESS + MONTHLY_TREND_DATAS_URL;
            // throwException defaults to false, so a failed post yields a status code other than
            // 200/201, or none at all, and the method returns false instead of throwing.
            var response = Post(url, data, ServerRequest.APPLICATION_JSON);

            var responseResult = Tuple.Create(response.StatusCode, response.Body);
            var status1 = responseResult.Item1;
            return status1 == HttpStatusCode.OK || status1 == HttpStatusCode.Created;
        }

        #region Private Methods
        /// <summary>
        /// Returns only the response body. With throwException false, an error reply's body, or the
        /// exception details written by SendHttpRequest, comes back as if it were a normal result.
        /// </summary>
        public static string GetRequest(string url, bool throwException, string accept = null)
        {
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            req.Method = HTTP_GET;
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            if (!string.IsNullOrWhiteSpace(accept)) req.Accept = accept;

            // Accept is set only when a value is given; otherwise the request carries no Accept
            // header.
            var requestResponse = SendHttpRequest(req, throwException);
            return requestResponse.Body;
        }

        /// <summary>
        /// Returns the raw response bytes. Unlike GetRequest, it sets no Accept header and no
        /// automatic decompression, and the HTTP method can be overridden.
        /// </summary>
        public static byte[] FileDownloadRequest(string url, bool throwException, string method = HTTP_GET)
        {
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            req.Method = method;

            var requestResponse = SendHttpRequest(req, throwException);
            return requestResponse.Contents;
        }

        public static DataModels.Models.Users.AspNetMembership.User GetUser(string remoteServer, string identifier)
        {
            var identifierEncode = HttpUtility.UrlEncode(identifier);
            var url = remoteServer + WEB_API_BASE_ADDRESS + USER_INFO_URL + identifierEncode;
            var strUser = GetRequest(url, true, APPLICATION_JSON);
            // Only null is checked here, not an empty or whitespace body.
            if (strUser == null) return null;
            var user = JsonConvert.DeserializeObject<DataModels.Models.Users.AspNetMembership.User>(strUser);
            return user;
        }

        public static DataTable RunQuery(string remoteServer, string identifier)
        {
            var url = remoteServer + WEB_API_BASE_ADDRESS + RUN_QUERY_URL;
            // The identifier is posted as a JSON string literal. Example: abc is sent as "abc",
            // with the quotes.
            var json = JsonConvert.SerializeObject(identifier);
            var data = System.Text.Encoding.UTF8.GetBytes(json);
            var response = Post(url, data, ServerRequest.APPLICATION_JSON, null, false);
            var responseResult = Tuple.Create(response.StatusCode, response.Body);
            var status1 = responseResult.Item1;
            var result = responseResult.Item2;

            if (status1.HasValue && status1 == HttpStatusCode.OK)
            {
                // A successful reply is a JSON string that wraps the serialized table, so it is
                // unwrapped to a plain string first and then passed to
                // DataTransformation.Deserialize.
                var resultSerialized = JsonConvert.DeserializeObject<string>(result);

                var data_table = DataTransformation.Deserialize(resultSerialized);

                return data_table;
            }
            else
            {
                // Error replies always end in an exception: a generic one for an empty body, the
                // server's ExceptionMessage when the body is JSON carrying one, or else the raw
                // body text.
                if (string.IsNullOrWhiteSpace(result)) throw new Exception("Operation could not be completed");
                string exceptionMessage = string.Empty;
                try
                {
                    // Parsing failures and missing or non-object members all fall into the empty
                    // catch, which leaves exceptionMessage empty so that the raw body is used.
                    dynamic serverResponse = JsonConvert.DeserializeObject(result);
                    exceptionMessage = serverResponse.ExceptionMessage;
                }
                catch 
                {
                }

                if (string.IsNullOrWhiteSpace(exceptionMessage)) throw new Exception(result);
                throw new Exception(exceptionMessage);
            }
        }

        public static RequestResponse GetExportForAnalysisDatabase(string token, string facilityId, string url, string applicationKey, string existingDatabase, string contentType = DEFAULT_EXPORT_FOR_ANALYSIS_CONTENT_TYPE, int timeout = DEFAULT_EXPORT_FOR_ANALYSIS_REQUEST_TIMEOUT_MILLISECONDS)
        {
            StringBuilder requestStringBuilder = new StringBuilder();
            requestStringBuilder.Append(url);
            if (url.Contains("?")) requestStringBuilder.Append("&");
            else requestStringBuilder.Append("?");
            var queryForAnalysisRequestQueryString = string.Format("APIKey={0}&Token={1}&FacilityId={2}&CurrentConnectedDatabase={3}&ContentType={4}",
                applicationKey, token, facilityId, existingDatabase, contentType);
            requestStringBuilder.Append(queryForAnalysisRequestQueryString);
            var queryForAnalysisRequestUrl = requestStringBuilder.ToString();


            // Errors are not thrown; the caller inspects the returned response's Status and
            // StatusCode.
            var requestResult = Get(queryForAnalysisRequestUrl, false, timeout);
            if (requestResult == null) return null;
            return requestResult;
        }

        public static RequestResponse Get(string url, bool throwException = false, int timeout = DEFAULT_REQUEST_TIMEOUT_MILLISECONDS)
        {
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            req.Method = HTTP_GET;
            // Get is the only request builder here that sets a timeout; the others keep
            // HttpWebRequest's default.
            req.Timeout = timeout;

            var requestResponse = SendHttpRequest(req, throwException);
            return requestResponse;
        }

        /// <summary>
        /// Writes the body onto the request stream and reports success through the return value,
        /// with the exception in error. When throwException is true, failures are thrown instead.
        /// </summary>
        private static bool WriteRequestData(HttpWebRequest httpRequest, byte[] data, bool throwException, out Exception error)
        {
            //Ensure that http request object is not null
            if (httpRequest == null)
            {
                error = new ArgumentNullException("HttpWebRequest object is null");
                if (throwException) throw error;
                return false;
            }

            //Some methods dont accept body, so if body is null or empty we are done here
            if (data == null || data.Length == 0)
            {
                error = null;
                return true;
            }

            //Send the request
            Stream req = null;
            try
            {
                req = httpRequest.GetRequestStream();
                req.Write(data, 0, data.Length);
                error = null;
                return true;
            }
            catch (Exception ex)
            {
                error = ex;
                if (throwException) throw;
                else return false;
            }
            finally
            {
                // Closing the stream in every case finishes the body before the response is
                // requested.
                if (req != null) req.Close();
            }
        }

        /// <summary>
        /// Builds and sends a POST. When writing the body fails without throwing, it returns a
        /// response marked SendFailure that has no StatusCode.
        /// </summary>
        public static RequestResponse Post(string url, byte[] data, string contentType, string accept = null, bool throwException = false, Dictionary<string, string> headers = null)
        {
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            req.Method = HTTP_POST;
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            if (!string.IsNullOrWhiteSpace(accept)) req.Accept = accept;
            if (!string.IsNullOrWhiteSpace(contentType)) req.ContentType = contentType;

            if (headers != null && headers.Count > 0)
            {
                foreach (var header in headers)
                {
                    // HttpWebRequest rejects User-Agent through its Headers collection, so that
                    // one header has to be set through the UserAgent property.
                    if (header.Key == "User-Agent")
                        req.UserAgent = header.Value;
                    else
                        req.Headers[header.Key] = header.Value;
                }
            }

            var status = WriteRequestData(req, data, throwException, out Exception ex);

            //Send the request
            if (status)
            {
                var requestResponse = SendHttpRequest(req, throwException);
                return requestResponse;
            }
            else
            {
                return new RequestResponse
                {
                    Error = ex,
                    Status = WebExceptionStatus.SendFailure,
                    StatusMessage = ex?.Message
                };
            }
        }

        /// <summary>
        /// Convenience overload that sends the string as UTF-8 and defaults the content type to
        /// JSON.
        /// </summary>
        public static RequestResponse Post(string url, string data, string contentType = ServerRequest.APPLICATION_JSON, string accept = null, bool throwException = false, Dictionary<string, string> headers = null)
        {
            var bytes = Encoding.UTF8.GetBytes(data);
            return Post(url, bytes, contentType, accept, throwException, headers);
        }

        /// <summary>
        /// Never returns null. Status starts as Success and is overwritten by any exception, and
        /// the finally block copies the HTTP status, description and body from whatever response
        /// exists.
        /// </summary>
        public static RequestResponse SendHttpRequest(HttpWebRequest httpRequest, bool throwException)
        {
            var result = new RequestResponse { Status = WebExceptionStatus.Success };
            HttpWebResponse http_response = null;
            // With throwException false this starts true, so an error reply such as a 404 still
            // has its status and body read in finally. With throwException true it only becomes
            // true after GetResponse succeeds, so the rethrow skips reading.
            var requestSent = !throwException;
            var sentTime = DateTime.Now;
            try
            {
                http_response = httpRequest.GetResponse() as HttpWebResponse;
                requestSent = true;
            }
            catch (WebException webEx)
            {
                result.Status = webEx.Status;
                result.StatusMessage = webEx.Message;
                result.Error = webEx;
                // An HTTP error status arrives as a WebException that still carries the response.
                // Without one, for example on a DNS or connection failure, the exception details
                // become the Contents instead.
                http_response = webEx.Response as HttpWebResponse;
                if (http_response == null)
                {
                    var exceptionDetails = GenericTools.ExceptionDetails(webEx, true);
                    result.Contents = Encoding.UTF8.GetBytes(exceptionDetails);
                }

                if (throwException) throw;
            }
            catch (Exception ex)
            {
                result.Status = WebExceptionStatus.UnknownError;
                result.StatusMessage = ex.Message;
                result.Error = ex;
                var exceptionDetails = GenericTools.ExceptionDetails(ex, true);
                result.Contents = Encoding.UTF8.GetBytes(exceptionDetails);
                if (throwException) throw;
            }
            finally
            {
                if (http_response != null)
                {
                    if (requestSent)
                    {
                        result.StatusCode = http_response.StatusCode;
                        result.StatusCodeDescription = http_response.StatusDescription;
                        // A 204 reply has no body to read, so Contents keeps whatever was set
                        // earlier, possibly nothing.
                        if (http_response.StatusCode != HttpStatusCode.NoContent)
                        {
                            using (var responseStream = http_response.GetResponseStream())
                            {
                                using (var MemmoryStream = new MemoryStream())
                                {
                                    responseStream.CopyTo(MemmoryStream);
                                    result.ContentType = http_response.ContentType;
                                    result.Contents = MemmoryStream.ToArray();
                                }
                            }
                        }

                        // Timing is recorded only for successful requests; it covers the span from
                        // just before GetResponse until the body has been read.
                        if (result.Status == WebExceptionStatus.Success)
                        {
                            var serverResponseTime = DateTime.Now;
                            result.TimeTaken = serverResponseTime - sentTime;
                        }
                    }

                    http_response.Close(); //close the response
                    http_response.Dispose();
                }
            }



            return result;
        }


        /// <summary>
        /// Blocks the calling thread until the WebClient completion handler signals done. The
        /// result and flags live in static fields shared by every call, so only one download may
        /// run at a time. Returns null after any failure, once the handler has shown the error.
        /// </summary>
        public static byte[] DownloadDataset(string remoteServer, RemoteDataset remoteDataset, string userIdentifier, BackgroundWorker backgroundWorker = null)
        {
            // Stored statically so that the progress handler can report through this worker.
            ServerRequest.backgroundWorker = backgroundWorker;
            done = new ManualResetEvent(false);
            var encodedRemoteIdentifier = HttpUtility.UrlEncode(remoteDataset.RemoteIdentifier);
            var encodedUserIdentifier = HttpUtility.UrlEncode(userIdentifier);
            var baseUrl = remoteServer + ServerRequest.WEB_API_BASE_ADDRESS;
            var remoteEndpoint = string.Format(ServerRequest.DATASET_DOWNLOAD_URL_TEMPLATE, encodedRemoteIdentifier, encodedUserIdentifier);
            var url = baseUrl + remoteEndpoint;
            // Reset before starting so that an earlier successful download cannot leave this flag
            // true.
            ServerRequest.downloadOperationSuceeded = false;

            WebClient client = new WebClient();
            client.DownloadProgressChanged += WebClient_DownloadProgressChanged;
            client.DownloadDataCompleted += WebClient_DownloadDataCompleted;

            client.DownloadDataAsync(new Uri(url));

            // Each branch of the completion handler calls Set, which releases this wait.
            done.WaitOne();

            if (downloadOperationSuceeded)
                return downloadResults;
            else
                return null;
        }

        /// <summary>
        /// State shared between the blocking download or upload call and its WebClient event
        /// handlers.
        /// </summary>
        static ManualResetEvent done;
        static BackgroundWorker backgroundWorker = null;
        static byte[] uploadResults, downloadResults;
        static bool uploadOperationSuceeded, downloadOperationSuceeded;

        /// <summary>
        /// On success it stores the bytes and signals. On failure it shows a message box before
        /// signalling, with richer detail when the WebException carries an HTTP response.
        /// </summary>
        private static void WebClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                downloadResults = e.Result;
                downloadOperationSuceeded = true;
                done.Set();
            }
            else
            {
                downloadOperationSuceeded = false;
                var webException = e.Error as WebException;

                if (webException != null)
                {
                    var errorResponse = webException.Response as HttpWebResponse;
                    if (errorResponse != null)
                    {

                        var requestResponse = new RequestResponse
                        {
                            Status = webException.Status,
                            StatusMessage = webException.Message,
                            Error = webException,
                            StatusCode = errorResponse?.StatusCode,
                            StatusCodeDescription = errorResponse?.StatusDescription
                        };
                        // As in SendHttpRequest, a 204 reply is not read for a body.
                        if (errorResponse.StatusCode != HttpStatusCode.NoContent)
                        {
                            using (var responseStream = errorResponse.GetResponseStream())
                            {
                                using (var MemmoryStream = new MemoryStream())
                                {
                                    responseStream.CopyTo(MemmoryStream);
                                    requestResponse.Contents = MemmoryStream.ToArray();
                                    requestResponse.ContentType = errorResponse.ContentType;
                                }
                            }
                        }

                        errorResponse.Close(); //close the response
                        errorResponse.Dispose();
                        var errorMessage = new StringBuilder();
                        errorMessage.AppendLine(string.Format("Status: {0}", requestResponse.Status));
                        errorMessage.AppendLine(string.Format("Status Code: {0}", requestResponse.StatusCode));
                        errorMessage.AppendLine("Status Message: " + requestResponse.StatusMessage);
                        errorMessage.AppendLine("Status Description: " + requestResponse.StatusCodeDescription);
                        errorMessage.AppendLine();
                        errorMessage.AppendLine("More Information:");
                        dynamic serverResponse = null;
                        try
                        {
                            // The error body may be plain text; in that case the JsonException is
                            // swallowed and serverResponse stays null, so the raw body is shown.
                            serverResponse = JsonConvert.DeserializeObject(requestResponse.Body);
                        }
                        catch (JsonException)
                        {
                        }
                        if (serverResponse == null)
                            errorMessage.AppendLine(requestResponse.Body);
                        else
                        {
                            // These member names match the Message, ExceptionMessage and
                            // ExceptionType fields of a Web API error body. If all three are
                            // blank, the raw body is shown instead.
                            string msg = serverResponse.Message, ex_msg = serverResponse.ExceptionMessage, ex_type = serverResponse.ExceptionType;
                            if (string.IsNullOrWhiteSpace(msg) && string.IsNullOrWhiteSpace(ex_msg) && string.IsNullOrWhiteSpace(ex_type))
                            {
                                errorMessage.AppendLine(requestResponse.Body);
                            }
                            else
                            {
                                errorMessage.AppendLine("Message: " + msg);
                                errorMessage.AppendLine("Exception Message: " + ex_msg);
                                errorMessage.AppendLine("Exception Type: " + ex_type);
                            }
                        }
                        MessageBox.Show(errorMessage.ToString(), "Error during downloading dataset", MessageBoxButton.OK, MessageBoxImage.Error);
                        done.Set();
                        return;
                    }
                }

                // Reached for errors other than WebException, and for a WebException that has no
                // HTTP response.
                var errorMsg = GenericTools.ExceptionDetails(e.Error, false);

                MessageBox.Show(errorMsg, "Error during downloading dataset", MessageBoxButton.OK, MessageBoxImage.Error);
                done.Set();
            }
        }

        private static void WebClient_DownloadProgressChanged(Object sender, DownloadProgressChangedEventArgs e)
        {
            // Progress is reported only while the worker is running; the percentage is -1, and the
            // byte counts travel in the UploadProgressInfo user state.
            if (backgroundWorker != null && backgroundWorker.IsBusy)
            {
                var results = new UploadProgressInfo();
                results.BytesReceived = e.BytesReceived;
                results.TotalBytesToReceive = e.TotalBytesToReceive;
                backgroundWorker.ReportProgress(-1, results);
            }
        }

        /// <summary>
        /// Same signalling contract as the download handler, but a WebException is passed to the
        /// worker's progress report instead of a message box, and the handler waits half a second
        /// before releasing the waiter.
        /// </summary>
        private static void WebClient_UploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                uploadResults = e.Result;
                uploadOperationSuceeded = true;
                done.Set();
            }
            else
            {
                uploadOperationSuceeded = false;
                var webException = e.Error as WebException;
                if (webException != null)
                {
                    backgroundWorker.ReportProgress(-1, webException);
                    Thread.Sleep(500);
                    done.Set();
                    return;
                }

                var errorMsg = GenericTools.ExceptionDetails(e.Error, false);

                MessageBox.Show(errorMsg, "Error during uploading dataset", MessageBoxButton.OK, MessageBoxImage.Error);
                done.Set();
            }
        }

        /// <summary>
        /// Like the download progress handler, but it fills in the sent byte counts as well as the
        /// received ones.
        /// </summary>
        private static void WebClient_UploadProgressChanged(Object sender, UploadProgressChangedEventArgs e)
        {
            if (backgroundWorker != null && backgroundWorker.IsBusy)
            {
                var results = new UploadProgressInfo();
                results.BytesReceived = e.BytesReceived;
                results.BytesSent = e.BytesSent;
                results.TotalBytesToReceive = e.TotalBytesToReceive;
                results.TotalBytesToSend = e.TotalBytesToSend;
                backgroundWorker.ReportProgress(-1, results);
            }
        }



        /// <summary>
        /// With the error flag set to true, any call to this method is a compile-time error. It
        /// returns a null status code with the exception message when the body could not be
        /// written.
        /// </summary>
        [Obsolete("This method will be completely removed in the future versions", true)]
        public static Tuple<HttpStatusCode?, string> PostRequest(string url, byte[] data, string contentType, string accept = null, bool throwException = false)
        {
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            req.Method = HTTP_POST;
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            if (!string.IsNullOrWhiteSpace(accept)) req.Accept = accept;
            if (!string.IsNullOrWhiteSpace(contentType)) req.ContentType = contentType;

            var status = WriteRequestData(req, data, throwException, out Exception ex);

            //Send the request
            if (status)
            {
                var requestResponse = SendHttpRequest(req, throwException);
                return Tuple.Create(requestResponse.StatusCode, requestResponse.Body);
            }
            else
            {
                var message = ex?.Message;
                return Tuple.Create(default(HttpStatusCode?), message);
            }
        }

        /// <summary>
        /// Same as GetExportForAnalysisDatabase, but without the CurrentConnectedDatabase and
        /// ContentType query values; calls compile with a warning only.
        /// </summary>
        [Obsolete("This method will be completely removed in the future versions")]
        public static RequestResponse GetExportForAnalysis(string token, string facilityId, string url, string applicationKey, int timeout = DEFAULT_EXPORT_FOR_ANALYSIS_REQUEST_TIMEOUT_MILLISECONDS)
        {
            StringBuilder requestStringBuilder = new StringBuilder();
            requestStringBuilder.Append(url);
            if (url.Contains("?")) requestStringBuilder.Append("&");
            else requestStringBuilder.Append("?");
            var queryForAnalysisRequestQueryString = string.Format("APIKey={0}&Token={1}&FacilityId={2}",
                applicationKey, token, facilityId);
            requestStringBuilder.Append(queryForAnalysisRequestQueryString);
            var queryForAnalysisRequestUrl = requestStringBuilder.ToString();


            var requestResult = Get(queryForAnalysisRequestUrl, false, timeout);
            if (requestResult == null) return null;
            return requestResult;
        }

        /// <summary>
        /// The earlier form of GetQueryCategories, without a target platform in the query string.
        /// </summary>
        [Obsolete("This method will be completely removed in the future versions")]
        public static List<QueryCategory> GetQueryCategories(string remoteServer, string identifier)
        {
            var identifierEncode = HttpUtility.UrlEncode(identifier);
            var url = remoteServer + WEB_API_BASE_ADDRESS + QUERY_CATEGORIES_SECURED_URL + identifierEncode;
            var json = GetRequest(url, true, ServerRequest.APPLICATION_JSON);

            if (string.IsNullOrWhiteSpace(json)) return null;

            var categories = JsonConvert.DeserializeObject<List<QueryCategory>>(json);
            return categories;
        }
        #endregion
    }
}
