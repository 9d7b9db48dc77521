/*
 * Drives the plug-in end to end against a local HTTP update server and a SQLite settings database:
 * each test writes the settings row, starts the plug-in, and waits until the server sees the
 * expected request or the log shows the expected line. The static constructor starts the listener
 * once for the class. Its answers follow the static _latest and _package fields, which the
 * instance constructor resets before each test.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LANDETRO.FaxMaker.Common;
using LANDETRO.FaxMaker.WCF.UpdateScheduler.Service;
using Microsoft.Data.Sqlite;
using Xunit;

namespace UpdateScheduler.Tests
{
    // One class: the tests share the settings database and the update server's port.
    public class PluginMainTests
    {
        /// <summary>
        /// Must be above the installed file version so the checks find an update.
        /// </summary>
        private const string NewerVersion = "20180.1211.100";
        /// <summary>
        /// The request path of the package download that tests look for in Requests.
        /// </summary>
        private const string Package = "/" + NewerVersion + ".msi";

        /// <summary>
        /// Every path the server receives, in order; it is cleared before each test, so a test sees
        /// only its own requests.
        /// </summary>
        private static readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        private static string _latest;
        private static byte[] _package;
        /// <summary>
        /// Log length at test start; ReadLog cuts off everything before it.
        /// </summary>
        private readonly int _logStart;

        static PluginMainTests()
        {
            var server = new HttpListener();
            // Listens on the same 'UpdateServer' address the plug-in reads, so the plug-in's
            // requests land here.
            server.Prefixes.Add(ConfigurationManager.AppSettings["UpdateServer"]);
            server.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    // GetContext blocks until a request arrives; the loop never ends and serves
                    // requests for the whole test run.
                    HttpListenerContext context = server.GetContext();
                    string path = context.Request.Url.AbsolutePath;
                    Requests.Enqueue(path);
                    // '/latest' returns the current version plus a newline, which the plug-in
                    // trims. The package path for that version returns _package, and any other
                    // path gets an empty 404.
                    byte[] body = path == "/latest" ? Encoding.ASCII.GetBytes(_latest + "\n") : path == "/" + _latest + ".msi" ? _package : null;
                    context.Response.StatusCode = body == null ? 404 : 200;
                    context.Response.OutputStream.Write(body ?? new byte[0]);
                    context.Response.Close();
                }
            });
        }

        public PluginMainTests()
        {
            _latest = NewerVersion;
            _package = Encoding.ASCII.GetBytes("package");
            Requests.Clear();
            Logger.FileLogger.Info("Test starts");
            // Everything already in the log belongs to earlier tests, so ReadLog skips it.
            _logStart = ReadLog().Length;
        }

        [Fact]
        public void Start_RunsInstallDueSecondsAheadAndRearmsTimer()
        {
            // The settings hold only a time of day. Setting it 3 s ahead keeps today's occurrence,
            // so the install runs within WaitFor's roughly 10 s.
            SetSettings(true, DateTime.Now.AddSeconds(3));

            using (new PluginMain())
            {
                // A package download shows that the update job ran and passed the version check.
                Assert.True(WaitFor(() => Requests.Contains(Package)));
                // The tick logs the next wake-up once it has started the due jobs.
                Assert.True(WaitFor(() =>
                {
                    string log = ReadLog();
                    // The search for the wake-up line starts after the execute line, so a wake-up
                    // line logged at startup does not count.
                    int execute = log.IndexOf("Execute '1' jobs");
                    return execute >= 0 && log.IndexOf("wakes up again", execute) > 0;
                }));
            }
        }

        [Fact]
        public void CalculateNextJobRun_SchedulesInstallOnlyOnceAutoUpdatesIsStored()
        {
            // With AutoUpdates off, the 3 s wait passes the stored time without any request
            // reaching the server.
            SetSettings(false, DateTime.Now.AddSeconds(2));

            using (var plugin = new PluginMain())
            {
                Thread.Sleep(3000);
                Assert.Empty(Requests);

                SetSettings(true, DateTime.Now.AddSeconds(2));
                // The new settings reach the running plug-in through this call.
                plugin.CalculateNextJobRun();

                Assert.True(WaitFor(() => Requests.Contains(Package)));
            }
        }

        [Fact]
        public void Start_WithoutConfigurationRules_SchedulesTheCheckAlone()
        {
            // Removing the connection and refreshing the section makes
            // GetConfigurationRulesConnection return null.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            ConnectionStringSettings rules = config.ConnectionStrings.ConnectionStrings["ConfigurationRules"];
            config.ConnectionStrings.ConnectionStrings.Remove(rules);
            config.Save();
            ConfigurationManager.RefreshSection("connectionStrings");
            try
            {
                using (new PluginMain())
                {
                    // With no settings store, the logged wake-up must start with tomorrow's date
                    // as DateTime.Today.AddDays(1) formats it.
                    Assert.Contains("wakes up again on '" + DateTime.Today.AddDays(1), ReadLog());
                }
            }
            finally
            {
                // The connection is restored even on failure, so later tests still find the
                // database.
                config.ConnectionStrings.ConnectionStrings.Add(new ConnectionStringSettings(rules.Name, rules.ConnectionString));
                config.Save();
                ConfigurationManager.RefreshSection("connectionStrings");
            }
        }

        [Fact]
        public void Dispose_StopsTheArmedTimer()
        {
            SetSettings(true, DateTime.Now.AddSeconds(2));

            // Disposed before the 2 s occurrence; a timer left armed would show up as a request
            // during the 3 s sleep.
            new PluginMain().Dispose();

            Thread.Sleep(3000);
            Assert.Empty(Requests);
        }

        [Fact]
        public void FailingJob_IsLogged()
        {
            // Version cannot parse this text, so the job throws, and the test expects the
            // exception to reach the log as ERROR.
            _latest = "not a version";
            SetSettings(true, DateTime.Now.AddSeconds(2));

            using (new PluginMain())
            {
                Assert.True(WaitFor(() => ReadLog().Contains("ERROR")));
            }
        }

        [Fact]
        public void CheckUpdateAction_IsTrueOnlyForANewerVersion()
        {
            Assert.True(new CheckUpdateAction().Execute());

            // A version equal to the installed one counts as no update, because the check needs a
            // strictly greater version.
            _latest = VersionInfo.FileVersion;
            Assert.False(new CheckUpdateAction().Execute());
        }

        [Fact]
        public void UpdateAction_InstallsANewerVersionAndFailsWhenTheInstallerRefuses()
        {
            Assert.True(new UpdateAction().Execute());
            Assert.Contains(Package, Requests);

            // An empty package file makes the installer refuse, so Execute must return false.
            _package = new byte[0];
            Assert.False(new UpdateAction().Execute());

            Requests.Clear();
            _latest = VersionInfo.FileVersion;
            Assert.True(new UpdateAction().Execute());
            // With no newer version there is no download: the version check is the only request.
            Assert.Equal(new[] { "/latest" }, Requests);
        }

        /// <summary>
        /// Creates the table from UpdateSettings.sql on first use, then overwrites AutoUpdates and
        /// Time in every row.
        /// </summary>
        private static void SetSettings(bool autoUpdates, DateTime time)
        {
            using (var connection = new SqliteConnection(FaxMakerConfiguration.GetConfigurationRulesConnection().ConnectionString))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = "SELECT count(*) FROM sqlite_master WHERE name = 'UpdateSettings'";
                // sqlite_master lists the database's tables, so a count of zero means the table
                // must still be created.
                if ((long)command.ExecuteScalar() == 0)
                {
                    command.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "UpdateSettings.sql"));
                    command.ExecuteNonQuery();
                }

                command.CommandText = "UPDATE UpdateSettings SET AutoUpdates = $autoUpdates, Time = $time";
                command.Parameters.AddWithValue("$autoUpdates", autoUpdates);
                // Only the time of day is stored, as 'HH:mm:ss', which the store reads back with
                // TimeSpan.Parse.
                command.Parameters.AddWithValue("$time", time.ToString("HH:mm:ss"));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// What the plug-in has logged since the test started.
        /// </summary>
        private string ReadLog()
        {
            // The file name is the plug-in logger's name plus '.log', in the test's base folder.
            return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "AS.Plugins.WCF.UpdateScheduler.log")).Substring(_logStart);
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times at 100 ms, about 10 s. The final check lets a condition met
            // during the last sleep still pass.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);

            return condition();
        }
    }
}
