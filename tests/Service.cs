/*
 * Test-side client for the running service, imported with using static so tests call its members
 * bare. Pages are requested as GET name.aspx with URL-encoded query values. XML replies are
 * parsed, and extension methods pull out Result and token. Props, AccountID, UnverifiedToken and
 * RegisteredToken chain those calls to create accounts and inspect tokens. Sql opens its own
 * connection for each statement.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Xml.Linq;
using Npgsql;

namespace VellevanServer.Tests
{
    /// <summary>
    /// Calls the running service as a client would (VELLEVAN_URL, else http://127.0.0.1:8080/), and
    /// writes through SQL (VELLEVAN_DB) only what no page writes.
    /// </summary>
    public static class Service
    {
        /// <summary>
        /// A single client is shared by all tests. With cookies off, no cookie carries over between
        /// calls, and Set-Cookie stays readable in responses.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient(new HttpClientHandler { UseCookies = false })
        {
            BaseAddress = new Uri(Environment.GetEnvironmentVariable("VELLEVAN_URL") ?? "http://127.0.0.1:8080/")
        };

        private static readonly string Database = Environment.GetEnvironmentVariable("VELLEVAN_DB")
            ?? "Host=127.0.0.1;Database=vellevan;Username=vellevan;Password=vellevan";

        public static HttpResponseMessage Send(string page, string referrer, params (string name, string value)[] query)
        {
            // Only values are encoded, not names. The relative page path resolves against
            // BaseAddress, which needs its trailing slash so the path is appended rather than
            // replacing the last segment.
            var request = new HttpRequestMessage(HttpMethod.Get, page + ".aspx?"
                + string.Join("&", query.Select(q => q.name + "=" + WebUtility.UrlEncode(q.value))));
            if (referrer != null)
                request.Headers.Referrer = new Uri(referrer);
            return Send(request);
        }

        public static HttpResponseMessage Send(HttpRequestMessage request)
        {
            return Http.Send(request);
        }

        public static string Text(string page, params (string name, string value)[] query)
        {
            return Send(page, null, query).Body();
        }

        public static string Body(this HttpResponseMessage response)
        {
            // .Result blocks until the body has been read.
            return response.Content.ReadAsStringAsync().Result;
        }

        public static XElement Get(string page, params (string name, string value)[] query)
        {
            // A body that is not XML makes XElement.Parse throw.
            return XElement.Parse(Text(page, query));
        }

        public static string Result(this XElement reply)
        {
            // The string cast gives null when the element is absent.
            return (string)reply.Element("Result");
        }

        public static string Token(this XElement reply)
        {
            return (string)reply.Element("token");
        }

        /// <summary>
        /// The token's contents as GetTokenProps answers them.
        /// </summary>
        public static XElement Props(string token)
        {
            return Get("GetTokenProps", ("token", token)).Element("token");
        }

        public static string AccountID(string token)
        {
            return (string)Props(token).Element("accountID");
        }

        public static string UnverifiedToken(Guid installationID)
        {
            return Get("CreateUnverifiedAccount", ("installationID", installationID.ToString())).Token();
        }

        public static string RegisteredToken(Guid installationID, string email, string password = "secret")
        {
            // An unverified account is made first for the same installation, and its token is
            // passed as tempToken, so registration takes over that account. The password defaults
            // to "secret".
            return Get("CreateAccount", ("installationID", installationID.ToString()), ("email", email), ("password", password),
                ("tempToken", UnverifiedToken(installationID))).Token();
        }

        public static string NewEmail()
        {
            // The "N" format is 32 hex digits without hyphens, so each call gives a new address.
            return Guid.NewGuid().ToString("N") + "@example.com";
        }

        public static object Sql(string sql, params object[] values)
        {
            using var connection = new NpgsqlConnection(Database);
            connection.Open();
            using var command = new NpgsqlCommand(sql, connection);
            // Values bind to @p0, @p1 and so on by position.
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("p" + i, values[i]);
            return command.ExecuteScalar();
        }
    }
}
