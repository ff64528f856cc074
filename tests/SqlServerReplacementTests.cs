using System;
using System.Data;
using System.Data.SqlClient;
using Elrovia;
using Elrovia.Stubs.SqlServer;
using Xunit;

namespace Elrovia.Elster.Tests
{
    /// <summary>
    /// The SQL Server replacement as SqlClient meets it: rewrites, parameter types, NULLs, transactions, errors.
    /// </summary>
    public class SqlServerReplacementTests : IDisposable
    {
        private readonly string _ConnectionString = new ElroviaSettings().ConnectionString;

        public SqlServerReplacementTests()
        {
            // The server must be listening before the DDL below, because even that DDL goes
            // through SqlConnection.
            TdsServer.Start(_ConnectionString);
            // Dropping first means every test starts from an empty table even if an earlier run
            // left one behind; Kennung stores a GUID as 36 characters of text.
            Execute("DROP TABLE IF EXISTS TdsProbe; CREATE TABLE TdsProbe (Id INT AUTO_INCREMENT PRIMARY KEY, Zahl INT NULL, Text LONGTEXT NULL, " +
                "Zeit DATETIME(3) NULL, Flag TINYINT(1) NULL, Betrag DECIMAL(18,2) NULL, Kennung CHAR(36) NULL, Daten LONGBLOB NULL)");
        }

        public void Dispose()
        {
            Execute("DROP TABLE IF EXISTS TdsProbe");
        }

        /// <summary>
        /// Returns the affected-row count from ExecuteNonQuery on a connection disposed right
        /// after.
        /// </summary>
        private int Execute(string sql)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// ExecuteScalar yields the first column of the first row, which the tests convert with
        /// Convert.
        /// </summary>
        private object Scalar(string sql)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        [Fact]
        public void TypedParametersAndNullsRoundTripThroughEfStyleInsertAndTop()
        {
            var kennung = Guid.NewGuid();
            // Whole seconds survive SqlDbType.DateTime's 1/300-second rounding, so the read-back
            // value can be compared exactly.
            var zeit = new DateTime(2024, 2, 29, 13, 45, 7);
            // At 9006 characters this exceeds the 4000-character NVarChar limit, so the parameter
            // below must use size -1 and the umlaut checks non-ASCII text.
            var text = "Grüße " + new string('x', 9000);
            using (var connection = new SqlConnection(_ConnectionString))
            {
                connection.Open();
                // The SELECT after the INSERT reads the generated Id back through @@ROWCOUNT and
                // scope_identity(), so ExecuteScalar returns the new row's Id.
                var insert = new SqlCommand("INSERT [dbo].[TdsProbe]([Zahl], [Text], [Zeit], [Flag], [Betrag], [Kennung], [Daten])\r\n" +
                    "VALUES (@0, @1, @2, @3, @4, @5, @6)\r\nSELECT [Id]\r\nFROM [dbo].[TdsProbe]\r\nWHERE @@ROWCOUNT > 0 AND [Id] = scope_identity()", connection);
                insert.Parameters.Add("@0", SqlDbType.Int).Value = 42;
                insert.Parameters.Add("@1", SqlDbType.NVarChar, -1).Value = text;
                insert.Parameters.Add("@2", SqlDbType.DateTime).Value = zeit;
                insert.Parameters.Add("@3", SqlDbType.Bit).Value = true;
                insert.Parameters.Add("@4", SqlDbType.Decimal).Value = 1234.56m;
                insert.Parameters.Add("@5", SqlDbType.UniqueIdentifier).Value = kennung;
                insert.Parameters.Add("@6", SqlDbType.VarBinary, -1).Value = new byte[] { 0, 1, 255 };
                int id = Convert.ToInt32(insert.ExecuteScalar());
                Assert.True(id > 0);

                // A second row whose three columns are NULL, sent as typed parameters carrying
                // DBNull.
                var nulls = new SqlCommand("INSERT INTO TdsProbe (Zahl, Text, Kennung) VALUES (@zahl, @text, @kennung)", connection);
                nulls.Parameters.Add("@zahl", SqlDbType.Int).Value = DBNull.Value;
                nulls.Parameters.Add("@text", SqlDbType.NVarChar, 50).Value = DBNull.Value;
                nulls.Parameters.Add("@kennung", SqlDbType.UniqueIdentifier).Value = DBNull.Value;
                Assert.Equal(1, nulls.ExecuteNonQuery());

                // TOP (1), [dbo] names and the nvarchar(max) cast must all be translated;
                // Guid.ToString() is lowercase, matching LOWER on the stored text.
                var select = new SqlCommand("SELECT TOP (1) [Zahl], [Text], [Zeit], [Flag], [Betrag], [Kennung], [Daten] FROM [dbo].[TdsProbe] " +
                    "WHERE [Text] LIKE N'Grüße%' AND LOWER(CAST([Kennung] AS nvarchar(max))) = @k ORDER BY [Id]", connection);
                select.Parameters.AddWithValue("@k", kennung.ToString());
                using (var reader = select.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal(42, reader.GetInt32(0));
                    Assert.Equal(text, reader.GetString(1));
                    Assert.Equal(zeit, reader.GetDateTime(2));
                    Assert.True(reader.GetBoolean(3));
                    Assert.Equal(1234.56m, reader.GetDecimal(4));
                    Assert.Equal(kennung, reader.GetGuid(5));
                    Assert.Equal(new byte[] { 0, 1, 255 }, (byte[])reader[6]);
                    // Only the first row matches, because the NULL row has no Text for LIKE to
                    // match.
                    Assert.False(reader.Read());
                }

                // Excluding the first Id leaves only the NULL row, so the three IsDBNull checks
                // apply to it.
                using (var reader = new SqlCommand("SELECT Zahl, Text, Kennung FROM TdsProbe WHERE Id <> " + id, connection).ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.True(reader.IsDBNull(0) && reader.IsDBNull(1) && reader.IsDBNull(2));
                }
            }
        }

        [Fact]
        public void TransactionsCommitAndRollBack()
        {
            using (var connection = new SqlConnection(_ConnectionString))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    // SqlClient requires the pending transaction on the command, otherwise
                    // ExecuteNonQuery throws.
                    new SqlCommand("INSERT INTO TdsProbe (Zahl) VALUES (1)", connection, transaction).ExecuteNonQuery();
                    transaction.Rollback();
                }
                // Scalar's separate connection must see zero rows after the rollback.
                Assert.Equal(0L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM TdsProbe")));

                using (var transaction = connection.BeginTransaction())
                {
                    new SqlCommand("INSERT INTO TdsProbe (Zahl) VALUES (2)", connection, transaction).ExecuteNonQuery();
                    transaction.Commit();
                }
            }
            // Runs after the connection is closed; the single committed row holds 2.
            Assert.Equal(2, Convert.ToInt32(Scalar("SELECT Zahl FROM TdsProbe")));
        }

        [Fact]
        public void SqlErrorReachesCallerAndConnectionStaysUsable()
        {
            using (var connection = new SqlConnection(_ConnectionString))
            {
                connection.Open();
                // The unknown column must come back as a SqlException whose message names that
                // column.
                var error = Assert.Throws<SqlException>(() => new SqlCommand("SELECT Fehlt FROM TdsProbe", connection).ExecuteReader());
                Assert.Contains("Fehlt", error.Message);
                // Reusing the same connection shows the failed request left it able to run further
                // commands; the count is 0 because nothing was inserted.
                Assert.Equal(0L, Convert.ToInt64(new SqlCommand("SELECT COUNT(*) FROM TdsProbe", connection).ExecuteScalar()));
            }
        }
    }
}
