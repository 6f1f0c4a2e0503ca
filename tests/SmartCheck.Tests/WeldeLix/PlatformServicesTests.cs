/*
 * Checks the platform services set up by TestPlatform.Init, all writing into TestPlatform.Data.
 * FileManager writes objects to files in a form that does not hold the plain text, reads them back
 * and deletes them. The logger and the exception register write timestamped lines into per-day
 * files. DatabaseManager keeps one connection per database name and runs SQLite inserts and
 * queries through it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SQLite;
using weldeLix.Services.DatabaseConnection;
using weldeLix.Services.FileStorage;
using weldeLix.Services.Logger;
using Xamarin.Forms;
using Xunit;

namespace SmartCheck.Tests.WeldeLix
{
    /// <summary>
    /// Row type used both as a file payload and as a SQLite table.
    /// </summary>
    public class Note
    {
        [PrimaryKey] public int Id { get; set; }
        public string Text { get; set; }
    }

    public class PlatformServicesTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so Init runs before every test here, and
        /// other test classes call it too.
        /// </summary>
        public PlatformServicesTests() => TestPlatform.Init();

        [Fact]
        public async Task FilesAreKeptEncryptedReadBackAndDeleted()
        {
            var files = FileManager.Instance;
            await files.WriteToFile(new Note { Id = 7, Text = "secreto" }, "note.gd");

            string onDisk = File.ReadAllText(Path.Combine(TestPlatform.Data, "note.gd"));
            // The written file must not contain the text as plain text.
            Assert.DoesNotContain("secreto", onDisk);
            Assert.Equal("secreto", (await files.ReadAsType<Note>("note.gd")).Text);
            // Reading with another passphrase must throw rather than return garbled text.
            await Assert.ThrowsAnyAsync<Exception>(() => files.ReadAsString("note.gd", true, "another passphrase"));

            Assert.True(files.DeleteFile("note.gd"));
            // Once the file is deleted, reading it throws rather than returning an empty result.
            await Assert.ThrowsAnyAsync<Exception>(() => files.ReadAsString("note.gd"));
        }

        [Fact]
        public async Task LogLinesAndThrownExceptionsGoToDatedFiles()
        {
            var logger = new LoggerService("weldelix-log", true);
            logger.Log("sync started");
            ((RaisedExceptions)DependencyService.Get<IDomainExceptionRegister>()).Raise(new InvalidOperationException("disk full"));
            // The register's output is written through the main thread, so the test waits for that
            // queued work before reading the files.
            await TestPlatform.MainThreadDone();

            // File names carry the day as dd-MM-yyyy, while each line starts with a
            // slash-separated date, the time, " -- " and then the text; raised exceptions also go
            // to a separate fatal file.
            string day = DateTime.Now.ToString("dd-MM-yyyy");
            string log = File.ReadAllText(Path.Combine(TestPlatform.Data, $"weldelix-log_{day}.txt"));
            Assert.Matches(@"\d\d/\d\d/\d{4} \d\d:\d\d:\d\d -- sync started", log);
            Assert.Contains("EXCEPTION THROWN: disk full", log);
            Assert.Contains("disk full", File.ReadAllText(Path.Combine(TestPlatform.Data, $"weldelix-log_fatal_{day}.txt")));
        }

        [Fact]
        public async Task DatabaseManagerOpensEachDatabaseOnceThroughThePlatform()
        {
            var conn = DatabaseManager.GetDBConnection("notes.db");
            // Asking again for the same name returns the same connection object.
            Assert.Same(conn, DatabaseManager.GetDBConnection("notes.db"));

            await DatabaseManager.CreateTableIfNotExists("notes.db", typeof(Note));
            Assert.Equal(2, await DatabaseManager.InsertBulkAsync("notes.db", new[] { new Note { Id = 1, Text = "a" }, new Note { Id = 2, Text = "b" } }));
            // InsertAsync on an existing key replaces the row: Id 2 then reads "b2" and the table
            // still holds 2 rows.
            await DatabaseManager.InsertAsync("notes.db", new Note { Id = 2, Text = "b2" });
            Assert.Equal("b2", await DatabaseManager.GetQueryResult("notes.db", "SELECT Text FROM Note WHERE Id = 2"));
            Assert.Equal(2, (await DatabaseManager.GetAllAsync<Note>("notes.db")).Count);
            Assert.True(File.Exists(Path.Combine(TestPlatform.Data, "notes.db")));
        }
    }
}
