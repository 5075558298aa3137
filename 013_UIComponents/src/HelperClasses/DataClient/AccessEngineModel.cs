/*
 * Names two access engine choices.
 */
using System.Data.Common;
using System.Data.SqlClient;
using System.Dynamic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using Newtonsoft.Json;
using UIComponents.HelperClasses.DataClient;

using System.Management;

using System.Data.SqlTypes;
using System.Windows.Controls;
using System.Windows.Forms;
using LorlaZo.Models;
using UIComponents.HelperClasses.Migration;

namespace UIComponents.HelperClasses.DataClient
{
    /// <summary>
    /// The members start at 1, so an unset value (default 0) matches neither member.
    /// </summary>
    public enum AccessEngineModel
    {
        Internal = 1,
        External = 2
    }
}
