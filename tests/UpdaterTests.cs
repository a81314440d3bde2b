/*
 * Integration tests for the updater: each test gets its own temporary application folder, copies
 * in the built Updatedemo.exe and the HSPET build output, and lays out files. It may start HSPET,
 * then runs the updater under mono and checks files, folders and processes. The number of lines in
 * HSPET.log counts starts. Live HSPET processes are found by scanning /proc for processes whose
 * working folder is the test folder, so the tests need Linux and mono. Dispose kills anything
 * still running there and deletes the folder.
 */
using System.Diagnostics;
using Xunit;

namespace Updatedemo.Tests
{
    /// <summary>
    /// Runs the built Updatedemo.exe with mono in a fresh application folder beside the HSPET
    /// stand-in, as a user does. One class, so the tests never run at the same time: the updater
    /// kills every HSPET on the machine.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        static readonly string Root = FindRoot(AppContext.BaseDirectory);
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own empty folder.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("updatedemo").FullName;

        public UpdaterTests()
        {
            File.Copy(Path.Combine(Root, "bin/Release/net48/Updatedemo.exe"), In("Updatedemo.exe"));
            // Copies every HSPET* file from the stub build so the executable and its companion
            // files sit together.
            foreach (string file in Directory.GetFiles(Path.Combine(Root, "stubs/bin/Release/net10.0"), "HSPET*"))
                File.Copy(file, In(Path.GetFileName(file)));
        }

        [Fact]
        public void AnyArgumentRestartsTheApplication()
        {
            Process first = StartStandIn();
            RunUpdater("restart");
            // Two log lines are expected: the start made here and the one the updater makes after
            // killing it.
            WaitForStarts(2);
            Assert.True(first.HasExited);
            Assert.Single(RunningStandIns());
        }

        [Fact]
        public void SilentUpdateCopiesTheStageAndRestartsNothing()
        {
            Write("a.txt", "old");
            Write("sub/deep/b.txt", "old");
            // The stage mirrors the application layout, nested folders included, so the copy must
            // recreate subfolders.
            Write("SilentTemp/a.txt", "new");
            Write("SilentTemp/sub/deep/b.txt", "new");
            Process first = StartStandIn();
            RunUpdater();
            Assert.True(first.HasExited);
            Assert.Equal("new", Read("a.txt"));
            Assert.Equal("new", Read("sub/deep/b.txt"));
            Assert.False(Directory.Exists(In("SilentTemp")));
            AssertNothingRestarted(1);
        }

        [Fact]
        public void UpdateCopiesUpdateTempDeletesBothFoldersAndRestarts()
        {
            Write("a.txt", "old");
            Write("UpdateTemp/a.txt", "new");
            Write("UpdateTemp/sub/deep/b.txt", "new");
            Process first = StartStandIn();
            RunUpdater();
            WaitForStarts(2);
            Assert.True(first.HasExited);
            Assert.Equal("new", Read("a.txt"));
            Assert.Equal("new", Read("sub/deep/b.txt"));
            Assert.False(Directory.Exists(In("UpdateTemp")));
            // A successful UpdateTemp copy also removes the Backups folder.
            Assert.False(Directory.Exists(In("Backups")));
            Assert.Single(RunningStandIns());
        }

        [Fact]
        public void WithoutUpdateTempTheBackupStays()
        {
            Write("a.txt", "one");
            Write("sub/deep/b.txt", "two");
            RunUpdater();
            Assert.Equal("one", Read("Backups/a.txt"));
            Assert.Equal("two", Read("Backups/sub/deep/b.txt"));
            // The backup is made inside the folder it copies, so it must leave out its own Backups
            // target.
            Assert.False(Directory.Exists(In("Backups/Backups")));
            AssertNothingRestarted(0);
        }

        [Fact]
        public void AFailedCopyEndsWithoutRestartAndKeepsTheBackup()
        {
            // A file named conflict where UpdateTemp holds a folder of that name makes the copy
            // fail.
            Write("conflict", "a file");
            Write("UpdateTemp/conflict/c.txt", "a folder");
            StartStandIn();
            RunUpdater();
            Assert.Equal("a file", Read("Backups/conflict"));
            Assert.True(Directory.Exists(In("UpdateTemp")));
            AssertNothingRestarted(1);
        }

        string In(string path) => Path.Combine(dir, path);

        void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(In(path))!);
            File.WriteAllText(In(path), text);
        }

        string Read(string path) => File.ReadAllText(In(path));

        /// <summary>
        /// Each HSPET start appends one line, so the line count is the number of starts, or 0
        /// before any.
        /// </summary>
        int Starts() => File.Exists(In("HSPET.log")) ? File.ReadAllLines(In("HSPET.log")).Length : 0;

        Process StartStandIn()
        {
            Process process = Process.Start(new ProcessStartInfo(In("HSPET.exe")) { WorkingDirectory = dir })!;
            // Waits for the new process's log line, so later counts start from a known number.
            WaitForStarts(Starts() + 1);
            return process;
        }

        void WaitForStarts(int count)
        {
            // Polls up to 100 times at 100 ms, about ten seconds. The exact assertion then also
            // fails on extra starts.
            for (int i = 0; i < 100 && Starts() < count; i++)
                Thread.Sleep(100);
            Assert.Equal(count, Starts());
        }

        void RunUpdater(params string[] args)
        {
            var info = new ProcessStartInfo("mono") { WorkingDirectory = dir };
            info.ArgumentList.Add("Updatedemo.exe");
            foreach (string arg in args)
                info.ArgumentList.Add(arg);
            using Process updater = Process.Start(info)!;
            // Fails after 60 seconds instead of letting a stuck updater hang the test run.
            Assert.True(updater.WaitForExit(60000));
        }

        void AssertNothingRestarted(int starts)
        {
            // Gives a late restart a second to show up before asserting that none happened.
            Thread.Sleep(1000);
            Assert.Equal(starts, Starts());
            Assert.Empty(RunningStandIns());
        }

        /// <summary>Ids of the live processes whose working folder is this test's folder.</summary>
        List<int> RunningStandIns()
        {
            var ids = new List<int>();
            foreach (string proc in Directory.GetDirectories("/proc"))
            {
                if (!int.TryParse(Path.GetFileName(proc), out int id))
                    continue;
                // Processes can exit mid-scan or belong to other users; such entries are skipped.
                try
                {
                    // The stat line reads "pid (name) state ...", so the text after the first ") "
                    // starts with the state letter. 'Z' marks a zombie that is killed but not yet
                    // reaped.
                    string state = File.ReadAllText(proc + "/stat").Split(") ")[1];
                    // cwd is a symbolic link to the process's working folder.
                    if (new DirectoryInfo(proc + "/cwd").LinkTarget == dir && state[0] != 'Z')
                        ids.Add(id);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            return ids;
        }

        public void Dispose()
        {
            // Leftover HSPET processes are killed before their folder is deleted.
            foreach (int id in RunningStandIns())
                Process.GetProcessById(id).Kill();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Climbs one parent per call. Trimming a trailing slash first makes GetDirectoryName
        /// return the parent rather than the same folder.
        /// </summary>
        static string FindRoot(string path) =>
            File.Exists(Path.Combine(path, "Updatedemo.csproj")) ? path : FindRoot(Path.GetDirectoryName(path.TrimEnd('/'))!);
    }
}
