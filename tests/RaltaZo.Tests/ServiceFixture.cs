/*
 * Builds the shared environment for the "Service" test collection. It takes a free loopback port,
 * starts the SQL Server process from the repository's stubs build on a fresh temporary data
 * folder, and waits until that process reports it is listening. It then rewrites the machine-wide
 * settings file to point at that port and at a new service port, starts the server inside the test
 * process, and opens a net.tcp channel to it. The order matters, because the server reads the
 * settings at start. Dispose works in reverse order. The assembly attribute turns off parallel
 * test runs, because every test shares this one settings file, database and service.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Xml;
using RaltaZo.Server;
using RaltaZo.Shared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RaltaZo.Tests
{
    // the SQL Server stand-in and the service, started once, and a net.tcp client of the service
    public class ServiceFixture : IDisposable
    {
        /// <summary>
        /// The SQL process is launched with this login and password, and every connect string uses
        /// the same pair, so the two must stay in step.
        /// </summary>
        public const string Login = "sa";
        public const string Password = "Secret#1";
        /// <summary>
        /// The file sits in the machine-wide application data folder, not the test folder, so any
        /// host started on this machine reads whatever was written there last.
        /// </summary>
        public static readonly string SettingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SBserver", "SBserver.xml");

        /// <summary>
        /// Holds only the user and password. The server address comes from the settings file, not
        /// from this string.
        /// </summary>
        public string ConnectString { get { return "User ID=" + Login + ";Password=" + Password + ";"; } }
        /// <summary>
        /// A new SaveArg is built on each read, so a test that changes one does not affect others.
        /// </summary>
        public SaveArg Arg { get { return new SaveArg { UserName = Login, ConnectString = ConnectString }; } }
        /// <summary>
        /// Same user with a password the SQL process rejects, used to reach the server's
        /// failed-login answers.
        /// </summary>
        public SaveArg WrongPasswordArg { get { return new SaveArg { UserName = Login, ConnectString = "User ID=" + Login + ";Password=wrong;" }; } }
        public string DataFolder { get; private set; }
        public int SqlPort { get; private set; }
        public IDataManager Client { get; private set; }

        private readonly Process sqlServer;
        private readonly Host host;
        private readonly ChannelFactory<IDataManager> factory;

        public ServiceFixture()
        {
            // The GUID in "N" form (32 hex digits) gives each fixture its own data folder, which
            // Dispose deletes.
            DataFolder = Path.Combine(Path.GetTempPath(), "raltazo-tests-" + Guid.NewGuid().ToString("N"));
            SqlPort = FreePort();
            // Returns only after the process prints its "listening" line, so the server never
            // starts against a database that is not up yet.
            sqlServer = StartSqlServer(DataFolder, SqlPort);

            // StartHost writes the settings file using SqlPort, so SqlPort must be set before this
            // call.
            host = StartHost(out factory);
            Client = factory.CreateChannel();
        }

        // a service host on a new port, and a client of it
        private Host StartHost(out ChannelFactory<IDataManager> channelFactory)
        {
            int port = FreePort();
            // The settings must be on disk before Start, because the server reads them during
            // OnStart.
            WriteSettings(SqlPort, port);
            Host started = new Host();
            started.Start();

            // The binding sends without security. Its size limits and reader quotas are raised to
            // their maximum so large report DataSets fit in one message, and the two-minute send
            // timeout allows for slow report queries.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None)
            {
                MaxReceivedMessageSize = int.MaxValue,
                ReaderQuotas = XmlDictionaryReaderQuotas.Max,
                SendTimeout = TimeSpan.FromMinutes(2)
            };
            channelFactory = new ChannelFactory<IDataManager>(binding, new EndpointAddress("net.tcp://localhost:" + port + "/DataManager"));
            return started;
        }

        /// <summary>
        /// Starts a second host on another port and overwrites the shared settings file with that
        /// port. The caller owns the returned host and must stop it. Dispose does not touch it or
        /// its channel factory.
        /// </summary>
        public Host StartAnotherHost(out IDataManager client)
        {
            Host started = StartHost(out ChannelFactory<IDataManager> channelFactory);
            client = channelFactory.CreateChannel();
            return started;
        }

        /// <summary>
        /// Walks up from the test binaries until a folder holds RaltaZo.slnx. If no folder up to
        /// the root has it, dir becomes null and the loop throws.
        /// </summary>
        public static string RepositoryRoot()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "RaltaZo.slnx")))
                dir = dir.Parent;
            return dir.FullName;
        }

        private static Process StartSqlServer(string dataFolder, int port)
        {
            // The build configuration is the name of the folder above the target-framework folder.
            // For example, ".../bin/Debug/net10.0/" is trimmed to ".../bin/Debug/net10.0", whose
            // parent is "Debug". The trailing separator is trimmed so that net10.0, not an empty
            // segment, counts as the last folder.
            string configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
            string dll = Path.Combine(RepositoryRoot(), "stubs", "SqlServer", "bin", configuration, "net10.0", "SqlServer.dll");
            // The paths are quoted so folders with spaces survive as single arguments. Standard
            // output is redirected so the readiness line can be read below.
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + dll + "\" --port " + port + " --data \"" + dataFolder + "\" --login " + Login + " --password " + Password)
            { UseShellExecute = false, RedirectStandardOutput = true };
            Process process = Process.Start(start);
            string line;
            // Reads lines until one starts with "listening". A null line means the output closed
            // before that, so the process ended without becoming ready.
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("listening"))
            {
            }
            if (line == null)
                throw new InvalidOperationException("SQL Server stand-in did not start: " + dll);
            return process;
        }

        public static void WriteSettings(int sqlPort, int port)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            // The template SBserver.xml copied beside the test binaries is the source, and it is
            // rewritten into SettingsFile each time.
            string shipped = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SBserver.xml"));
            // Plain text replacement of the template's SQL address and service port. If the
            // template does not contain these exact strings, that value is left unchanged without
            // any error.
            File.WriteAllText(SettingsFile, shipped.Replace("127.0.0.1,14330", "127.0.0.1," + sqlPort).Replace("<Port>8731</Port>", "<Port>" + port + "</Port>"));
        }

        private static int FreePort()
        {
            // Port 0 lets the operating system pick a free loopback port, which is read back once
            // the listener has started. The listener is then stopped so the caller can bind that
            // port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Abort drops the channel at once instead of waiting for a graceful close.
            factory.Abort();
            host.Stop();
            if (!sqlServer.HasExited)
                sqlServer.Kill();
            // Only IOException is swallowed, for example while the data folder's files are still
            // held. Other exceptions propagate.
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }

        // the service as mono-service runs it: through its own OnStart and OnStop
        public class Host : RaltaZoServer
        {
            public void Start()
            {
                OnStart(new string[0]);
            }
            /// <summary>
            /// `new` hides the inherited Stop member, so Stop called through a Host variable goes
            /// straight to OnStop.
            /// </summary>
            public new void Stop()
            {
                OnStop();
            }
        }
    }

    /// <summary>
    /// Binds the name "Service" to ServiceFixture, so xUnit builds one fixture for all classes in
    /// the collection and disposes it after the last of them.
    /// </summary>
    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
