/*
 * Holds the fields of an export-for-analysis response: a message and how to display it, optional
 * script and callback values, a queued flag, an outcome code and an export connection string.
 */
using System;
using System.Web;
using System.Windows;
using UIComponents.HelperClasses;

namespace UIComponents.Components
{
    class ExportForAnalysisJsonResponse
    {
        /// <summary>
        /// Values for InfoCode: -1 for error, 0 for none and 1 for success.
        /// </summary>
        public const int INFO_CODE_ERROR = -1;
        public const int INFO_CODE_NONE = 0;
        public const int INFO_CODE_SUCCESS = 1;
        /// <summary>
        /// Content type strings kept alongside the codes; nothing in this class reads or sets them.
        /// </summary>
        public const String CONTENT_TYPE_ACCESS = "application/x-msaccess";
        public const String CONTENT_TYPE_XML = "text/xml";
        public const String CONTENT_TYPE_MSSQL_DB = "application/mssql-db";
        public const String CONTENT_TYPE_MSSQL_DB_EXT = "application/mssql-db-ext";

        public String Msg { get; set; }
        public int MsgType { get; set; }
        public int MsgStayInterval { get; set; }
        public Boolean IsExceptionMsg { get; set; }
        public string JSCallBackFn { get; set; }
        public string JSCallBackFnArgs { get; set; }
        public String AcceptButtonText { get; set; }
        public String RejectButtonText { get; set; }

        public String PreScript { get; set; }
        public String PostScript { get; set; }

        public Boolean IsQueued { get; set; }

        public int InfoCode { get; set; }

        public String ExportConnectionString { get; set; }
    }
}
