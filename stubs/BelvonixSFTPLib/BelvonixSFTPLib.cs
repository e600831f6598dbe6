// Stand-in for the BelvonixSFTPLib SFTP library, which no registry serves. It holds only the
// members that BrisaVo calls, and each hands its work on to SSH.NET (Renci.SshNet).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelvonixSFTPLib.Sftp;

namespace BelvonixSFTPLib
{
    public class ConnectionInfo
    {
        internal readonly Renci.SshNet.ConnectionInfo Inner;

        protected ConnectionInfo(Renci.SshNet.ConnectionInfo inner)
        {
            Inner = inner;
        }
    }

    public class PasswordConnectionInfo : ConnectionInfo
    {
        public PasswordConnectionInfo(string host, int port, string username, string password)
            : base(new Renci.SshNet.PasswordConnectionInfo(host, port, username, password))
        {
        }
    }

    public class PrivateKeyFile
    {
        internal readonly Renci.SshNet.PrivateKeyFile Inner;

        public PrivateKeyFile(Stream privateKey)
        {
            Inner = new Renci.SshNet.PrivateKeyFile(privateKey);
        }
    }

    public class PrivateKeyConnectionInfo : ConnectionInfo
    {
        public PrivateKeyConnectionInfo(string host, int port, string username, params PrivateKeyFile[] keyFiles)
            : base(new Renci.SshNet.PrivateKeyConnectionInfo(host, port, username, keyFiles.Select(k => k.Inner).ToArray()))
        {
        }
    }

    public class SftpClient : IDisposable
    {
        private readonly Renci.SshNet.SftpClient client;

        public SftpClient(ConnectionInfo connectionInfo)
        {
            client = new Renci.SshNet.SftpClient(connectionInfo.Inner);
        }

        public void Connect() => client.Connect();

        public void Disconnect() => client.Disconnect();

        public void Dispose() => client.Dispose();

        public void DownloadFile(string path, Stream output) => client.DownloadFile(path, output);

        public void UploadFile(Stream input, string path) => client.UploadFile(input, path);

        public void DeleteFile(string path) => client.DeleteFile(path);

        public void DeleteDirectory(string path) => client.DeleteDirectory(path);

        public void CreateDirectory(string path) => client.CreateDirectory(path);

        public IEnumerable<SftpFile> ListDirectory(string path) =>
            client.ListDirectory(path).Select(f => new SftpFile(f.FullName, f.IsDirectory, f.LastWriteTime)).ToList();
    }
}

namespace BelvonixSFTPLib.Sftp
{
    public class SftpFile
    {
        internal SftpFile(string fullName, bool isDirectory, DateTime lastWriteTime)
        {
            FullName = fullName;
            IsDirectory = isDirectory;
            LastWriteTime = lastWriteTime;
        }

        public string FullName { get; }

        public bool IsDirectory { get; }

        public DateTime LastWriteTime { get; }
    }
}
