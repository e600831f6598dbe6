/*
 * Runs each AllaNo FTP call against a local FTP server whose port, login and on-disk root folder
 * come from environment variables through Settings. Tests stage input either in the per-test local
 * folder or directly inside the server's root, make one call, and then check two things: the
 * returned string ("" on success, message text otherwise) and the resulting files on disk. Because
 * the class derives from LocalFolder, each test gets its own temporary folder that is deleted
 * afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

public class AllaNoTests : LocalFolder
{
    /// <summary>
    /// These static fields are read once, when the type is first used. A missing variable makes
    /// Settings.Get throw, which fails every test in this class.
    /// </summary>
    static readonly string Url = "ftp://127.0.0.1:" + Settings.Get("FTP_PORT");
    static readonly string User = Settings.Get("FTP_USER");
    static readonly string Password = Settings.Get("FTP_PASSWORD");
    static readonly string Root = Settings.Get("FTP_ROOT");

    /// <summary>
    /// xUnit builds a new class instance per test, so each test gets its own client.
    /// </summary>
    readonly AllaNo.AllaNo ftp = new AllaNo.AllaNo();

    [Fact]
    public void UploadToFTP_SendsTheFile()
    {
        File.WriteAllText(Path.Combine(local, "up.txt"), "uploaded");
        // The local folder and the file name are passed separately, and the file lands under that
        // name in the server root.
        Assert.Equal("", ftp.UploadToFTP(Url, User, Password, local, "up.txt", true));
        Assert.Equal("uploaded", File.ReadAllText(Path.Combine(Root, "up.txt")));
    }

    [Fact]
    public void UploadToFTP_RefusesFilesOver10000Bytes()
    {
        // The two sizes bracket the limit: 10001 bytes is refused, while exactly 10000 bytes is
        // accepted.
        File.WriteAllBytes(Path.Combine(local, "big.bin"), new byte[10001]);
        File.WriteAllBytes(Path.Combine(local, "max.bin"), new byte[10000]);
        // An oversize file is reported through the returned text rather than an exception, and
        // nothing reaches the server.
        Assert.Equal("Size of the file exceeded. To obtain the full version please contact us at office@sample-vendor.example",
            ftp.UploadToFTP(Url, User, Password, local, "big.bin", true));
        Assert.False(File.Exists(Path.Combine(Root, "big.bin")));
        Assert.Equal("", ftp.UploadToFTP(Url, User, Password, local, "max.bin", true));
        Assert.Equal(10000, new FileInfo(Path.Combine(Root, "max.bin")).Length);
    }

    [Fact]
    public void DownloadFromFTP_WritesTheServersContent()
    {
        // Writing into Root stands in for content that already exists on the server.
        File.WriteAllText(Path.Combine(Root, "down.txt"), "served");
        string target = Path.Combine(local, "down.txt");
        Assert.Equal("", ftp.DownloadFromFTP(Url, User, Password, "down.txt", target, true));
        Assert.Equal("served", File.ReadAllText(target));
    }

    [Fact]
    public void CreateDirectory_MakesTheFolder()
    {
        Assert.Equal("", ftp.CreateDirectory(Url, User, Password, "made", true));
        Assert.True(Directory.Exists(Path.Combine(Root, "made")));
    }

    [Fact]
    public void DeleteFile_RemovesTheFile()
    {
        File.WriteAllText(Path.Combine(Root, "old.txt"), "old");
        Assert.Equal("", ftp.DeleteFile(Url, User, Password, "old.txt", true));
        Assert.False(File.Exists(Path.Combine(Root, "old.txt")));
    }

    [Fact]
    public void DeleteDirectory_RemovesTheFolder()
    {
        Directory.CreateDirectory(Path.Combine(Root, "gone"));
        Assert.Equal("", ftp.DeleteDirectory(Url, User, Password, "gone", true));
        Assert.False(Directory.Exists(Path.Combine(Root, "gone")));
    }

    [Fact]
    public void ListDirectory_WritesADetailForEachEntry()
    {
        Directory.CreateDirectory(Path.Combine(Root, "listed", "sub"));
        File.WriteAllText(Path.Combine(Root, "listed", "a.txt"), "a");
        // An entry older than six months is listed with the year instead of the time.
        File.WriteAllText(Path.Combine(Root, "listed", "old b.txt"), "b");
        // This write time is far enough in the past that the listing shows a year instead of a
        // time of day.
        File.SetLastWriteTimeUtc(Path.Combine(Root, "listed", "old b.txt"), new DateTime(2020, 1, 2, 12, 0, 0, DateTimeKind.Utc));
        string output = Path.Combine(local, "list.xml");

        // The listing URL includes the folder, and the result is written as XML to the output
        // path.
        Assert.Equal("", ftp.ListDirectory(Url + "/listed", User, Password, true, output));
        var details = XDocument.Load(output).Root.Elements("Detail").ToList();
        // The entries are sorted because listing order isn't asserted. The file name with a space
        // checks that names are parsed whole.
        Assert.Equal(new[] { Url + "/listed dir sub", Url + "/listed file a.txt", Url + "/listed file old b.txt" },
            details.Select(d => (string)d.Element("URL") + " " + (string)d.Element("Type") + " " + (string)d.Element("Name")).OrderBy(d => d));
        Assert.Equal("Jan 02 2020", (string)details.Single(d => (string)d.Element("Name") == "old b.txt").Element("DateTime"));
    }

    [Fact]
    public void ServerRefusalComesBackAsText()
    {
        // FTP reply codes come back inside the text: 550 for a missing file and 530 for a rejected
        // login.
        Assert.Contains("550", ftp.DeleteFile(Url, User, Password, "missing.txt", true));
        Assert.Contains("530", ftp.CreateDirectory(Url, User, "wrong", "never", true));
        // A failed login must leave nothing created.
        Assert.False(Directory.Exists(Path.Combine(Root, "never")));
    }

    [Fact]
    public void CreateDirectory_MalformedAddressGivesTheUrisMessage()
    {
        // The expected text is the Uri constructor's own message for the same address joined with
        // the name.
        var expected = Record.Exception(() => new Uri("no address/made"));
        Assert.Equal(expected.Message, ftp.CreateDirectory("no address", User, Password, "made", true));
    }
}
