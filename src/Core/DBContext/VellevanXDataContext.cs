/*
 * Reads and writes the Npgsql database for the account code. Each VellevanXDataContext opens its
 * own connection when built and closes it on Dispose, so callers wrap it in using. Every statement
 * goes through CreateCommand, which binds the given values to @p0, @p1, ... by position.
 * SelectAccounts maps account rows to Account objects lazily and FindAccount takes the first of
 * them, while Execute and Scalar run statements that return a row count or a single value.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Npgsql;

namespace VellevanX.Core.DBContext
{
    /// <summary>
    /// A row of the account table.
    /// </summary>
    public class Account
    {
        public string id { get; set; }
        public string email { get; set; }
        public string passwordHash { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string postalCode { get; set; }
        public int? genderID { get; set; }
        public DateTime? birthday { get; set; }
        public bool doesLikeBook { get; set; }
        public bool doesLikeCard { get; set; }
        public bool doesLikeCalendar { get; set; }
        public bool doesLikePoster { get; set; }
        public bool doesLikePrint { get; set; }
        public bool doesLikeCanvas { get; set; }
        public bool doesLikePanel { get; set; }
        public int? brandID { get; set; }
        public int specialOps { get; set; }
    }

    /// <summary>
    /// One open connection to the database of Web.config's "VellevanX" connection string. SQL
    /// takes its values as the parameters @p0, @p1, ... in the order they are given.
    /// </summary>
    public class VellevanXDataContext : IDisposable
    {
        /// <summary>
        /// The one connection every command of this context runs on; the context owns it and
        /// disposes it.
        /// </summary>
        private readonly NpgsqlConnection connection;

        private VellevanXDataContext()
        {
            // The connection opens at construction, so a missing "VellevanX" connection string or
            // an unreachable server makes GetInstance itself throw.
            connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["VellevanX"].ConnectionString);
            connection.Open();
        }

        public static VellevanXDataContext GetInstance()
        {
            // Each call builds a new context with a newly opened connection.
            return new VellevanXDataContext();
        }

        public IEnumerable<Account> Accounts
        {
            // TRUE makes the WHERE clause match every row.
            get { return SelectAccounts("TRUE"); }
        }

        public Account FindAccount(string condition, params object[] values)
        {
            // FirstOrDefault stops after the first row and disposes the iterator, which closes the
            // reader and command before the caller issues its next statement on this connection.
            return SelectAccounts(condition, values).FirstOrDefault();
        }

        /// <summary>
        /// The account rows that meet the condition, read as they are enumerated.
        /// </summary>
        public IEnumerable<Account> SelectAccounts(string condition, params object[] values)
        {
            // The command and reader stay open while the caller enumerates and close when
            // enumeration ends or the enumerator is disposed.
            using (NpgsqlCommand command = CreateCommand("SELECT * FROM account WHERE " + condition, values))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Nullable columns come back as DBNull, which the as-casts turn into null; the
                    // bool and int columns are cast directly, so a NULL in one of them throws
                    // InvalidCastException.
                    yield return new Account
                    {
                        id = (string)reader["id"],
                        email = reader["email"] as string,
                        passwordHash = reader["passwordHash"] as string,
                        firstName = reader["firstName"] as string,
                        lastName = reader["lastName"] as string,
                        postalCode = reader["postalCode"] as string,
                        genderID = reader["genderID"] as int?,
                        birthday = reader["birthday"] as DateTime?,
                        doesLikeBook = (bool)reader["doesLikeBook"],
                        doesLikeCard = (bool)reader["doesLikeCard"],
                        doesLikeCalendar = (bool)reader["doesLikeCalendar"],
                        doesLikePoster = (bool)reader["doesLikePoster"],
                        doesLikePrint = (bool)reader["doesLikePrint"],
                        doesLikeCanvas = (bool)reader["doesLikeCanvas"],
                        doesLikePanel = (bool)reader["doesLikePanel"],
                        brandID = reader["brandID"] as int?,
                        specialOps = (int)reader["specialOps"]
                    };
                }
            }
        }

        /// <summary>
        /// Returns the number of rows the statement affected.
        /// </summary>
        public int Execute(string sql, params object[] values)
        {
            using (NpgsqlCommand command = CreateCommand(sql, values))
                return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the first column of the first row, null when no row comes back, or DBNull.Value
        /// for a SQL NULL.
        /// </summary>
        public object Scalar(string sql, params object[] values)
        {
            using (NpgsqlCommand command = CreateCommand(sql, values))
                return command.ExecuteScalar();
        }

        private NpgsqlCommand CreateCommand(string sql, object[] values)
        {
            NpgsqlCommand command = new NpgsqlCommand(sql, connection);
            // Position i becomes parameter pi: values {id, email} bind id to @p0 and email to @p1.
            // A null value is sent as DBNull.Value so that it reaches SQL as NULL.
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            return command;
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }
}
