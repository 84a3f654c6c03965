/*
 * Gives the tests their view of the running site. Env reads the root folder, site address, stub
 * log folder and database port from environment variables, with local fallbacks. Db runs one
 * parameterized statement per fresh connection. Site wraps one HttpClient whose cookie container
 * carries the session from SignIn to every later request. Tests arrange rows with Db, drive pages
 * through Site, and read side effects from stub logs with WaitForLog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using MySql.Data.MySqlClient;

namespace IxriRa.CMS.Tests
{
    /// <summary>Where the started program lives: scripts/env.sh exports these.</summary>
    static class Env
    {
        /// <summary>
        /// Without ROOT, the folder five levels up from the working directory is taken as the
        /// repository root, and StubLogDir's default is built on it.
        /// </summary>
        public static readonly string Root = Environment.GetEnvironmentVariable("ROOT") ?? Path.GetFullPath("../../../../..");
        public static readonly string SiteUrl = (Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080/").TrimEnd('/');
        public static readonly string StubLogDir = Environment.GetEnvironmentVariable("STUB_LOG_DIR") ?? Path.Combine(Root, ".run", "stubs");
        /// <summary>
        /// Only the port comes from the environment, with 3307 when DB_PORT is unset; the rest of
        /// the connection text is fixed.
        /// </summary>
        public static readonly string Db = "Server=127.0.0.1;Port=" + (Environment.GetEnvironmentVariable("DB_PORT") ?? "3307") + ";Database=cms;Uid=cms;Pwd=cms;CharSet=utf8mb4;";

        /// <summary>Waits until a line of the stand-in's log matches, and returns it (null after the timeout).</summary>
        public static string WaitForLog(string stub, Func<string, bool> match, int timeoutMs = 8000)
        {
            string path = Path.Combine(StubLogDir, stub + ".log");
            // Polls every 100 ms, so the default 8000 ms allows at most 81 reads, and a log file
            // that does not exist yet is simply waited for.
            for (int waited = 0; waited <= timeoutMs; waited += 100)
            {
                if (File.Exists(path))
                {
                    string hit;
                    // FileShare.ReadWrite keeps the open from failing while another process holds
                    // the file for writing.
                    using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var sr = new StreamReader(fs))
                        hit = sr.ReadToEnd().Split('\n').LastOrDefault(match);
                    if (hit != null) return hit;
                }
                Thread.Sleep(100);
            }
            return null;
        }
    }

    /// <summary>Direct access to the site's database, to arrange rows and check results.</summary>
    static class Db
    {
        public static object Scalar(string sql, params object[] args)
        {
            using (var cn = new MySqlConnection(Env.Db))
            using (var cmd = new MySqlCommand(sql, cn))
            {
                // Arguments bind by position, the first as @p0 and the second as @p1, so the SQL
                // text must name them in that order.
                for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
                cn.Open();
                // Returns the first column of the first row. Each call opens and closes its own
                // connection, so separate calls share no transaction or session state.
                return cmd.ExecuteScalar();
            }
        }
        public static int Exec(string sql, params object[] args)
        {
            using (var cn = new MySqlConnection(Env.Db))
            using (var cmd = new MySqlCommand(sql, cn))
            {
                for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
                cn.Open();
                // Returns the number of rows affected.
                return cmd.ExecuteNonQuery();
            }
        }
    }

    /// <summary>A browser of the started site: keeps its session cookie.</summary>
    class Site : IDisposable
    {
        public readonly HttpClient Http;
        public Site()
        {
            // Each Site has its own cookie container, which keeps the session cookie set by
            // SignIn. Redirects are followed, so a post returns the page finally reached.
            Http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true }) { Timeout = TimeSpan.FromSeconds(60) };
        }
        /// <summary>
        /// Blocks on Result. GetStringAsync throws for a non-success status, while GetResponse
        /// returns the response whatever its status.
        /// </summary>
        public string Get(string path) { return Http.GetStringAsync(Env.SiteUrl + path).Result; }
        public HttpResponseMessage GetResponse(string path) { return Http.GetAsync(Env.SiteUrl + path).Result; }
        public string Post(string path, IDictionary<string, string> form)
        {
            // The status code is not checked: the body is returned even for an error response.
            return Http.PostAsync(Env.SiteUrl + path, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
        }
        /// <summary>Signs in through the site's sign-in page (Login.aspx, fields Id and Password); returns the page reached.</summary>
        public string SignIn(string id, string password)
        {
            return Post("/Login.aspx", new Dictionary<string, string> { { "Id", id }, { "Password", password } });
        }
        public void Dispose() { Http.Dispose(); }
    }
}
