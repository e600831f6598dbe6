/*
 * Gives COM clients SFTP file and directory operations through one registered class that
 * implements a dispatch interface. Each public method first normalizes the port and host. It then
 * builds either a password connection or a private-key connection, opens an SftpClient for a
 * single operation and disconnects. Results come back as strings: empty on success, the exception
 * message on failure, or a fixed text when an upload is refused for size. No state is kept between
 * calls, so the methods can be called in any order; ListDirectory also writes its result to an XML
 * file.
 */
namespace BrisaVo
{
    using Renci.SshNet;
    using Renci.SshNet.Sftp;
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// The DispId values are the member numbers that late-bound COM callers dispatch by, so
    /// renumbering them changes which method an existing caller reaches.
    /// </summary>
    [Guid("D6D4D9B3-B2BD-4678-AE4D-E61690F5D66D")]
    public interface BrisaVoInterface
    {
        [DispId(1)]
        string DownloadFromSFTP(string _url, int _port, string _userName, string _password, string _sourceFileName, string _targetFileName, string _certFile);
        [DispId(2)]
        string UploadToSFTP(string _url, int _port, string _userName, string _password, string _sourceFileName, string _targetFileName, string _certFile);
        [DispId(3)]
        string DeleteFile(string _url, int _port, string _userName, string _password, string _fileName, string _certFile);
        [DispId(4)]
        string DeleteDirectory(string _url, int _port, string _userName, string _password, string _dirName, string _certFile);
        [DispId(5)]
        string CreateDirectory(string _url, int _port, string _userName, string _password, string _dirName, string _certFile);
        [DispId(6)]
        string ListDirectory(string _url, int _port, string _userName, string _password, string _path, string _outputFileName, string _certFile);
    }


    /// <summary>
    /// With ClassInterfaceType.None, COM clients see only the BrisaVoInterface members, and the
    /// ProgId is the name a script uses to create the object.
    /// </summary>
    [ProgId("BrisaVo"),
    ComVisible(true),
    Guid("216CC5FD-1E3F-4C36-AAE5-D8AF20635DCC"),
    ClassInterface(ClassInterfaceType.None)]
    public class BrisaVo : BrisaVoInterface
    {

        /// <summary>
        /// COM activation needs a public parameterless constructor; the class holds no fields, so
        /// there is nothing to set up.
        /// </summary>
        public BrisaVo() { }

        /// <summary>
        /// Copies the remote _sourceFileName into the local _targetFileName and returns an empty
        /// string once the copy completes.
        /// </summary>
        public string DownloadFromSFTP(string _url, int _port, string _userName, string _password, string _sourceFileName, string _targetFileName, string _certFile)
        {
            _port = GetPortNo(_port);
            // Both normalizations run before the try block, so an exception here, such as from a
            // null _url, reaches the COM caller instead of being returned as a message.
            _url = RemoveURLPrefix(_url);
            try {
                ConnectionInfo ci = null;
                // A non-empty password wins, and the key file is read only when the password is
                // null or empty; the key text is turned back into ASCII bytes because
                // PrivateKeyFile reads from a stream.
                if (string.IsNullOrEmpty(_password) == false)
                    ci = new PasswordConnectionInfo(_url, _port, _userName, _password);
                else {
                    var key = ReadKeyFile(_certFile);
                    ci = new PrivateKeyConnectionInfo(_url, _port, _userName, new PrivateKeyFile(new MemoryStream(Encoding.ASCII.GetBytes(key))));
                }
                using (SftpClient client = new SftpClient(ci)) {
                    client.Connect();
                    // FileMode.Create creates the local file or truncates an existing one before
                    // any data arrives, so a failed download can leave an empty or partial file
                    // behind.
                    using (FileStream tmpFs = new FileStream(_targetFileName, FileMode.Create)) {
                        if (tmpFs.Length > 10000) {
                            client.Disconnect();
                            tmpFs.Close();
                            return "File to large";
                        }
                        client.DownloadFile(_sourceFileName, tmpFs);
                        client.Disconnect();
                        tmpFs.Close();
                    }
                }
            } catch (Exception ex) {
                // Any failure (connect, authentication, remote path or local IO) becomes the
                // return value, so callers treat any non-empty result as an error.
                return ex.Message;
            }
            return "";
        }

