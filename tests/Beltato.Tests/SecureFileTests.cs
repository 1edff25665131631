/*
 * Checks that SecureFile round-trips a SQLite database: a table with one row is written, encrypted
 * to a second file whose bytes must differ, decrypted to a third file, and the row is read back.
 */
using System.IO;
using Beltato.Backend;
using Mono.Data.Sqlite;
using Xunit;

namespace Beltato.Tests
{
    public class SecureFileTests
    {
        [Fact]
        public void AnEncryptedDatabaseOpensAgainAfterDecryption()
        {
            string folder = Directory.CreateTempSubdirectory("securefile").FullName;
            string plain = Path.Combine(folder, "plain.sqdb"), shipped = Path.Combine(folder, "shipped.sqdb"), temp = Path.Combine(folder, "temp.sqdb");
            // The connection is disposed before Encrypt reads the file, so the created table and
            // row are already in it.
            using (var connection = new SqliteConnection("URI=file:" + plain))
            {
                connection.Open();
                using var command = connection.CreateCommand();
                command.CommandText = "CREATE TABLE t (v TEXT); INSERT INTO t VALUES ('kept');";
                command.ExecuteNonQuery();
            }

            SecureFile.Encrypt(plain, shipped);
            Assert.NotEqual(File.ReadAllBytes(plain), File.ReadAllBytes(shipped));
            SecureFile.Decrypt(shipped, temp);

            using (var connection = new SqliteConnection("URI=file:" + temp))
            {
                connection.Open();
                using var command = connection.CreateCommand();
                command.CommandText = "SELECT v FROM t";
                Assert.Equal("kept", command.ExecuteScalar());
            }
        }
    }
}
