/*
 * Run is the entry point for each test. In the test runner it relaunches the test assembly through
 * dotnet, naming the test's class and method, with a new temporary folder as XDG_DATA_HOME and a
 * flag variable set. In that child process, Program.Main initialises the platform, fixes the
 * culture and invokes the test method. The method calls Run again, which now sees the flag and
 * runs the body on the platform main loop. The parent fails the test when the child overruns or
 * exits non-zero, reporting the child's output. The other helpers repeat shared phone steps and
 * talk to the local database servers.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MobileInventory.Device;
using MobileInventory.Models;
using Xunit;

namespace MobileInventory.Tests
{
    /// <summary>
    /// The app keeps its database connection, DependencyService and Application in statics, so each
    /// test runs in a process of its own, on the phone's main loop, with a fresh data folder.
    /// </summary>
    public abstract class IsolatedTest
    {
        /// <summary>
        /// Set to "1" only in the relaunched process, which tells Run to execute the body instead
        /// of spawning.
        /// </summary>
        private const string ChildFlag = "MOBILEINVENTORY_TEST_CHILD";

        /// <summary>
        /// Without inlining, Run keeps its own frame, so StackFrame(1) is the calling test method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static void Run(Func<Task> body, [CallerMemberName] string test = null)
        {
            if (Environment.GetEnvironmentVariable(ChildFlag) == "1")
            {
                // Inside the child, the body runs on the main loop with a 90-second limit.
                Platform.Loop.Run(body, TimeSpan.FromSeconds(90));
                return;
            }
            // The caller's declaring type and CallerMemberName become args[0] and args[1] of
            // Program.Main.
            var type = new StackFrame(1).GetMethod().DeclaringType;
            var dataFolder = Directory.CreateTempSubdirectory("mobileinventory-test-").FullName;
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            // The assembly path comes first, so dotnet runs this assembly's Main with the class
            // and method after it.
            foreach (var arg in new[] { Assembly.GetExecutingAssembly().Location, type.FullName, test })
                start.ArgumentList.Add(arg);
            start.Environment["XDG_DATA_HOME"] = dataFolder;
            start.Environment[ChildFlag] = "1";
            using var child = Process.Start(start);
            // Both streams are read asynchronously before waiting, so a full pipe cannot stall the
            // child.
            var output = child.StandardOutput.ReadToEndAsync();
            var errors = child.StandardError.ReadToEndAsync();
            // The 120-second wait is longer than the child's own 90-second limit, so the child
            // normally reports its own timeout.
            Assert.True(child.WaitForExit(120_000), "the test's process did not end");
            Assert.True(child.ExitCode == 0, output.Result + errors.Result);
            // Reached only when both checks pass; otherwise the data folder stays on disk.
            Directory.Delete(dataFolder, true);
        }

        /// <summary>Opens a new list, "Count A", on its batch tab.</summary>
        protected static void NewListOnBatchTab(Phone phone)
        {
            phone.Execute("tap addListFab");
            phone.Execute("type nameEntry Count A");
            phone.Execute("tap NEXT ACTION");
            phone.Execute("tap Batch entry");
        }

        /// <summary>Exports the first list through the default export configuration; the screen after.</summary>
        protected static string ExportFirstList(Phone phone)
        {
            phone.Execute("tap \uf142");
            phone.Execute("tap Export action");
            return phone.Execute("tap Export");
        }

        /// <summary>The PostgreSQL and MariaDB servers that .ci/run starts on this machine.</summary>
        protected static DbConnection Open(ImportExportConfigurationProvider provider)
        {
            // Same servers and credentials that Server puts into configurations for the app to
            // use.
            var connection = provider == ImportExportConfigurationProvider.MySQL
                ? (DbConnection)new MySqlConnector.MySqlConnection("Server=127.0.0.1;Port=3306;Database=stock;User ID=root;Password=inventory")
                : new Npgsql.NpgsqlConnection("Host=127.0.0.1;Port=5432;Database=stock;Username=postgres;Password=inventory");
            connection.Open();
            return connection;
        }

        /// <summary>Runs <paramref name="sql"/> and gives back each row's columns joined by ';'.</summary>
        protected static List<string> Query(ImportExportConfigurationProvider provider, string sql)
        {
            using var connection = Open(provider);
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            using var reader = command.ExecuteReader();
            var rows = new List<string>();
            while (reader.Read())
                rows.Add(string.Join(";", Enumerable.Range(0, reader.FieldCount).Select(i => System.Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture))));
            return rows;
        }

        /// <summary>
        /// The address carries its port after a colon, which the connection-string builder splits
        /// into Port.
        /// </summary>
        protected static ConfigurationSQL Server(ImportExportConfigurationProvider provider, string table) => provider == ImportExportConfigurationProvider.MySQL
            ? new ConfigurationSQL { Server = "127.0.0.1:3306", Database = "stock", Username = "root", Password = "inventory", Table = table }
            : new ConfigurationSQL { Server = "127.0.0.1:5432", Database = "stock", Username = "postgres", Password = "inventory", Table = table };

        /// <summary>Waits on the main loop until <paramref name="condition"/> holds.</summary>
        protected static async Task WaitFor(Func<bool> condition, int seconds = 20)
        {
            var clock = Stopwatch.StartNew();
            // Polls every 20 ms and fails with an assertion once the limit passes without the
            // condition holding.
            while (!condition())
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out waiting");
                await Task.Delay(20);
            }
        }
    }

    public static class Program
    {
        /// <summary>A test's own process: the test class and method to run.</summary>
        public static int Main(string[] args)
        {
            Platform.Init();
            // Fixing en-US keeps formatted numbers and resource texts the same as those the tests
            // compare against.
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
            try
            {
                var type = typeof(Program).Assembly.GetType(args[0]);
                // The test method is invoked on a fresh instance; its Run call sees the flag and
                // runs the body.
                type.GetMethod(args[1]).Invoke(Activator.CreateInstance(type), null);
                return 0;
            }
            catch (Exception error)
            {
                // Reflection wraps the test's exception, so the inner one is printed to show the
                // real failure.
                Console.Error.WriteLine((error as TargetInvocationException)?.InnerException ?? error);
                return 1;
            }
        }
    }
}