        /// <summary>
        /// Sends the local _sourceFileName to the remote path _targetFileName over one connection.
        /// </summary>
        public string UploadToSFTP(string _url, int _port, string _userName, string _password, string _sourceFileName, string _targetFileName, string _certFile)
        {
            _port = GetPortNo(_port);
            _url = RemoveURLPrefix(_url);
            try {
                ConnectionInfo ci = null;
                if (string.IsNullOrEmpty(_password) == false)
                    ci = new PasswordConnectionInfo(_url, _port, _userName, _password);
                else {
                    var key = ReadKeyFile(_certFile);
                    ci = new PrivateKeyConnectionInfo(_url, _port, _userName, new PrivateKeyFile(new MemoryStream(Encoding.ASCII.GetBytes(key))));
                }
                using (SftpClient client = new SftpClient(ci)) {
                    client.Connect();
                    using (FileStream tmpFs = new FileStream(_sourceFileName, FileMode.Open)) {
                        // The check is strictly greater than, so a 10,000-byte file is sent while
                        // a 10,001-byte file returns "File to large" without any transfer.
                        if (tmpFs.Length > 10000) {
                            client.Disconnect();
                            tmpFs.Close();
                            return "File to large";
                        }
                        client.UploadFile(tmpFs, _targetFileName);
                        client.Disconnect();
                        tmpFs.Close();
                    }
                }
            } catch (Exception ex) {
                return ex.Message;
            }
            return "";
        }

        /// <summary>
        /// The branch is written the other way round from the transfer methods, but the choice is
        /// the same: an empty password means key authentication.
        /// </summary>
        public string DeleteFile(string _url, int _port, string _userName, string _password, string _fileName, string _certFile)
        {
            _port = GetPortNo(_port);
            _url = RemoveURLPrefix(_url);
            try {
                ConnectionInfo ci = null;
                if (string.IsNullOrEmpty(_password))
                {
                    var key = ReadKeyFile(_certFile);
                    ci = new PrivateKeyConnectionInfo(_url, _port, _userName, new PrivateKeyFile(new MemoryStream(Encoding.ASCII.GetBytes(key))));
                } else
                    ci = new PasswordConnectionInfo(_url, _port, _userName, _password);
                
                using (SftpClient client = new SftpClient(ci)) {
                    client.Connect();
                    client.DeleteFile(_fileName);
                    client.Disconnect();
                    // Returning inside the using block still disposes the client after the
                    // explicit Disconnect.
                    return "";
                }
            } catch (Exception ex) {
                // A missing remote file or a permission error surfaces here as the exception
                // message.
                return ex.Message;
            }
        }

