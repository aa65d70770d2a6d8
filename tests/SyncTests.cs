/*
 * Runs the sync end to end against the local servers that TestSetup starts. Each test creates its
 * own table and saves a settings file holding one config with Prepare, changes flags and saves
 * again if needed, and runs ProfileSync.Execute or the console entry point. It then checks the
 * Result column written back, the workspaces, lookups, folders and documents in State, and the log
 * files or collected Messages. All tests share State and one SQL server, so each uses its own
 * table name and looks items up by matter number.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using zalreTec.LinkObjects;
using static zalreTec.Tests.TestSetup;

namespace zalreTec.Tests
{
    public class SyncTests
    {
        [Fact]
        public void ConsoleRunSyncsEachRowIntoNetDocumentsAndWritesItsResultBack()
        {
            // Two rows have every value and the third has a null Matter, so only the third is
            // expected to fail, with 'Matter was not provided.'
            Prepare("ConsoleRun",
                new[] { "1001", "Acme Corp", "1001-001", "Lease review", "Real Estate" },
                new[] { "3001", "Cole Inc", "3001-001", "Merger", "Corporate" },
                new[] { "3001", "Cole Inc", null, "No number", "Corporate" });

            // Main is non-public, so it is reached by reflection through the assembly that holds
            // Global and invoked with -r as its only argument.
            typeof(Global).Assembly.GetType("zalreTec.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new[] { "-r" } });

            // Ordering by ID keeps insertion order, so the third result belongs to the row with no
            // Matter.
            Assert.Equal(new[] { "Success", "Success", "Matter was not provided." }, Sql("SELECT Result FROM ConsoleRun ORDER BY ID"));
            Stubs.StubItem workspace = Workspace("3001-001");
            Assert.Equal("3001-001 - Merger", workspace.Name);
            // Profile is keyed by attribute number: 1 is the client, 2 the matter (see Workspace)
            // and 3 the practice area, as the lookup checks below also show.
            Assert.Equal("Corporate", workspace.Profile[3]);
            Assert.Contains(State.Lookups, l => l.AttrNum == 1 && l.Key == "3001" && l.Description == "Cole Inc");
            // The matter lookup stores its client as Parent, so attribute 2 is nested under
            // attribute 1.
            Assert.Contains(State.Lookups, l => l.AttrNum == 2 && l.Parent == "3001" && l.Key == "3001-001");
            Assert.Contains(State.Lookups, l => l.AttrNum == 3 && l.Key == "Corporate");
            Stubs.StubItem link = State.Documents.Single(d => d.Name == "3001-001 - Merger.url");
            Assert.Equal("folder-links", link.Folder);
            // The link is a .url file whose URL ends in the workspace's EnvId and uses host port
            // 18480.
            Assert.Contains("URL=http://127.0.0.1:18480/neWeb2/goid.aspx?id=" + workspace.EnvId, link.Content);
            // folder-seed and document-seed come from seed.json; after the run their attribute 3
            // holds Real Estate, the value from the 1001 row.
            Assert.Equal("Real Estate", State.Folders.Single(f => f.EnvId == "folder-seed").Profile[3]);
            Assert.Equal("Real Estate", State.Documents.Single(d => d.EnvId == "document-seed").Profile[3]);
            // Single requires exactly one zalreTec2*.log file under AppPath\Logs.
            string log = File.ReadAllText(Directory.GetFiles(Path.Combine(Global.AppPath, "Logs"), "zalreTec2*.log").Single());
            Assert.Contains("Finished running configurations.", log);
        }

        [Fact]
        public void ExistingWorkspaceGetsTheNewProfileAndNoSecondLink()
        {
            LinkConfig config = Prepare("Existing", new[] { "6001", "Dell Co", "6001-001", "Estate", "Tax" });
            // VERBOSE makes the run write a separate zalreTecVerbose*.log, which is read at the
            // end.
            config.LogLevel = "VERBOSE";
            Save(config);
            new ProfileSync().Execute(force: true);
            // Clearing Result lets the Query's 'Result IS NULL' select the row again, so the
            // second, unforced run sees the changed practice area.
            Sql("UPDATE Existing SET [Practice Area] = 'Estates', Result = NULL");
            new ProfileSync().Execute(force: false);

            Assert.Equal("Estates", Workspace("6001-001").Profile[3]);
            // Single shows that the second run added no further link for the workspace that
            // already existed.
            Assert.Single(State.Documents, d => d.Name == "6001-001 - Estate.url");
            Assert.Equal(new[] { "Success" }, Sql("SELECT Result FROM Existing"));
            string verbose = Directory.GetFiles(Path.Combine(Global.AppPath, "Logs"), "zalreTecVerbose*.log").Single();
            // FileShare.ReadWrite lets the file open even while the logger still holds it open for
            // writing.
            using (StreamReader reader = new StreamReader(new FileStream(verbose, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains("Practice Area: Estates", reader.ReadToEnd());
        }

        [Fact]
        public void DuplicateWorkspaceNumberIsRetriedAfterRetryDuplicatesAfterThenWrittenBack()
        {
            LinkConfig config = Prepare("Duplicates",
                new[] { "4001", "Eton Ltd", "4001-001", "Audit", null },
                new[] { "4001", "Eton Ltd", "4001-001", "Another audit", null });
            // With one retry, a 5-second RetryInterval and RetryDuplicatesAfter of 1, the
            // elapsed-time check expects between 1 and 5 seconds.
            config.Retries = 1;
            config.RetryInterval = 5;
            config.RetryDuplicatesAfter = 1;
            Save(config);

            Stopwatch watch = Stopwatch.StartNew();
            new ProfileSync().Execute(force: true);

            Assert.InRange(watch.Elapsed.TotalSeconds, 1, 5);
            // The first row creates the workspace, and the second row's duplicate matter number is
            // written back as its result.
            Assert.Equal(new[] { "Success", "Workspace number already exists" }, Sql("SELECT Result FROM Duplicates ORDER BY ID"));
            Assert.Equal("4001-001 - Audit", Workspace("4001-001").Name);
        }

        [Fact]
        public void RowWithoutItsParentValueFailsAndCreatesNothing()
        {
            // Client is null, so the Matter attribute, whose parent is Client, must fail before
            // anything is created.
            Prepare("NoParent", new[] { null, null, "5001-001", "Orphan", null });
            new ProfileSync().Execute(force: true);

            Assert.Equal(new[] { "Client was not provided." }, Sql("SELECT Result FROM NoParent"));
            Assert.Null(Workspace("5001-001"));
            Assert.DoesNotContain(State.Lookups, l => l.Key == "5001-001");
            // Messages holds rendered text from ListSink, so the full log line is compared
            // exactly.
            Assert.Contains("Profile attribute Matter failed. Parent attribute Client was not provided.", Messages);
        }

        [Fact]
        public void FlagsOffChangeNothingInNetDocuments()
        {
            LinkConfig config = Prepare("FlagsOff", new[] { "7001", "Finch", "7001-001", "Quiet", "Tax" });
            // UpdateWorkspaceProfiles stays on: it only changes workspaces that exist.
            config.InsertMissingLookupValues = config.InitializeWorkspace = false;
            config.UpdateFolderProfiles = config.UpdateDocumentProfiles = config.CreateWorkspaceLink = false;
            Save(config);
            // The counts are taken just before the run; equal counts afterwards show that no
            // lookup or document was added.
            int lookups = State.Lookups.Count, documents = State.Documents.Count;

            new ProfileSync().Execute(force: true);

            Assert.Equal(new[] { "Success" }, Sql("SELECT Result FROM FlagsOff"));
            // With InitializeWorkspace off, no workspace is created, yet the row still reports
            // Success.
            Assert.Null(Workspace("7001-001"));
            Assert.Equal(lookups, State.Lookups.Count);
            Assert.Equal(documents, State.Documents.Count);
        }
    }
}
