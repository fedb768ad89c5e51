/*
 * Provides the helpers the handler tests share: running a handler in-process, calling the hosted
 * site over HTTP, and seeding or reading the test database. Get builds an HttpContext straight
 * from HttpRequest and HttpResponse, while Post goes through a worker request so that the handler
 * can read a body, a verb and request headers. Both capture whatever the handler writes in a
 * StringWriter and return it as an Answer. Exec, Scalar, Clear and SignIn each open their own
 * Db.Context per call, so rows they write are committed before the handler under test reads them.
 * WithSettings wraps a test body so that the settings file is restored even when the body throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Hosting;
using Bralera.Core;
using Newtonsoft.Json.Linq;

namespace Bralera.Web.WebAPI.Tests
{
    /// <summary>What a handler answered: the HTTP status and the JSON body.</summary>
    public class Answer
    {
        public int Status;
        public string Body;
        /// <summary>
        /// Parses Body again on each access, and throws if the handler wrote anything that is not a
        /// single JSON object.
        /// </summary>
        public JObject Json => JObject.Parse(Body);
        public override string ToString() => Status + " " + Body;
    }

    /// <summary>Runs a handler in-process the way the host does, and sets up rows in the test database.</summary>
    public static class Harness
    {
        public static Answer Get(IHttpHandler handler, string query)
        {
            var writer = new StringWriter();
            // Without a worker request the status comes from the response object, which is 200
            // unless the handler set another code.
            var context = new HttpContext(new HttpRequest("", "http://localhost/handler.ashx", query), new HttpResponse(writer));
            // Runs the handler synchronously; its output lands in writer.
            handler.ProcessRequest(context);
            return new Answer { Status = context.Response.StatusCode, Body = writer.ToString() };
        }

        /// <summary>POST (or another verb) with a body (form fields or JSON) and a query string.</summary>
        public static Answer Post(IHttpHandler handler, string query, string body, string contentType = "application/x-www-form-urlencoded", string verb = "POST")
        {
            var writer = new StringWriter();
            var request = new PostRequest(query, Encoding.UTF8.GetBytes(body ?? ""), contentType, verb, writer);
            var context = new HttpContext(request);
            handler.ProcessRequest(context);
            // The response buffers its output, so Flush is what pushes the status and body through
            // the worker request into writer and into request.Status.
            context.Response.Flush();
            // The status is read from the worker request because SendStatus records it there when
            // the response is flushed.
            return new Answer { Status = request.Status, Body = writer.ToString() };
        }

        /// <summary>Asks the program test.sh started, over HTTP (for handlers that need the hosted runtime).</summary>
        public static Answer Http(string pathAndQuery, HttpContent body = null)
        {
            // The port comes from BRALERA_HTTP_PORT when it is set, and is 8080 otherwise.
            var url = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("BRALERA_HTTP_PORT") ?? "8080") + pathAndQuery;
            using (var client = new HttpClient { Timeout = TimeSpan.FromMinutes(5) })   // the generator's seeding runs long on a slow machine
            {
                // Blocks on .Result; a null body means GET, and anything else is posted.
                var response = body == null ? client.GetAsync(url).Result : client.PostAsync(url, body).Result;
                return new Answer { Status = (int)response.StatusCode, Body = response.Content.ReadAsStringAsync().Result };
            }
        }

        /// <summary>Runs SQL on the test database (values bound to @0, @1, …).</summary>
        public static int Exec(string sql, params object[] values)
        {
            // A fresh database context is opened and disposed for each statement.
            using (var db = Db.Context())
                return db.Sql(sql, values).Execute();
        }

        /// <summary>
        /// Returns the single value the query yields, converted to T, for example a count(*) read
        /// as int.
        /// </summary>
        public static T Scalar<T>(string sql, params object[] values)
        {
            using (var db = Db.Context())
                return db.Sql(sql, values).QuerySingle<T>();
        }

        /// <summary>Empties the tables a test uses.</summary>
        public static void Clear(params string[] tables)
        {
            // Table names go into the SQL text as given, because names cannot be bound as @
            // parameters.
            foreach (var table in tables)
                Exec("delete from " + table);
        }

        /// <summary>A technician with a valid token; returns the token.</summary>
        public static string SignIn(string workerCode, string organize)
        {
            // Both tables are emptied first, so afterwards only this worker and this token exist.
            Clear("AccessToken", "sms_worker");
            Exec("insert into sms_worker (WorkerCode, WorkerNo, WorkerName, OrganizeName) values (@0, @1, @2, @3)", workerCode, "N" + workerCode, "Tester", organize);
            var token = Guid.NewGuid().ToString("N");
            // The token runs from now until one day later, and the WorkerNo is "N" followed by the
            // code, matching the worker row.
            Exec("insert into AccessToken (token, WorkerCode, WorkerNo, WorkerName, createTime, endTime) values (@0, @1, @2, @3, @4, @5)",
                token, workerCode, "N" + workerCode, "Tester", DateTime.Now, DateTime.Now.AddDays(1));
            return token;
        }

        /// <summary>Runs body with the site settings (the copy in-process handlers read) changed by change, then puts the file back.</summary>
        public static void WithSettings(Action<SiteSettings> change, Action body)
        {
            // The raw bytes are saved before any change, so the exact file can be written back.
            var original = File.ReadAllBytes(SettingsManager.FilePath);
            try
            {
                var settings = SettingsManager.GetMasterSettings();
                change(settings);
                SettingsManager.Save(settings);
                body();
            }
            finally
            {
                // Restores the file in finally, so a failing assertion in body cannot leave the
                // changed settings behind for later tests.
                File.WriteAllBytes(SettingsManager.FilePath, original);
                // Reads the settings again after the restore, so the settings read in-process come
                // from the original file.
                SettingsManager.GetMasterSettings();
            }
        }

        /// <summary>
        /// Feeds the handler a preloaded body and a chosen verb, and records the status code sent.
        /// </summary>
        private class PostRequest : SimpleWorkerRequest
        {
            private readonly byte[] body;
            private readonly string contentType;
            private readonly string verb;
            /// <summary>
            /// Stays 200 unless SendStatus is called.
            /// </summary>
            public int Status = 200;

            public PostRequest(string query, byte[] body, string contentType, string verb, TextWriter output)
                : base("/", AppDomain.CurrentDomain.BaseDirectory, "handler.ashx", query, output)
            {
                this.body = body;
                this.contentType = contentType;
                this.verb = verb;
            }

            public override string GetHttpVerbName() => verb;
            public override byte[] GetPreloadedEntityBody() => body;
            public override int GetPreloadedEntityBodyLength() => body.Length;
            public override bool IsEntireEntityBodyIsPreloaded() => true;
            /// <summary>
            /// Returns 0 because the whole body is already handed over through
            /// GetPreloadedEntityBody.
            /// </summary>
            public override int ReadEntityBody(byte[] buffer, int size) => 0;
            public override void SendStatus(int statusCode, string statusDescription)
            {
                Status = statusCode;
                base.SendStatus(statusCode, statusDescription);
            }

            public override string GetKnownRequestHeader(int index)
            {
                // Without these two headers, form fields and the input stream would not see the
                // body.
                if (index == HeaderContentType) return contentType;
                if (index == HeaderContentLength) return body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }
        }
    }
}
