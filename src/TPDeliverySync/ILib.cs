/*
 * Declares the contract for a general helper service: settings lookup, error and transaction
 * logging, string and stream compression, HTTP GET and POST calls, certificate and network checks,
 * DataTable conversion and table maintenance. Only signatures are declared here, so all behaviour
 * comes from an implementing class.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


namespace TPDeliverySync
{
    interface ILib
    {
        void CheckServerName();
        string GetSqlConnectionString();
        void WriteErroLog(Exception ex);
        /// <summary>
        /// lFileName defaults to an empty string, so callers may leave it out.
        /// </summary>
        void WriteErroLog(string message, string lFileName= "");
        void CreateErroLog(string message, string lFileName = "");
        void CreateTransLog(string message, string lFileName = "");
        string CompressString(string text);
        string DecompressString(string compressedText);
        Stream Compress(Stream inputStream);
        Stream Decompress(Stream inputStream);
        string PostRequest(string ReqURL, string ReqString, string lUtype = "");
        string GetRequest(string URI, string ReqString, string lUtype = "");
        string PostRequestInvQr(string ReqURL, string ReqString, string lAuthToken, string lUtype = "");
        /// <summary>
        /// Has the parameter list and bool return of a .NET RemoteCertificateValidationCallback, so
        /// an implementation can be assigned as a TLS certificate callback.
        /// </summary>
        bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors);
        bool CheckStatusErr();
        bool CheckForInternetConnection();
        DataTable ConvertOfString(DataTable dt);
        DataTable ConvertNullToDefaulValue(DataTable dt);
        void AlterDataType(string lTable, string oldType, string newType);
        bool CheckTableExist(string lTableName, string lTableType = "T");
        void DeleteOldLogFiles();
        void DropTable(string ltableName);
        /// <summary>
        /// EvtType defaults to EventLogEntryType.Error when omitted.
        /// </summary>
        void CreateEventLog(string ServiceName, string message, System.Diagnostics.EventLogEntryType EvtType = EventLogEntryType.Error);
    }
}
