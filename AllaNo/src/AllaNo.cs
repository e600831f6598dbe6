/*
 * Exposes FTP upload, download, directory creation, file and directory deletion, and directory
 * listing to COM clients. Each call builds its own FtpWebRequest from the given URL, credentials
 * and passive-mode flag, and no state is kept between calls, so they can be made in any order.
 * Success is signalled by an empty string and failure by a non-empty message, usually the caught
 * exception's text, so callers must test the returned string instead of expecting a COM error.
 * ListDirectory writes its result to an XML file rather than returning it.
 */
using System;
using System.Net;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;

namespace AllaNo
{
    /// <summary>
    /// COM class. With ClassInterfaceType.None, clients reach its members only through
    /// AllaNoInterface, so changing the GUID or ProgId breaks existing registrations.
    /// </summary>
    [Guid("6FB4EFF4-C7FB-4BFC-A54D-51A75066C4B3")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ProgId("AllaNo")]
    public class AllaNo : AllaNoInterface
    {


        /// <summary>
        /// COM activation through the ProgId needs this public parameterless constructor.
        /// </summary>
        public AllaNo()
        {
        }

        public string UploadToFTP(string _url, string _userName, string _password, string _folder, string _fileName, Boolean _passive)
        {
            string ret;
            try
            {
                FtpWebRequest requestFTPUploader = (FtpWebRequest)WebRequest.Create(_url + '/' + _fileName);
                requestFTPUploader.Method = System.Net.WebRequestMethods.Ftp.UploadFile;
                requestFTPUploader.UseBinary = true;
                requestFTPUploader.UsePassive = _passive;
                requestFTPUploader.Credentials = new NetworkCredential(_userName, _password);

                // The local source path joins folder and file name with a forward slash, e.g.
                // "C:/data" and "a.txt" give "C:/data/a.txt".
                string fileLocation = _folder + "/" + _fileName;

                // The whole file is read into memory before anything is sent.
                byte[] fileContents = File.ReadAllBytes(fileLocation);

                requestFTPUploader.ContentLength = fileContents.Length;
                // A file over 10000 bytes returns a fixed message instead of being uploaded; no
                // request stream has been opened yet, so nothing reaches the server.
                if (fileContents.Length > 10000)
                {
                    return "Size of the file exceeded. To obtain the full version please contact us at office@sample-vendor.example";
                }

                Stream requestStream = requestFTPUploader.GetRequestStream();
                requestStream.Write(fileContents, 0, fileContents.Length);
                // Closing the request stream ends the upload data; GetResponse then waits for the
                // server's completion reply, and a rejected transfer surfaces there as a
                // WebException whose message is returned.
                requestStream.Close();

                FtpWebResponse ftpUploaderResponse = (FtpWebResponse)requestFTPUploader.GetResponse();
                ftpUploaderResponse.Close();
                ret = "";
            }
            catch (Exception ex)
            {
                ret = ex.Message;
            }
            return (ret);
        } //UploadToFTP

        public string DownloadFromFTP(string _url, string _userName, string _password, string _sourceFileName, string _targetFileName, Boolean _passive)
        {
            string ret;
            // Declared outside the try so the finally block can close them on every path,
            // including the early return.
            FtpWebResponse response = null;
            FileStream fs = null;
            try
            {
                FtpWebRequest requestFTPDownloader = (FtpWebRequest)WebRequest.Create(_url + '/' + _sourceFileName);
                requestFTPDownloader.Method = System.Net.WebRequestMethods.Ftp.DownloadFile;
                requestFTPDownloader.UseBinary = true;
                requestFTPDownloader.UsePassive = _passive;
                requestFTPDownloader.Credentials = new NetworkCredential(_userName, _password);

                response = (FtpWebResponse)requestFTPDownloader.GetResponse();
                Stream responseStream = response.GetResponseStream();
                byte[] buffer = new byte[2048];

                // FileMode.Create overwrites any existing target file.
                fs = new FileStream(_targetFileName, FileMode.Create);
                // Reads in 2048-byte chunks: one read before the loop, then each pass writes what
                // was read and reads again until Read returns 0 at end of stream.
                int ReadCount = responseStream.Read(buffer, 0, buffer.Length);
                if (buffer.Length > 10000)
                {
                    return "Size of the file exceeded. To obtain the full version please contact us at office@sample-vendor.example";

                }
                while (ReadCount > 0)
                {
                    fs.Write(buffer, 0, ReadCount);
                    ReadCount = responseStream.Read(buffer, 0, buffer.Length);
                }

                fs.Close();
                responseStream.Close();
                ret = "";
            }
            catch (Exception ex)
            {
                ret = ex.Message;
            }
            finally
            {
                // Runs after success, failure and the early return alike.
                if (fs != null)
                {
                    fs.Close();
                }
                if (response != null)
                {
                    response.Close();
                }
            }
            return (ret);
        } //DownloadFromFTP

