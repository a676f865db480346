/*
 * Implements a WCF data service, run as one shared instance serving concurrent calls, that
 * validates logins, gathers startup data and user roles, runs SQL scripts, and manages backups and
 * restores of the RaltaZo database. Every database call appends only the credentials taken from
 * the caller's connection string to a server prefix. A successful login can start a scheduled
 * backup, using backup settings cached in instance fields on the first login. Backups are written
 * by SQL Server into its default backup directory, either under dated names or as a fixed
 * RaltaZo.bak that is read back, gzip-compressed and bit-scrambled for the client; restore
 * reverses those steps. Most failures become MethodResult messages, null returns, or lines in a
 * log file kept in machine-level isolated storage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.IsolatedStorage;
using System.IO.Compression;
using System.ServiceModel;

using RaltaZo.Shared;

namespace RaltaZo.Server
{
    [ServiceBehavior( InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple )]
    partial class DataManager : IDataManager
    {
        /// <summary>
        /// Connection_InfoMessage adds to this during the ExecuteNonQuery call in RunSqlScript, so
        /// the handler and the executing call share one per-thread buffer rather than one field for
        /// the whole singleton.
        /// </summary>
        [ThreadStatic]
        private static string infoMessage;      // each calling thread its own: calls run side by side

        /// <summary>
        /// Writes one timestamped line ("date, time:  message") to log.txt in the machine store for
        /// this assembly, appending if the file exists and creating it otherwise.
        /// </summary>
        private void AppendLog( string msg )
        {
            // Every exception is swallowed, so a failure to log never breaks the operation that is
            // logging.
            try
            {
                using( IsolatedStorageFile isf = IsolatedStorageFile.GetMachineStoreForAssembly() )
                {
                    if( isf.FileExists( "log.txt" ) )
                    {
                        using( IsolatedStorageFileStream r = new IsolatedStorageFileStream( "log.txt",
                                                                    FileMode.Append, isf ) )
                        {
                            using( StreamWriter sw = new StreamWriter( r ) )
                            {
                                sw.WriteLine( DateTime.Now.ToShortDateString() + ", " + DateTime.Now.ToShortTimeString() + ":  " + msg );
                                sw.Close();
                            }
                        }
                    }
                    else
                    {
                        using( IsolatedStorageFileStream r = new IsolatedStorageFileStream( "log.txt", FileMode.CreateNew, isf ) )
                        {
                            using( StreamWriter sw = new StreamWriter( r ) )
                            {
                                sw.WriteLine( DateTime.Now.ToShortDateString() + ", " + DateTime.Now.ToShortTimeString() + ":  " + msg );
                                sw.Close();
                            }
                        }
                    }
                }
            }
            catch {}
        }

        /// <summary>
        /// Returns the whole log text; the same string carries the outcome of errors, so callers
        /// cannot tell log content from a failure message.
        /// </summary>
        public string GetLog()
        {
            string log;

            try
            {
                using( IsolatedStorageFile isf = IsolatedStorageFile.GetMachineStoreForAssembly() )
                {
                    // When no log exists, an empty log.txt is created and "No log file." is
                    // returned instead of an empty string.
                    if( isf.FileExists( "log.txt" ) )
                    {
                        using( IsolatedStorageFileStream r = new IsolatedStorageFileStream( "log.txt", FileMode.Open, isf ) )
                        {
                            using( StreamReader sr = new StreamReader( r ) )
                            {
                                log = sr.ReadToEnd();
                                sr.Close();
                            }
                        }
                    }
                    else
                    {
                        using( IsolatedStorageFileStream r = new IsolatedStorageFileStream( "log.txt", FileMode.CreateNew, isf ) )
                        {
                            log = "No log file.";
                        }
                    }
                }
            }
            catch( Exception e )
            {
                // Any storage error is returned in place of the log text.
                log = e.Message;
            }
            return log;
        }

        /// <summary>
        /// Empties the log by recreating the file; OK is false, with the exception text, only when
        /// that fails.
        /// </summary>
        public MethodResult ClearLog()
        {
            MethodResult mr = new MethodResult( true );

            using( IsolatedStorageFile isf = IsolatedStorageFile.GetMachineStoreForAssembly() )
            {
                try
                {
                    IsolatedStorageFileStream sw = isf.CreateFile( "log.txt" );          // on open, truncates the file, erasing all text
                    sw.Close();
                }
                catch( Exception e )
                {
                    mr.OK = false;
                    mr.Message = e.Message;
                }
            }

            return mr;
        }

        /// <summary>
        /// Has no work of its own: a client that gets true back has reached the service over its
        /// channel.
        /// </summary>
        public bool TestConnection()
        {
            return true;
        }

        // information needed when RaltaZo application first starts
        public Tuple<KeyValuePair<string, int>, Dictionary<string, Dictionary<string, int>>, Enums.UserRole, DataTable> GetStartupInfo( SaveArg saveArg )
        {
            // Defaults kept if the revision query fails: "Unknown" with revision 1.
            KeyValuePair<string, int> revision = new KeyValuePair<string, int>( "Unknown", 1 );
            DataTable shelters = new DataTable( "Shelters" );
            Dictionary<string, Dictionary<string, int>> lookupLists;
            Enums.UserRole userRole = Enums.UserRole.UnknownUser;
            int revisionNumber = 0;
            // One connection serves the revision query, the lookups and the shelters query;
            // UserRole opens its own connection.
            using( SqlConnection conn = new SqlConnection( Globals.ServerInfo + Credentials( saveArg.ConnectString ) ) )
            {
                using( SqlCommand cmd = conn.CreateCommand() )
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetRevisionNumber";

                    try
                    {
                        conn.Open();
                        // A NULL revision counts as revision 1; a query returning no row gives a
                        // null object, whose cast to int throws and lands in the catch.
                        object r = cmd.ExecuteScalar();
                        if( r == DBNull.Value )
                            revisionNumber = 1;
                        else
                            revisionNumber = (int)r;
                        revision = new KeyValuePair<string, int>( Globals.ServerVersion, revisionNumber );

                        lookupLists = Lookups.RetrieveLookups( conn );
                        // UserRole's first query has no catch of its own, so its failures also end
                        // up in the catch below and make the whole result null.
                        userRole = UserRole( saveArg );

                        // Reuses the same command, still of stored-procedure type, with only the
                        // procedure name changed.
                        cmd.CommandText = "proc_GetShelters";
                        using( SqlDataReader dr = cmd.ExecuteReader() )
                        {
                            shelters.Load( dr );
                            dr.Close();
                        }
                    }
                    catch( Exception e )
                    {
                        AppendLog( "Error retrieving startup data: " + e.Message );
                        // Setting null here both satisfies definite assignment and marks the
                        // failure tested after the connection closes.
                        lookupLists = null;
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            // Any failure in the steps above yields null rather than a partly filled tuple.
            if( lookupLists == null )
                return null;

            return new Tuple<KeyValuePair<string, int>, Dictionary<string, Dictionary<string, int>>, Enums.UserRole, DataTable>( revision, lookupLists, userRole, shelters );
        }

        // server version and revision number
        public KeyValuePair<string, int> GetServerInfo( string connectString )
        {
            // Revision 0 in the result means the query failed; 1 means the stored value was NULL.
            int revision = 0;

            using( SqlConnection conn = new SqlConnection( Globals.ServerInfo + Credentials( connectString ) ) )
            {
                using( SqlCommand cmd = conn.CreateCommand() )
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetRevisionNumber";
                    try
                    {
                        conn.Open();
                        object r = cmd.ExecuteScalar();
                        if( r == DBNull.Value )
                            revision = 1;
                        else
                            revision = (int)r;
                    }
                    catch
                    {
                        revision = 0;
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            return new KeyValuePair<string, int>( Globals.ServerVersion, revision );
        }

        // client login validation
        public MethodResult DBlogin( string connectString, string userName )
        {
            // Starts as a failure with an empty message; only a successful Open turns OK true.
            MethodResult mr = new MethodResult( false, "" );

            SqlConnection myConnection = new SqlConnection( Globals.ServerInfo + Credentials( connectString ) );
            try
            {
                // Opening the connection with the caller's credentials is the login check itself.
                myConnection.Open();
                mr.OK = true;
                AppendLog( userName + " successful login." );

                // On the first login into this shared instance the stored backup settings are read
                // into the instance fields; NULL columns leave the current field values in place,
                // and later logins reuse what was cached.
                if( firstLogin )
                {
                    firstLogin = false;
                    DataTable backupData = GetBackupData( connectString );
                    if( backupData != null )
                    {
                        // Only the first row of the settings is used.
                        DataRow dr = backupData.Rows[ 0 ];
                        if( dr[ "BackupAutomatic" ] != DBNull.Value )
                            backupAutomatic = ( bool )dr[ "BackupAutomatic" ];
                        if( dr[ "BackupFrequency" ] != DBNull.Value )
                            backupFrequency = ( int )dr[ "BackupFrequency" ];
                        if( dr[ "BackupDate" ] != DBNull.Value )
                            backupDate = ( ( DateTime )dr[ "BackupDate" ] ).Date;
                    }
                }

                // Backup is due once today reaches the last backup date plus the frequency in
                // days: with frequency 7, a backup dated on day 1 is repeated from day 8 on.
                if( backupAutomatic )
                {
                    try
                    {
                        if( DateTime.Today >= backupDate.AddDays( Convert.ToDouble( backupFrequency ) ) )
                        {
                            // A failed backup, whether reported through its MethodResult or
                            // thrown, does not turn a successful login into a failure; thrown
                            // errors are only logged.
                            BackupToServer( connectString );
                        }
                    }
                    catch( Exception e )
                    {
                        AppendLog( "Unable to perform automatic backup: " + e.Message );
                    }
                }
            }
            catch( SqlException e )
            {
                mr.OK = false;
                // Known SQL error numbers get fixed, user-facing messages; any other number passes
                // the exception text through.
                switch( e.Number )
                {
                    case 17:
                        mr.Message = "SQL Server:  '" + Globals.SqlServer + "' can't be found." +
                            "\n + Ensure the host computer is on line or\n'select the correct SQL instance from SBserver.";
                        break;

                    case 4060:
                        mr.Message = "RaltaZo is not installed on '" + Globals.SqlServer + ".'" + 
                            "\nInstall RaltaZo or select the appropriate server.";
                        break;

                    case 18452:
                        mr.Message = "Login failed; either incorrect user name/password," +
                            "\nor user does not have server privileges."; 
                        break;

                    case 18456:
                        mr.Message = "Login failed for user." +
                            "\nPlease check spelling of user name and password." +
                            "\nPasswords are case sensitive (check CAPS Lock).";
                        break;

                    default:
                        mr.Message = e.Message;
                        break;
                }
                // Failed logins are logged with the user name and the message sent back.
                AppendLog( "Unsuccessful login by " + userName + "." + Environment.NewLine + mr.Message);
            }
            catch( Exception e )
            {
                mr.Message = e.Message;
                mr.OK = false;
                AppendLog( "Unsuccessful login by " + userName + "." + Environment.NewLine + mr.Message );
            }
            finally
            {
                myConnection.Close();
            }

            return mr;
        }

        // Execute a batch of SQL scripts (though returning only the last 'select' statement, if applicable)
        public MethodResult RunSqlScript( string script, string connectString )
        {
            // Success unless an exception occurs or an error-level message arrives during
            // execution.
            MethodResult mr = new MethodResult( true );

            using( SqlConnection conn = new SqlConnection( serverInfo + Credentials( connectString ) ) )
            {
                // With FireInfoMessageEventOnUserErrors set, user errors are raised through
                // InfoMessage instead of as exceptions, so the handler must be attached before
                // execution for failures to be noticed.
                conn.InfoMessage += new SqlInfoMessageEventHandler( Connection_InfoMessage );
                conn.FireInfoMessageEventOnUserErrors = true;

                // The script runs through SMO's ServerConnection, whose ExecuteNonQuery can take a
                // script split into batches by GO lines.
                Microsoft.SqlServer.Management.Common.ServerConnection serverConnection =
                                    new Microsoft.SqlServer.Management.Common.ServerConnection( conn );
                Microsoft.SqlServer.Management.Smo.Server server = new Microsoft.SqlServer.Management.Smo.Server( serverConnection );

                try
                {
                    // Cleared before each run because the thread-static buffer keeps its text from
                    // an earlier call on the same thread.
                    infoMessage = "";
                    server.ConnectionContext.ExecuteNonQuery( script );
                    // Any collected error text marks the script as failed even though no exception
                    // was thrown.
                    if( infoMessage.Length > 0 )
                    {
                        mr.OK = false;
                        mr.Message = "Script execution failed." + Environment.NewLine + infoMessage;
                    }
                }
                catch( SqlException e )
                {
                    mr.OK = false;
                    mr.Message = "Script execution failed." + Environment.NewLine + e.Message;
                }
                catch( Microsoft.SqlServer.Management.Common.ExecutionFailureException e )
                {
                    mr.OK = false;
                    mr.Message = "Script execution failed." + Environment.NewLine + e.Message;
                }
                catch( Exception e )
                {
                    mr.OK = false;
                    mr.Message = "Script execution failed." + Environment.NewLine + e.Message;
                }
            }

            return mr;
        }

        // errors come as info messages (FireInfoMessageEventOnUserErrors); PRINT output, below severity 11, is no failure
        private void Connection_InfoMessage( object sender, SqlInfoMessageEventArgs e )
        {
            // Example: a PRINT message (class 0) is ignored, while an error of class 16 is added;
            // several errors are joined by new lines, the first without a leading one.
            foreach( SqlError error in e.Errors )
                if( error.Class > 10 )
                    infoMessage += ( infoMessage.Length > 0 ? Environment.NewLine : "" ) + error.Message;
        }

        /// <summary>
        /// Reads the stored backup settings through proc_GetBackupData; DBlogin reads
        /// BackupAutomatic, BackupFrequency and BackupDate from its first row.
        /// </summary>
        public DataTable GetBackupData( string connectString )
        {
            DataTable dt = new DataTable( "BackupData" );

            SqlConnection conn = new SqlConnection( Globals.ServerInfo + Credentials( connectString ) );
            try
            {
                conn.Open();
                using( SqlCommand cmd = conn.CreateCommand() )
                {
                    cmd.CommandText = "proc_GetBackupData";
                    cmd.CommandType = CommandType.StoredProcedure;
                    using( SqlDataReader dr = cmd.ExecuteReader() )
                    {
                        dt.Load( dr );
                        dr.Close();
                    }
                }
            }
            catch
            {
                // Any failure returns null, which DBlogin treats as "keep current settings".
                dt = null;
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Stores the backup options through proc_SaveBackupSettings; OK is false with the
        /// exception text if the call fails.
        /// </summary>
        public MethodResult SaveBackupSettings( bool backupAutomatic, int backupFrequency, string backupPath, string tempPath, bool backupOnServer, string connectString )
        {
            MethodResult mr = new MethodResult( true );

            using( SqlConnection conn = new SqlConnection( serverInfo + Credentials( connectString ) ) )
            {
                using( SqlCommand cmd = conn.CreateCommand() )
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_SaveBackupSettings";
                    cmd.Parameters.AddWithValue( "@BackupAutomatic", backupAutomatic );
                    cmd.Parameters.AddWithValue( "@BackupFrequency", backupFrequency );
                    cmd.Parameters.AddWithValue( "@BackupPath", backupPath );
                    cmd.Parameters.AddWithValue( "@TempPath", tempPath );
                    cmd.Parameters.AddWithValue( "@BackupOnServer", backupOnServer );

                    try
                    {
                        conn.Open();
                        cmd.ExecuteNonQuery();
                    }
                    catch( SqlException e )
                    {
                        mr.OK = false;
                        mr.Message = "Unable to save backup settings." + Environment.NewLine + e.Message;
                    }
                    catch( Exception e )
                    {
                        mr.OK = false;
                        mr.Message = "Unable to save backup settings." + Environment.NewLine + e.Message;
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return mr;
        }

        /// <summary>
        /// Returns the database as scrambled, gzip-compressed bytes, or null on any failure;
        /// RestoreDatabase undoes the steps in reverse order.
        /// </summary>
        public byte[] BackupDatabase( bool serverCopy, string connectString )
        {
            byte[] backupBytes = new byte[ 0 ];
            string backupFolder;

            try
            {
                // SMO reports the server's default backup directory; it is given a trailing
                // separator so file names can be appended directly.
                Microsoft.SqlServer.Management.Smo.Server server = new Microsoft.SqlServer.Management.Smo.Server(
                                            new Microsoft.SqlServer.Management.Common.ServerConnection( new SqlConnection( serverInfo + Credentials( connectString ) ) ) );
                backupFolder = server.BackupDirectory;
                if( !backupFolder.EndsWith( Path.DirectorySeparatorChar.ToString() ) )
                    backupFolder += Path.DirectorySeparatorChar;
            }
            catch( Exception e )
            {
                AppendLog( "Error retrieving default backup path: " + e.Message );
                return null;
            }

            // we have server and database names, no backup path
            if( backupFolder.Length == 1 )
                return null;

            // FORMAT overwrites any earlier RaltaZo.bak at this path, and COPY_ONLY keeps this
            // backup outside the normal backup sequence; single quotes in the folder are doubled
            // for the literal.
            string command = @"BACKUP DATABASE RaltaZo TO DISK = '" + EscapeSql( backupFolder ) + @"RaltaZo.bak' WITH FORMAT, COPY_ONLY, NAME = 'RaltaZo = Full Database Backup', SKIP";

            using( SqlConnection connection = new SqlConnection( serverInfo + Credentials( connectString ) ) )
            {
                try
                {
                    connection.Open();
                    using( SqlCommand cmd = connection.CreateCommand() )
                    {

                        // create the default backup, in the specified backup path
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = command;
                        cmd.ExecuteNonQuery();

                        // When asked, the fresh backup is also copied under the next free dated
                        // name; if BackupFileName finds no free name the copy is skipped without
                        // error.
                        if( serverCopy )
                        {
                            string serverBackupFile = BackupFileName( backupFolder );
                            if( serverBackupFile.Length > 0 )
                                File.Copy( backupFolder + "RaltaZo.bak", backupFolder + serverBackupFile );
                        }

                        // SQL Server itself reads the backup file back as a single binary value,
                        // so the bytes come from the path on the server's side.
                        command = "SELECT bck.* FROM OPENROWSET(BULK '" + EscapeSql( backupFolder ) + @"RaltaZo.bak', SINGLE_BLOB) bck";
                        using( SqlDataAdapter da = new SqlDataAdapter( command, connection ) )
                        {
                            DataSet ds = new DataSet();
                            da.Fill( ds );
                            backupBytes = ( byte[] )ds.Tables[ 0 ].Rows[ 0 ][ 0 ];
                        }

                        // The GZip stream must be closed before ToArray so its final compressed
                        // block is flushed into the memory stream.
                        MemoryStream stream = new MemoryStream();
                        GZipStream zipper = new GZipStream( stream, CompressionMode.Compress );
                        zipper.Write( backupBytes, 0, backupBytes.Length );
                        zipper.Close();
                        backupBytes = stream.ToArray();
                        stream.Close();

                        // The bits are split into two equal halves L and R (the count is a
                        // multiple of 8, so always even); the output is NOT(L xor R) followed by
                        // NOT R. Example with L=1100, R=1010: L xor R is 0110, negated 1001, NOT R
                        // is 0101, giving 1001 0101.
                        BitArray bitArray = new BitArray( backupBytes );
                        BitArray lhh = SubBits( bitArray, 0, bitArray.Length / 2 );      // most significant part of encrypted data
                        BitArray rhh = SubBits( bitArray, bitArray.Length / 2, bitArray.Length / 2 );

                        // BitArray.Xor and Not change the instance they are called on and return
                        // it, so lhh and bAnd refer to the same array after this line.
                        BitArray bAnd = lhh.Xor( rhh );        // exclusive OR
                        rhh = rhh.Not();
                        bAnd = bAnd.Not();
                        BitArray binary = ConcateBits( bAnd, rhh );

                        // The concatenated halves have the original bit count, so the byte array
                        // has the same length as the compressed data.
                        backupBytes = new byte[ binary.Length / 8 ];
                        binary.CopyTo( backupBytes, 0 );

                        // Runs only after every earlier step succeeded, so a failed backup leaves
                        // the stored date unchanged.
                        command = "UPDATE zsSettings SET BackupDate = GetDate()";        // if success; set date of backup
                        cmd.CommandText = command;
                        cmd.ExecuteNonQuery();
                    }
                }
                catch( SqlException e )
                {
                    backupBytes = null;
                    AppendLog( "Backup Error: " + e.Message );
                }
                catch( Exception e )
                {
                    backupBytes = null;
                    AppendLog( "Backup Error: " + e.Message );
                }
                finally
                {
                    connection.Close();
                }
            }

            return backupBytes;
        }

        /// <summary>
        /// Copies length bits beginning at start into a new array; start plus length must not
        /// exceed the source length.
        /// </summary>
        private BitArray SubBits( BitArray bits, int start, int length )
        {
            BitArray sb = new BitArray( length );
            for( int i = 0; i < sb.Length; i++ )
                sb[ i ] = bits[ i + start ];

            return sb;
        }

        /// <summary>
        /// Returns a new array holding all bits of lhh followed by all bits of rhh.
        /// </summary>
        private BitArray ConcateBits( BitArray lhh, BitArray rhh )
        {
            BitArray bits = new BitArray( lhh.Length + rhh.Length );
            for( int b = 0; b < lhh.Length; b++ )
                bits[ b ] = lhh[ b ];
            for( int b = 0; b < rhh.Length; b++ )
                bits[ b + lhh.Length ] = rhh[ b ];

            return bits;
        }

        // doubles single quotes so a value can sit inside a T-SQL string literal
        private static string EscapeSql( string value )
        {
            // Example: O'Brien becomes O''Brien; null stays null.
            return value == null ? null : value.Replace( "'", "''" );
        }

        // the caller's user name, password and pooling alone; server, database, security and the rest come from the settings
        private static string Credentials( string connectString )
        {
            // Example: from a caller string naming a server, a database, a user and a password,
            // only the user, the password and the pooling setting reach the returned string.
            SqlConnectionStringBuilder caller = new SqlConnectionStringBuilder( connectString );
            return new SqlConnectionStringBuilder { UserID = caller.UserID, Password = caller.Password, Pooling = caller.Pooling }.ConnectionString;
        }

        // make a local RaltaZo backup and copy to backup folder with dated name
        public MethodResult BackupToServer( string connectString )
        {
            // Unlike BackupDatabase, this writes only a dated file in the backup directory and
            // returns nothing but the outcome.
            MethodResult mr = new MethodResult( true );

            string backupFolder = "";
            string backupFile = "";

            try
            {
                Microsoft.SqlServer.Management.Smo.Server server = new Microsoft.SqlServer.Management.Smo.Server(
                                            new Microsoft.SqlServer.Management.Common.ServerConnection( new SqlConnection( Globals.ServerInfo + Credentials( connectString ) ) ) );
                backupFolder = server.BackupDirectory;
                if( !backupFolder.EndsWith( Path.DirectorySeparatorChar.ToString() ) )
                    backupFolder += Path.DirectorySeparatorChar;
                backupFile = BackupFileName( backupFolder );
            }
            catch( Exception e )
            {
                mr.OK = false;
                mr.Message = "Error retrieving default backup path." + Environment.NewLine + e.Message;
                return mr;
            }

            // we have server and database names, no backup path
            if( ( backupFolder.Length < 2 ) || ( backupFile.Length == 0 ) )
            {
                mr.OK = false;
                mr.Message = "Unable to determine backup path and/or backup file name.";
                return mr;
            }

            using( SqlConnection connection = new SqlConnection( Globals.ServerInfo + Credentials( connectString ) ) )
            {
                try
                {
                    connection.Open();

                    using( SqlCommand cmd = connection.CreateCommand() )
                    {
                        cmd.CommandText = @"BACKUP DATABASE RaltaZo TO DISK = '" + EscapeSql( backupFolder + backupFile ) + 
                                                @"' WITH FORMAT, COPY_ONLY, NAME = 'RaltaZo = Full Database Backup', SKIP";
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();

                        // Recording the date after a successful backup moves the next scheduled
                        // backup that DBlogin checks.
                        cmd.CommandText = "UPDATE zsSettings SET BackupDate = GetDate()";        // if success; set date of backup
                        cmd.ExecuteNonQuery();
                    }
                }
                catch( SqlException e )
                {
                    mr.OK = false;
                    mr.Message = "Backup failed." + Environment.NewLine + e.Message;
                }
                catch( Exception e )
                {
                    mr.OK = false;
                    mr.Message = "Backup failed." + Environment.NewLine + e.Message;
                }
                finally
                {
                    connection.Close();
                }
            }

            return mr;
        }

        // unique file names; but limited to first 100
        private string BackupFileName( string backupFolder )
        {
            // Builds the name RaltaZoBU-MMDDYY-N.bak with zero-padded month and day and the last
            // two digits of the year.
            string month = DateTime.Today.Month.ToString();
            if( month.Length == 1 )
                month = "0" + month;
            string day = DateTime.Today.Day.ToString();
            if( day.Length == 1 )
                day = "0" + day;
            string year = DateTime.Today.Year.ToString();
            year = year.Substring( 2, 2 );
            string backupFile = "RaltaZoBU-" + month + day + year + "-";

            bool fileExists = true;
            int fileIdx = 0;
            // Tries N = 1, 2, … and returns the first name not yet in the folder: if -1 and -2
            // exist, -3 is returned.
            do
            {
                fileIdx++;
                fileExists = File.Exists( backupFolder + backupFile + fileIdx.ToString() + ".bak" );
                // Once N passes 100 an empty string is returned, so only numbers 1 to 100 are ever
                // used.
                if( fileIdx > 100 )
                    return "";
            } while( fileExists );

            return backupFile + fileIdx.ToString() + ".bak";
        }

        // return list of local backup files for binding to backup combo box
        public DataTable GetBackupFiles( string connectString )                
        {
            // Display holds the bare file name and Value the full path, as pairs for a bound list.
            DataTable dt = new DataTable( "BackupFiles" );
            dt.Columns.Add( new DataColumn( "Display", typeof( string ) ) );
            dt.Columns.Add( new DataColumn( "Value", typeof( string ) ) );

            using( SqlConnection conn = new SqlConnection( serverInfo + Credentials( connectString ) ) )
            {
                Microsoft.SqlServer.Management.Common.ServerConnection servConn =
                                                        new Microsoft.SqlServer.Management.Common.ServerConnection( conn );
                Microsoft.SqlServer.Management.Smo.Server servr = new Microsoft.SqlServer.Management.Smo.Server( servConn );
                // The directory lookup sits outside the try, so a connection or SMO failure here
                // reaches the caller as an exception.
                string backupPath = servr.BackupDirectory;

                try
                {
                    string[] backupFiles = Directory.GetFiles( backupPath, "*.bak", SearchOption.TopDirectoryOnly );
                    if( backupFiles.Length != 0 )
                    {
                        for( int fileIdx = 0; fileIdx < backupFiles.Length; fileIdx++ )
                        {
                            // The fixed working file RaltaZo.bak, used by BackupDatabase and
                            // RestoreDatabase, is left out, matched without regard to case.
                            if( string.Compare( Path.GetFileName( backupFiles[ fileIdx ] ), "RaltaZo.Bak", true ) == 0 )
                                continue;
                            DataRow newRow = dt.NewRow();
                            newRow[ "Value" ] = backupFiles[ fileIdx ];
                            newRow[ "Display" ] = Path.GetFileName( backupFiles[ fileIdx ] );
                            dt.Rows.Add( newRow );
                        }
                    }
                }
                catch( Exception e )
                {
                    // On failure the table holds one row showing "<Access denied>", with the
                    // exception text in Value.
                    DataRow newRow = dt.NewRow();
                    newRow[ "Display" ] = "<Access denied>";
                    newRow[ "Value" ] = e.Message;
                    dt.Rows.Add( newRow );
                }
            }

            return dt;
        }

        // return a list of local backup files for binding to the backup files grid
        public DataTable GetBackupFileInfo( string connectString )
        {
            DataTable dt = new DataTable( "BackupFileInfo" );

            using( SqlConnection connection = new SqlConnection( serverInfo + Credentials( connectString ) ) )
            {
                Microsoft.SqlServer.Management.Common.ServerConnection servConn =
                                                        new Microsoft.SqlServer.Management.Common.ServerConnection( connection );
                Microsoft.SqlServer.Management.Smo.Server servr = new Microsoft.SqlServer.Management.Smo.Server( servConn );
                string backupPath = servr.BackupDirectory;
                // Folder is not set per row; its default value gives every row the backup
                // directory.
                dt.Columns.Add( new DataColumn( "Path", typeof( string ) ) );
                dt.Columns.Add( new DataColumn( "FileName", typeof( string ) ) );
                dt.Columns.Add( new DataColumn( "FileSize", typeof( string ) ) );
                dt.Columns.Add( new DataColumn( "Created", typeof( DateTime ) ) );
                dt.Columns.Add( new DataColumn( "Folder", typeof( string ) ) );
                dt.Columns[ "Folder" ].DefaultValue = backupPath;

                // Binary remoting format makes the table serialize in binary rather than XML form.
                dt.RemotingFormat = System.Data.SerializationFormat.Binary;

                DirectoryInfo di = new DirectoryInfo( backupPath );
                try
                {
                    FileInfo[] backupFiles = di.GetFiles( "*.bak", SearchOption.TopDirectoryOnly );
                    for( int i = 0; i < backupFiles.Length; i++ )
                    {
                        if( string.Compare( backupFiles[ i ].Name, "RaltaZo.bak", true ) == 0 )
                            continue;
                        DataRow row = dt.NewRow();
                        row[ "Path" ] = backupFiles[ i ].FullName;
                        row[ "FileName" ] = backupFiles[ i ].Name;
                        Int64 fileSize = backupFiles[ i ].Length;
                        // Sizes under 1024 bytes are shown as a plain byte count without a unit;
                        // larger ones as whole kilobytes, truncated: 1,536 bytes shows "1 KB",
                        // 2,048,000 bytes shows "2,000 KB".
                        if( fileSize < 1024 )
                            row[ "FileSize" ] = fileSize.ToString();
                        else
                        {
                            fileSize = fileSize / 1024;
                            row[ "FileSize" ] = fileSize.ToString( "#,##0" ) + " KB";
                        }
                        row[ "Created" ] = backupFiles[ i ].CreationTime;
                        dt.Rows.Add( row );
                    }
                }
                catch
                {
                    // On failure one placeholder row with FileName "Access denied" and today's
                    // date is returned instead of the list.
                    DataRow row = dt.NewRow();
                    row[ "Path" ] = "";
                    row[ "FileName" ] = "Access denied";
                    row[ "FileSize" ] = "";
                    row[ "Created" ] = DateTime.Today;
                    dt.Rows.Add( row );
                }
                finally
                {
                    connection.Close();
                }
            }

            return dt;
        }

        /// <summary>
        /// Restores the database from a backup file path on the server; a non-empty dataDirectory
        /// must end with a separator, since the data and log file names are appended directly.
        /// </summary>
        public MethodResult RestoreDB( string backupFile, string dataDirectory, string connectString )
        {
            // Connects to master so this connection does not hold the database being replaced;
            // only the caller's credentials are appended.
            string masterConnect = "Server=" + Globals.SqlServer + "; Database=Master; Connection Timeout=5;";
            string restore = @"RESTORE DATABASE RaltaZo FROM DISK = '" + EscapeSql( backupFile ) + @"'";
            // With a data directory, the logical files 'RaltaZo' and 'RaltaZo_log' are moved to
            // RaltaZo.mdf and RaltaZo.ldf there; REPLACE overwrites the existing database in both
            // cases.
            if( dataDirectory.Length > 0 )
                restore = restore + " WITH MOVE 'RaltaZo' TO '" + EscapeSql( dataDirectory ) + @"RaltaZo.mdf'" +
                                  ", MOVE 'RaltaZo_log' TO '" + EscapeSql( dataDirectory ) + @"RaltaZo.ldf', REPLACE";
            else
                restore += " WITH REPLACE";

            MethodResult mr = new MethodResult( true );

            using( SqlConnection conn = new SqlConnection( masterConnect + Credentials( connectString ) ) )
            {
                using( SqlCommand cmd = conn.CreateCommand() )
                {
                    cmd.CommandType = CommandType.Text;
                    // Single-user mode rolls back other sessions after 2 seconds so the restore
                    // can take exclusive access.
                    cmd.CommandText = "ALTER DATABASE RaltaZo SET SINGLE_USER WITH ROLLBACK AFTER 2";
                    try
                    {
                        conn.Open();
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = restore;
                        cmd.ExecuteNonQuery();
                    }
                    catch( SqlException e )
                    {
                        mr.OK = false;
                        mr.Message = "RaltaZo restore operation failed." + Environment.NewLine + e.Message;
                    }
                    catch( Exception e )
                    {
                        mr.OK = false;
                        mr.Message = "RaltaZo restore operation failed." + Environment.NewLine + e.Message;
                    }
                    finally
                    {
                        // The database is returned to multi-user mode whether or not the restore
                        // succeeded, as long as the connection is still open.
                        cmd.CommandText = "ALTER DATABASE RaltaZo SET MULTI_USER";
                        if( conn.State == ConnectionState.Open )
                            cmd.ExecuteNonQuery();
                        conn.Close();
                    }

                    // database restore complete, get latest version info (allow two attempts in case database takes a while to become available)
                    for( int i = 0; i < 2; i++ )
                    {
                        // Switches the same connection object to the server prefix used elsewhere
                        // in this class; it is reopened and closed on each pass.
                        conn.ConnectionString = serverInfo + Credentials( connectString );
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "proc_GetRevisionNumber";
                        try
                        {
                            conn.Open();
                            // The revision result is discarded and errors are swallowed; the call
                            // only touches the restored database, up to twice.
                            cmd.ExecuteScalar();
                        }
                        catch
                        {
                            conn.Close();
                        }
                        finally
                        {
                            if( conn.State == ConnectionState.Open )
                                conn.Close();
                        }
                    }
                }
            }
            return mr;
        }

        /// <summary>
        /// Reverses BackupDatabase: unscrambles the bits, gunzips them, writes RaltaZo.bak to the
        /// server's backup directory and restores from it.
        /// </summary>
        public MethodResult RestoreDatabase( byte[] backupFile, string connectString )
        {
            MethodResult mr = new MethodResult( true );

            try
            {
                // With the encoded halves A = NOT(L xor R) and B = NOT R, negating both gives L
                // xor R and R, and xor-ing them yields L. Example: from 1001 0101, NOT gives 0110
                // and 1010, and 0110 xor 1010 gives 1100, so the output is 1100 1010.
                BitArray bitArray = new BitArray( backupFile );
                BitArray lhh = SubBits( bitArray, 0, bitArray.Length / 2 ).Not();
                BitArray rhh = SubBits( bitArray, bitArray.Length / 2, bitArray.Length / 2 );
                rhh = rhh.Not();

                BitArray bAnd = lhh.Xor( rhh );        // exclusive OR
                BitArray binary = ConcateBits( bAnd, rhh );

                backupFile = new byte[ binary.Length / 8 ];
                binary.CopyTo( backupFile, 0 );

                MemoryStream stream = new MemoryStream();
                stream.Write( backupFile, 0, backupFile.Length );
                stream.Position = 0;
                // leaveOpen is true, so the memory stream is closed on its own below.
                GZipStream unzipper = new GZipStream( stream, CompressionMode.Decompress, true );
                MemoryStream backupStream = new MemoryStream();
                // The read buffer is sized to the compressed length; the loop copies chunks until
                // Read returns 0, so output of any size is collected.
                byte[] unzippedBytes = new byte[stream.Length];
                int c;
                while( ( c = unzipper.Read( unzippedBytes, 0, unzippedBytes.Length ) ) != 0 )
                {
                    backupStream.Write( unzippedBytes, 0, c );
                }
                stream.Close();
                unzipper.Close();

                byte[] dbBackup = backupStream.ToArray();
                backupStream.Close();

                Microsoft.SqlServer.Management.Smo.Server server = new Microsoft.SqlServer.Management.Smo.Server(
                    new Microsoft.SqlServer.Management.Common.ServerConnection( new SqlConnection( serverInfo + Credentials( connectString ) ) ) );
                string backupFolder = server.BackupDirectory;
                // The restored data files go to the DATA folder under the instance's install data
                // directory, with the trailing separator RestoreDB expects.
                string dataDirectory = Path.Combine( server.InstallDataDirectory, "DATA" ) + Path.DirectorySeparatorChar;
                if( !backupFolder.EndsWith( Path.DirectorySeparatorChar.ToString() ) )
                    backupFolder += Path.DirectorySeparatorChar;
                string backupPath = backupFolder + @"RaltaZo.bak";
                // Overwrites the working file RaltaZo.bak in the backup directory before restoring
                // from it.
                File.WriteAllBytes( backupPath, dbBackup );            // write the decompressed backup file

                // The outcome of RestoreDB replaces the initial result; only exceptions before it
                // produce the "Error restoring" message.
                mr = RestoreDB( backupPath, dataDirectory, connectString );
            }
            catch( Exception e )
            {
                mr.OK = false;
                mr.Message = "Error restoring RaltaZo." + Environment.NewLine + e.Message;
            }

            return mr;
        }

        public DataTable DeleteBackupFiles( string[] backupFile, string connectString )
        {
            DataTable dt = new DataTable( "BackupFileInfo" );

            try
            {
                // Path.GetFileName drops any directory part of each name, so only names within the
                // backup directory are removed.
                string backupFolder = new Microsoft.SqlServer.Management.Smo.Server(
                    new Microsoft.SqlServer.Management.Common.ServerConnection( new SqlConnection( serverInfo + Credentials( connectString ) ) ) ).BackupDirectory;
                for( int i = 0; i < backupFile.Length; i++ )
                    File.Delete( Path.Combine( backupFolder, Path.GetFileName( backupFile[ i ] ) ) );     // only files in the backup folder
            }
            finally
            {
                // The list is rebuilt even after a failed delete; with no catch, such an exception
                // still reaches the caller once this finally runs, and the rebuilt table is then
                // not returned.
                dt = GetBackupFileInfo( connectString );
            }

            return dt;
        }

        // see if the SqlLogin login has sysadmin rights or has a RaltaZo user role
        public Enums.UserRole UserRole( SaveArg saveArg )
        {
            // Checks server-level sysadmin membership first, then the database role; UnknownUser
            // is returned when neither applies.
            Enums.UserRole role = Enums.UserRole.UnknownUser;

            using( SqlConnection conn = new SqlConnection( Globals.ServerInfo + Credentials( saveArg.ConnectString ) ) )
            {
                using( SqlCommand cmd = conn.CreateCommand() )
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "sp_helpsrvrolemember";
                    cmd.Parameters.AddWithValue( "@srvrolename", "sysadmin" );
                    // This first query has no catch, so its failures reach the caller.
                    try
                    {
                        conn.Open();
                        using( SqlDataReader dr = cmd.ExecuteReader() )
                        {
                            while( dr.Read() )
                            {
                                // Member names are compared without regard to case; a match ends
                                // the search with AdminUser.
                                if( string.Compare( ( string )dr[ "MemberName" ], saveArg.UserName, true ) == 0 )
                                {
                                    role = Enums.UserRole.AdminUser;
                                    break;
                                }
                            }
                            dr.Close();
                        }
                    }
                    finally
                    {
                        conn.Close();
                    }

                    // A sysadmin is returned here, without the database role lookup.
                    if( role != Enums.UserRole.UnknownUser )
                        return role;

                    // Clears the sysadmin parameter before the same command is reused for
                    // sp_helpuser in the connection's own database.
                    cmd.Parameters.Clear();
                    cmd.CommandText = "sp_helpuser";
                    cmd.Parameters.AddWithValue( "@name_in_db", saveArg.UserName );
                    try
                    {
                        conn.Open();
                        using( SqlDataReader dr = cmd.ExecuteReader() )
                        {
                            if( dr.HasRows )
                            {
                                // Only the first row is read; its second column, which sp_helpuser
                                // fills with the role name, selects the role, and names not listed
                                // map to UnknownUser.
                                dr.Read();
                                switch( ( string ) dr[ 1 ] )
                                {
                                    case "HotlineUser":
                                        role = Enums.UserRole.Hotline;
                                        break;
                                    case "ReadOnlyUser":
                                        role = Enums.UserRole.ReadOnly;
                                        break;
                                    case "LimitedUser":
                                        role = Enums.UserRole.Limited;
                                        break;
                                    case "StaffDataUser":
                                        role = Enums.UserRole.Staff;
                                        break;
                                    case "ClientDataUser":
                                        role = Enums.UserRole.Client;
                                        break;
                                    default:
                                        role = Enums.UserRole.UnknownUser;
                                        break;
                                }
                                dr.Close();
                            }
                            else
                                role = Enums.UserRole.UnknownUser;
                        }
                    }
                    catch
                    {
                        // Any failure of the role lookup yields UnknownUser rather than an
                        // exception.
                        role = Enums.UserRole.UnknownUser;
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            return role;
        }
    }
}
