/*
 * Windows service that hosts DataManager as a WCF service. OnStart reads SBserver.xml from the
 * common application data folder through GetSettings, which fills the endpoint fields plus
 * Globals.SqlServer and Globals.ServerInfo. It then opens one ServiceHost with a named-pipe
 * endpoint when Ipc is set and one TCP endpoint per configured port. A missing file, unreadable
 * settings, no endpoints or any exception makes OnStart ask the service controller to stop the
 * service. OnStop closes the host, and AppendLog records progress in isolated storage, falling
 * back to the event log.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.ServiceProcess;
using System.ServiceModel;
using RaltaZo.Shared;
using RaltaZo.Server.Properties;
using System.Reflection;
using System.Xml;
using System.Collections.Generic;

using System.Threading;
using System.Configuration.Install;
using System.Security.Policy;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;

namespace RaltaZo.Server
{
    public class RaltaZoServer : ServiceBase
    {
        private ServiceHost host;
        /// <summary>
        /// Set from the settings file; true adds the local named-pipe endpoint.
        /// </summary>
        bool Ipc;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// True selects Windows-authenticated transport security for TCP; the settings file
        /// overwrites this default.
        /// </summary>
        bool Encrypt = true;
        /// <summary>
        /// TCP ports to listen on; replaced only when the settings file's Ports table has rows.
        /// </summary>
        private List<int> Ports = new List<int>();
        /// <summary>
        /// Seconds written into Globals.ServerInfo as the connection string's Timeout; 5 when the
        /// settings omit the column.
        /// </summary>
        private int Timeout = 5;

        public RaltaZoServer()
        {
            InitializeComponent();
            CanPauseAndContinue = false;
        }

        protected override void OnStart(string[] args)
        {
            bool stop = false;

            string settingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SBserver", "SBserver.xml");

            try
            {
                if (!File.Exists(settingsFile))
                {
                    AppendLog("RaltaZo server start aborted; missing settings file.");
                    stop = true;
                }
                else if (!GetSettings(settingsFile))
                {
                    stop = true;
                }
                else if (!Ipc && Ports.Count == 0)
                {
                    // With neither a pipe nor any port there would be no endpoint to host, so
                    // startup is abandoned.
                    stop = true;
                }
                else
                {
                    // Reader quotas raised to their maximum so large messages are not rejected by
                    // the default limits.
                    XmlDictionaryReaderQuotas readerQuotas = new XmlDictionaryReaderQuotas()
                    { MaxStringContentLength = int.MaxValue, MaxArrayLength = int.MaxValue, MaxBytesPerRead = int.MaxValue };
                    host = new ServiceHost(typeof(DataManager));
                    #region IPC
                    if (Ipc)
                    {
                        NetNamedPipeBinding binding
                            = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport)
                            { ReaderQuotas = readerQuotas };
                        binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
                        binding.MaxReceivedMessageSize = int.MaxValue;
                        // An infinite ReceiveTimeout keeps idle client sessions from being
                        // dropped.
                        binding.ReceiveTimeout = TimeSpan.MaxValue;
                        binding.MaxBufferPoolSize = int.MaxValue;
                        binding.MaxBufferSize = int.MaxValue;

                        host.AddServiceEndpoint(typeof(IDataManager), binding, @"net.pipe://localhost/DataManager");
                        //NamedPipe URI syntax: net.pipe://<serverName>/<serviceName>
                        //'serverName' can be replaced with the wildcard 'localhost'
                    }
                    #endregion

                    #region TCP
                    if (Ports.Count > 0)
                    {
                        NetTcpBinding binding;
                        // One binding instance is shared by every TCP endpoint added below.
                        if (Encrypt)
                        {
                            binding = new NetTcpBinding(SecurityMode.Transport);
                            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
                        }
                        else
                        {
                            binding = new NetTcpBinding(SecurityMode.None);
                        }
                        binding.ReaderQuotas = readerQuotas;
                        binding.ReceiveTimeout = TimeSpan.MaxValue;
                        binding.OpenTimeout = TimeSpan.MaxValue;
                        binding.MaxBufferPoolSize = int.MaxValue;
                        binding.MaxBufferSize = int.MaxValue;
                        binding.MaxConnections = int.MaxValue;
                        binding.MaxReceivedMessageSize = int.MaxValue;
                        // This later assignment wins, so the connection limit is 25 rather than
                        // int.MaxValue.
                        binding.MaxConnections = 25;
                        foreach (int port in Ports)
                        {
                            host.AddServiceEndpoint(typeof(IDataManager), binding, @"net.tcp://localhost:" + port.ToString() + "/DataManager");
                        }
                    }
                    #endregion

                    host.Open();
                }
            }
            catch (Exception e)
            {
                EventLog.WriteEntry("Error retrieving settings or opening RaltaZo service host: " + e.Message);
                AppendLog("Error starting RaltaZo server: " + e.Message);
                stop = true;
            }
            if (stop)
            {
                // Stops this service by name, which must match ServiceName in InitializeComponent;
                // OnStart itself still returns normally.
                ServiceController myController = new ServiceController("RaltaZoServer");
                myController.Stop();
            }
            else
            {
                AppendLog("RaltaZo Server started.");
                var assembly = Assembly.GetExecutingAssembly();
                var version = assembly.GetName().Version;
                // Stores the executing assembly's version as text in its four-part form.
                Globals.ServerVersion = String.Format("{0}", version);
            }
        }
        protected override void OnStop()
        {
            try
            {
                // host is still null when startup was abandoned before the host was created; the
                // finally block logs the stop even if Close throws.
                if (host != null)
                    host.Close();
            }
            finally
            {
                AppendLog("RaltaZo Server stopped.");
            }
        }
        /// <summary>
        /// Returns false after logging when the file can't be read or has no Server row; a missing
        /// Server or Ports table raises an exception here and also yields false.
        /// </summary>
        private bool GetSettings(string settingsFile)
        {
            DataSet SBserver = new DataSet("Settings");
            try
            {
                // ReadSchema takes column types from the schema in the file, so the casts below
                // need string SqlServer, bool Ipc and Encrypt, and int Timeout and port values.
                SBserver.ReadXml(settingsFile, XmlReadMode.ReadSchema);
                DataTable dt = SBserver.Tables["Server"];
                if (dt.Rows.Count > 0)
                {
                    // Only the first Server row is used.
                    DataRow dr = dt.Rows[0];
                    Globals.SqlServer = (string)dr["SqlServer"];
                    Ipc = (bool)dr["Ipc"];
                    Encrypt = (bool)dr["Encrypt"];
                    if (dt.Columns.Contains("Timeout"))
                    {
                        Timeout = (int)dr["Timeout"];
                    }
                    else
                    {
                        Timeout = 5;
                    }
                }
                else
                {
                    AppendLog("No server information in settings files.");
                    return false;
                }
                dt = SBserver.Tables["Ports"];
                if (dt.Rows.Count > 0)
                {
                    // Each port comes from its row's first column, and the new list replaces the
                    // earlier one.
                    Ports = new List<int>();
                    foreach (DataRow dr in dt.Rows)
                    {
                        Ports.Add((int)dr[0]);
                    }
                }
            }
            catch (Exception e)
            {
                AppendLog("Error reading settings file:  " + e.Message);
                return false;
            }
            // Built only after a successful read; SqlServer SQL1 with Timeout 5 gives
            // "Server=SQL1; Database=RaltaZo; Timeout=5;".
            Globals.ServerInfo = "Server=" + Globals.SqlServer + "; Database=RaltaZo; Timeout=" + Timeout.ToString() + ";";
            return true;
        }
        /// <summary>
        /// Writes a timestamped line to log.txt in the machine-scoped isolated store for this
        /// assembly; any failure goes to the event log instead of being thrown.
        /// </summary>
        void AppendLog(string msg)
        {
            try
            {
                using (IsolatedStorageFile file = IsolatedStorageFile.GetMachineStoreForAssembly())
                {
                    // An existing log is appended to; otherwise a new one is created.
                    if (file.FileExists("log.txt"))
                    {
                        using (var fileStream = new IsolatedStorageFileStream(@"log.txt", FileMode.Append, file))
                        {
                            using (StreamWriter writer = new StreamWriter(fileStream))
                            {
                                // The timestamp uses the current culture's short date and short
                                // time formats.
                                writer.WriteLine(DateTime.Now.ToShortDateString() + ", " + DateTime.Now.ToShortTimeString() + ":  " + msg);
                                writer.Close();
                            }
                        }
                    }
                    else
                    {
                        using (var fileStream = new IsolatedStorageFileStream(@"log.txt", FileMode.CreateNew, file))
                        {
                            using (StreamWriter writer = new StreamWriter(fileStream))
                            {
                                writer.WriteLine(DateTime.Now.ToShortDateString() + ", " + DateTime.Now.ToShortTimeString() + ":  " + msg);
                                writer.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EventLog.WriteEntry("RaltaZo service error writing to log: " + e.Message);
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// ServiceName must equal the name used by the stop request in OnStart and by the
        /// installer.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "RaltaZoServer";
        }
    }
}