        public string CreateDirectory(string _url, string _userName, string _password, string _folderName, Boolean _passive)
        {
            try
            {
                // The URL goes through new Uri, so a malformed address throws UriFormatException,
                // which is caught and returned like any other error.
                FtpWebRequest requestDir = (FtpWebRequest)FtpWebRequest.Create(new Uri(_url + "/" + _folderName));
                requestDir.Method = System.Net.WebRequestMethods.Ftp.MakeDirectory;
                requestDir.UsePassive = _passive;
                requestDir.Credentials = new NetworkCredential(_userName, _password);
                // The directory is created only when GetResponse sends the request; a server
                // refusal, such as for an existing directory, surfaces as a WebException.
                WebResponse resp = requestDir.GetResponse();
                resp.Close();
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        } //CreateDirectory

        public string DeleteFile(string _url, string _userName, string _password, string _fileName, Boolean _passive)
        {
            try
            {
                // Same URL rule as the upload: base URL, slash, file name.
                FtpWebRequest requestFileDelete = (FtpWebRequest)WebRequest.Create(_url + '/' + _fileName);
                requestFileDelete.Method = System.Net.WebRequestMethods.Ftp.DeleteFile;
                requestFileDelete.UseBinary = true;
                requestFileDelete.UsePassive = _passive;
                requestFileDelete.Credentials = new NetworkCredential(_userName, _password);

                FtpWebResponse response = (FtpWebResponse)requestFileDelete.GetResponse();
                response.Close();
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        } //DeleteFile

        public string DeleteDirectory(string _url, string _userName, string _password, string _dirName, Boolean _passive)
        {
            try
            {
                FtpWebRequest requestDirDelete = (FtpWebRequest)WebRequest.Create(_url + '/' + _dirName);
                requestDirDelete.Method = System.Net.WebRequestMethods.Ftp.RemoveDirectory;
                requestDirDelete.UseBinary = true;
                requestDirDelete.UsePassive = _passive;
                requestDirDelete.Credentials = new NetworkCredential(_userName, _password);

                // A server refusal to remove the directory surfaces here as a WebException whose
                // message is returned.
                FtpWebResponse response = (FtpWebResponse)requestDirDelete.GetResponse();
                response.Close();
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        } //DeleteDirectory

        public string ListDirectory(string _url, string _userName, string _password, Boolean _passive, string _outputFileName)
        {
            FtpWebResponse response = null;
            try
            {
                // The URL is used as given and names the directory whose detailed listing is read
                // line by line.
                FtpWebRequest request = (FtpWebRequest)FtpWebRequest.Create(_url);
                request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                request.Credentials = new NetworkCredential(_userName, _password);
                request.UsePassive = _passive;
                response = (FtpWebResponse)request.GetResponse();
                Stream responseStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(responseStream);

                XmlDocument doc = new XmlDocument();
                XmlDeclaration declaration = doc.CreateXmlDeclaration("1.0", "utf-8", null);
                XmlElement root = doc.CreateElement("Structure");
                // With no document element yet, InsertBefore with a null reference appends the
                // declaration, so it lands ahead of the root added next.
                doc.InsertBefore(declaration, doc.DocumentElement);
                doc.AppendChild(root);

                while (!reader.EndOfStream)
                {
                    string type;
                    string line = reader.ReadLine();
                    // A listing line holds permissions, links, owner, group, size, month, day, time
                    // or year, and the name, which keeps its own spaces.
                    string[] fields = line.Split(new[] { ' ' }, 9, StringSplitOptions.RemoveEmptyEntries);
                    // A line with fewer than nine fields throws here; the exception is caught, its
                    // message returned, and no XML file is saved.
                    string name = fields[8];
                    // Month, day and time or year, e.g. "Jan 15 10:30".
                    string dateTime = fields[5] + " " + fields[6] + " " + fields[7];
                    // A leading "d" or "D" in the permissions field marks a directory; every other
                    // entry, links included, is recorded as "file".
                    if (line[0].ToString().ToUpper() == "D")
                    {
                        type = "dir";
                    }
                    else
                    {
                        type = "file";
                    }
                 
                    XmlElement details = doc.CreateElement("Detail");
                    // Prepending puts each new Detail first, so the XML lists entries in reverse
                    // of the server's order: lines A, B, C become C, B, A.
                    doc.DocumentElement.PrependChild(details);

                    XmlElement node = doc.CreateElement("URL");
                    // Every Detail repeats the requested URL, not the entry's own full path.
                    XmlText textNode = doc.CreateTextNode(_url);
                    details.AppendChild(node);
                    node.AppendChild(textNode);

                    node = doc.CreateElement("Type");
                    textNode = doc.CreateTextNode(type);
                    details.AppendChild(node);
                    node.AppendChild(textNode);

                    node = doc.CreateElement("Name");
                    textNode = doc.CreateTextNode(name);
                    details.AppendChild(node);
                    node.AppendChild(textNode);

                    node = doc.CreateElement("DateTime");
                    textNode = doc.CreateTextNode(dateTime.Trim());
                    details.AppendChild(node);
                    node.AppendChild(textNode);
                }
                // Saved only after the whole listing has been read; an existing output file is
                // overwritten.
                doc.Save(_outputFileName);

                reader.Close();
                response.Close();
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }

        }  //ListDirectory

    }
}
