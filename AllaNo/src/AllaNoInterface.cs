/*
 * Declares the COM interface through which AllaNo's FTP operations are called; late-bound clients
 * invoke members by their fixed DispId values, so renumbering a member or changing the interface
 * GUID breaks existing callers.
 */
using System.Runtime.InteropServices;

namespace AllaNo
{
    [Guid("9E4AB929-C792-4B19-9030-23E9F2780926")]
    public interface AllaNoInterface
    {
        /// <summary>
        /// Every member returns an empty string on success and a message text on failure instead of
        /// raising a COM error.
        /// </summary>
        [DispId(1)]
        string DownloadFromFTP(
           string _url,
           string _userName,
           string _password,
           string _sourceFileName,
           string _targetFileName,
           bool _passive);

        [DispId(2)]
        string UploadToFTP(
           string _url,
           string _userName,
           string _password,
           string _folder,
           string _fileName,
           bool _passive);

        [DispId(4)]
        string CreateDirectory(
           string _url,
           string _userName,
           string _password,
           string _folderName,
           bool _passive);

        /// <summary>
        /// The listing goes to the XML file named by the last argument, not to the return value.
        /// </summary>
        [DispId(5)]
        string ListDirectory(
           string _url,
           string _userName,
           string _password,
           bool _passive,
           string _outputFileName);

        [DispId(6)]
        string DeleteFile(
           string _url,
           string _userName,
           string _password,
           string _fileName,
           bool _passive);

        [DispId(7)]
        string DeleteDirectory(
           string _url,
           string _userName,
           string _password,
           string _dirName,
           bool _passive);

    }
}