        /// <summary>
        /// Removes one remote directory through a single connection, reporting success as an empty
        /// string.
        /// </summary>
        public string DeleteDirectory(string _url, int _port, string _userName, string _password, string _dirName, string _certFile)
        {
            _port = GetPortNo(_port);
            _url = RemoveURLPrefix(_url);
            try {
                ConnectionInfo ci = null;
                if (string.IsNullOrEmpty(_password))
                {
                    var key = ReadKeyFile(_certFile);
                    ci = new PrivateKeyConnectionInfo(_url, _port, _userName, new PrivateKeyFile(new MemoryStream(Encoding.ASCII.GetBytes(key))));
                } else
                    ci = new PasswordConnectionInfo(_url, _port, _userName, _password);

                using (SftpClient client = new SftpClient(ci)) {
                    client.Connect();
                    client.DeleteDirectory(_dirName);
                    client.Disconnect();
                    return "";
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>
        /// Creates one remote directory; an error from the server, for example when the name
        /// already exists, comes back as the exception message.
        /// </summary>
        public string CreateDirectory(string _url, int _port, string _userName, string _password, string _dirName, string _certFile)
        {
            _port = GetPortNo(_port);
            _url = RemoveURLPrefix(_url);
            try {
                ConnectionInfo ci = null;
                if (string.IsNullOrEmpty(_password))
                {
                    var key = ReadKeyFile(_certFile);
                    ci = new PrivateKeyConnectionInfo(_url, _port, _userName, new PrivateKeyFile(new MemoryStream(Encoding.ASCII.GetBytes(key))));
                } else
                    ci = new PasswordConnectionInfo(_url, _port, _userName, _password);

                using (SftpClient client = new SftpClient(ci)) {
                    client.Connect();
                    client.CreateDirectory(_dirName);
                    client.Disconnect();
                    return "";
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>
        /// Lists one remote directory and saves it to _outputFileName as XML: a Structure root
        /// holding one Detail element per entry, each with URL, Type, Name and DateTime children.
        /// </summary>
        public string ListDirectory(string _url, int _port, string _userName, string _password, string _path, string _outputFileName, string _certFile)
        {
            _port = GetPortNo(_port);
            _url = RemoveURLPrefix(_url);
            // An empty or null path becomes ".", the directory the server opens for this login.
            if (String.IsNullOrEmpty(_path))
                _path = ".";
            try {
                ConnectionInfo ci = null;
                if (string.IsNullOrEmpty(_password) == false) {
                    ci = new PasswordConnectionInfo(_url, _port, _userName, _password);
                }
                else {
                    var key = ReadKeyFile(_certFile);
                    ci = new PrivateKeyConnectionInfo(_url, _port, _userName, new PrivateKeyFile(new MemoryStream(Encoding.ASCII.GetBytes(key))));
                }
                using (SftpClient client = new SftpClient(ci)) {
                    client.Connect();
                    var res = client.ListDirectory(_path);
                    client.Disconnect();

                    XmlDocument xmlDocument = new XmlDocument();
                    XmlDeclaration xmlDeclaration = xmlDocument.CreateXmlDeclaration("1.0", "utf-8", null);
                    XmlElement eStruc = xmlDocument.CreateElement("Structure");
                    // DocumentElement is still null here, and InsertBefore with a null reference
                    // appends, so the declaration ends up ahead of the root added next.
                    xmlDocument.InsertBefore(xmlDeclaration, xmlDocument.DocumentElement);
                    xmlDocument.AppendChild(eStruc);
                    foreach (SftpFile _res in res) {
                        var eListing = xmlDocument.CreateElement("Detail");
                        // PrependChild puts each new Detail first, so entries enumerated as a, b,
                        // c appear in the file as c, b, a.
                        xmlDocument.DocumentElement.PrependChild(eListing);
                        var aURL = xmlDocument.CreateElement("URL");
                        // The URL text is the same for every entry: host "srv" and path "in" give
                        // "srv/in".
                        var aURLt = xmlDocument.CreateTextNode(_url + "/" + _path);
                        eListing.AppendChild(aURL);
                        aURL.AppendChild(aURLt);
                        string tmpType = "";
                        // Only entries reporting IsDirectory are marked "dir"; every other kind of
                        // entry is written as "file".
                        if (_res.IsDirectory == true)
                            tmpType = "dir";
                        else
                            tmpType = "file";
                        // DateTime.ToString uses the current culture, so the format of this text
                        // depends on the machine's regional settings.
                        string _date = _res.LastWriteTime.ToString();
                        var xType = xmlDocument.CreateElement("Type");
                        var xTypet = xmlDocument.CreateTextNode(tmpType);
                        eListing.AppendChild(xType);
                        xType.AppendChild(xTypet);
                        var xName = xmlDocument.CreateElement("Name");
                        // FullName carries the remote path of the entry, not only its bare name.
                        var xNamet = xmlDocument.CreateTextNode(_res.FullName);
                        eListing.AppendChild(xName);
                        xName.AppendChild(xNamet);
                        var xDate = xmlDocument.CreateElement("DateTime");
                        var xDatet = xmlDocument.CreateTextNode(_date.Trim());
                        eListing.AppendChild(xDate);
                        xDate.AppendChild(xDatet);
                    }
                    // Save overwrites an existing output file; an unwritable path lands in the
                    // catch like any other failure.
                    xmlDocument.Save(_outputFileName);
                    return "";
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>
        /// Maps zero or a negative port to 22, the standard SSH port: 0 becomes 22 and 2222 stays
        /// 2222.
        /// </summary>
        private int GetPortNo(int _port)
        {
            if (_port <= 0)
                return 22;
            else
                return _port;
        }

        /// <summary>
        /// Reads the whole key file as text; a missing or unreadable file throws, which the calling
        /// method returns as its message.
        /// </summary>
        private string ReadKeyFile(string _certFile)
        {
            using (StreamReader sr = new StreamReader(_certFile)) {
                return sr.ReadToEnd();
            }
        }
        private string RemoveURLPrefix(string _url) {
            if (_url.IndexOf("ftp://") == 0)
                _url = _url.Substring(6);
            else if (_url.IndexOf("ftps://") == 0)
                _url = _url.Substring(7);
            else if (_url.IndexOf("sftp://") == 0)
                _url = _url.Substring(7);
            return _url;
        }
    }
}
