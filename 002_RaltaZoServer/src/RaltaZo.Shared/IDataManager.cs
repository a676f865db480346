using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;

namespace RaltaZo.Shared
{
    // the service contract RaltaZo clients call: every public DataManager operation
    [ServiceContract]
    public interface IDataManager
    {
        [OperationContract]
        string GetLog();
        [OperationContract]
        MethodResult ClearLog();
        [OperationContract]
        bool TestConnection();
        [OperationContract]
        Tuple<KeyValuePair<string, int>, Dictionary<string, Dictionary<string, int>>, Enums.UserRole, DataTable> GetStartupInfo(SaveArg saveArg);
        [OperationContract]
        KeyValuePair<string, int> GetServerInfo(string connectString);
        [OperationContract]
        MethodResult DBlogin(string connectString, string userName);
        [OperationContract]
        MethodResult RunSqlScript(string script, string connectString);
        [OperationContract]
        DataTable GetBackupData(string connectString);
        [OperationContract]
        MethodResult SaveBackupSettings(bool backupAutomatic, int backupFrequency, string backupPath, string tempPath, bool backupOnServer, string connectString);
        [OperationContract]
        byte[] BackupDatabase(bool serverCopy, string connectString);
        [OperationContract]
        MethodResult BackupToServer(string connectString);
        [OperationContract]
        DataTable GetBackupFiles(string connectString);
        [OperationContract]
        DataTable GetBackupFileInfo(string connectString);
        [OperationContract]
        MethodResult RestoreDB(string backupFile, string dataDirectory, string connectString);
        [OperationContract]
        MethodResult RestoreDatabase(byte[] backupFile, string connectString);
        [OperationContract]
        DataTable DeleteBackupFiles(string[] backupFile, string connectString);
        [OperationContract]
        Enums.UserRole UserRole(SaveArg saveArg);
    }
}
