// Stand-in for the remote DAC server and TELBEZO2's web API, which this machine lacks: a console
// program on 127.0.0.1 that answers the calls the DAC service makes, from the files of its data
// folder (the README gives their layout) and from what it receives.
//   DacServer --data <folder> --port <n> [--dac-database <connection string>]
// With --dac-database, each upload also gets its Pending row in ReportSubmissions of the DAC database.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using DataModels.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DacServer
{
    internal static class Program
    {
        private static string dataFolder;
        private static string dacDatabase;

        private static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                options[args[i]] = args[i + 1];
            if (!options.TryGetValue("--data", out dataFolder) || !options.TryGetValue("--port", out string port))
            {
                Console.Error.WriteLine("Usage: DacServer --data <folder> --port <n> [--dac-database <connection string>]");
                return 2;
            }
            options.TryGetValue("--dac-database", out dacDatabase);

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"Listening on http://127.0.0.1:{port}/ with the data in {Path.GetFullPath(dataFolder)}");
            while (true)
            {
                var context = listener.GetContext();
                int status;
                string body = string.Empty;
                try
                {
                    status = Answer(context.Request, ref body);
                }
                catch (Exception ex)
                {
                    status = 500;
                    body = ex.Message;
                }
                Console.WriteLine($"{DateTime.Now:s} {context.Request.HttpMethod} {context.Request.Url.PathAndQuery} -> {status}");
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The DAC server's calls are matched on the end of the path, after the application name.
        /// </summary>
        private static int Answer(HttpListenerRequest request, ref string body)
        {
            string path = request.Url.AbsolutePath;
            if (path == "/")
                return 200; // the service's internet check
            if (path == "/api/ExportForAnalysis")
                return FacilityDatabase(request.QueryString["FacilityId"], request.QueryString["Token"], ref body);
            if (path.EndsWith("/api/Queries/GetQueryHash"))
                body = JsonConvert.SerializeObject(new { Hash = LibraryHash() });
            else if (path.EndsWith("/api/Queries/PostCheckHasQueryHashChanged"))
                body = ((string)JObject.Parse(new StreamReader(request.InputStream).ReadToEnd())["Hash"] != LibraryHash()).ToString().ToLowerInvariant();
            else if (path.EndsWith("/api/queryCategories"))
                body = QueryCategories(request.QueryString["withQueriesOnly"] == "true");
            else if (path.EndsWith("/Resources/CurrentTime"))
                body = DateTime.Now.ToString("s");
            else if (path.EndsWith("/api/RoutineTasks/GetRoutineTasksGeneric"))
                body = File.ReadAllText(Path.Combine(dataFolder, "RoutineTasks.json"));
            else if (path.EndsWith("/api/RoutineTasks/GetRoutineTaskQueriesGeneric"))
                body = RoutineTaskQueries(request.QueryString["hfrCode"]);
            else if (path.EndsWith("/Resources/QuickUploadGateWay"))
                StoreUpload(request);
            else
                return 404;
            return 200;
        }

        private static string LibraryFolder => Path.Combine(dataFolder, "Library");

        /// <summary>
        /// Changes with any change to the library's files: names and contents.
        /// </summary>
        private static string LibraryHash()
        {
            var files = Directory.GetFiles(LibraryFolder).OrderBy(f => f, StringComparer.Ordinal);
            return DataTransformation.Hash(string.Concat(files.Select(f => Path.GetFileName(f) + "\n" + File.ReadAllText(f) + "\n")));
        }

        /// <summary>
        /// The categories of Library/QueryCategories.json, each query with its Definition_SHA512:
        /// "ticks|SQL" of Library/{query Id}.sql, encrypted as the service decrypts it.
        /// </summary>
        private static string QueryCategories(bool withQueriesOnly)
        {
            var categories = JArray.Parse(File.ReadAllText(Path.Combine(LibraryFolder, "QueryCategories.json")));
            foreach (var query in categories.SelectMany(c => c["Queries"]))
                query["Definition_SHA512"] = DataTransformation.Encrypt(DateTime.Now.Ticks + "|" + File.ReadAllText(Path.Combine(LibraryFolder, query["Id"] + ".sql")));
            return new JArray(categories.Where(c => !withQueriesOnly || c["Queries"].Any())).ToString();
        }

        /// <summary>
        /// The queries every facility gets (RoutineTaskQueries.json) and those of this facility
        /// (RoutineTaskQueries/{hfrCode}.json); either file may be missing.
        /// </summary>
        private static string RoutineTaskQueries(string hfrCode)
        {
            var queries = new JArray();
            foreach (string file in new[] { Path.Combine(dataFolder, "RoutineTaskQueries.json"), Path.Combine(dataFolder, "RoutineTaskQueries", hfrCode + ".json") })
                if (File.Exists(file))
                    foreach (var query in JArray.Parse(File.ReadAllText(file)))
                        queries.Add(query);
            return queries.ToString();
        }

        /// <summary>
        /// TELBEZO2's answer: the name of the facility's database, for the facility's own token.
        /// </summary>
        private static int FacilityDatabase(string facilityHfr, string token, ref string body)
        {
            var facility = JArray.Parse(File.ReadAllText(Path.Combine(dataFolder, "Facilities.json"))).FirstOrDefault(f => (string)f["FacilityHFR"] == facilityHfr);
            if (facility == null)
                return 404;
            if ((string)facility["Token"] != token)
                return 401;
            body = (string)facility["Database"];
            return 200;
        }

        /// <summary>
        /// Keeps the report zip in Uploads and adds its Pending row for JalvaLin; a zip whose row
        /// could not be added is removed again, so the service's retry is the only copy.
        /// </summary>
        private static void StoreUpload(HttpListenerRequest request)
        {
            string hfrCode = request.QueryString["hfrCode"];
            string file = Path.Combine(Directory.CreateDirectory(Path.Combine(dataFolder, "Uploads")).FullName, $"{hfrCode}_{DateTime.Now:yyyyMMddHHmmssfff}.zip");
            using (var stream = File.Create(file))
                request.InputStream.CopyTo(stream);
            if (dacDatabase == null)
                return;
            try
            {
                using (var connection = new SqlConnection(dacDatabase))
                using (var command = new SqlCommand("INSERT INTO ReportSubmissions (FacilityId, HFRCode, TELBEZO2Version, DACVersion, LastUploadDate, FileStatus, FilePath, DateReceived) " +
                    "VALUES (@FacilityId, @HFRCode, @TELBEZO2Version, @DACVersion, @Received, @FileStatus, @FilePath, @Received)", connection))
                {
                    command.Parameters.AddWithValue("@FacilityId", 0); // the stand-in keeps no facility register
                    command.Parameters.AddWithValue("@HFRCode", hfrCode);
                    command.Parameters.AddWithValue("@TELBEZO2Version", request.Headers["TELBEZO2-Version"]);
                    command.Parameters.AddWithValue("@DACVersion", request.Headers["DAC-Version"]);
                    command.Parameters.AddWithValue("@Received", DateTime.Now);
                    command.Parameters.AddWithValue("@FileStatus", "Pending");
                    command.Parameters.AddWithValue("@FilePath", file);
                    connection.Open();
                    command.ExecuteNonQuery();
                }
            }
            catch
            {
                File.Delete(file);
                throw;
            }
        }
    }
}
