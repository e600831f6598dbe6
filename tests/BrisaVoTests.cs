/*
 * Runs each BrisaVo SFTP call against a local SFTP server whose port, login and root folder come
 * from environment variables. Calls take a host and port, a user and password, a remote path
 * relative to the root, and a key file path as the last argument. That argument is "" when the
 * password is used. As with FTP, the tests assert the returned text and then inspect the server
 * root on disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

public class BrisaVoTests : LocalFolder
{
    const string Host = "127.0.0.1";
    /// <summary>
    /// A non-numeric SFTP_PORT fails when the type is initialised.
    /// </summary>
    static readonly int Port = int.Parse(Settings.Get("SFTP_PORT"));
    static readonly string User = Settings.Get("SFTP_USER");
    static readonly string Password = Settings.Get("SFTP_PASSWORD");
    static readonly string Root = Settings.Get("SFTP_ROOT");

    readonly BrisaVo.BrisaVo sftp = new BrisaVo.BrisaVo();

    [Fact]
    public void UploadToSFTP_SendsTheFile()
    {
        string source = Path.Combine(local, "up.txt");
        File.WriteAllText(source, "uploaded");
        // Unlike the FTP upload, the local source here is a full path.
        Assert.Equal("", sftp.UploadToSFTP(Host, Port, User, Password, source, "up.txt", ""));
        Assert.Equal("uploaded", File.ReadAllText(Path.Combine(Root, "up.txt")));
    }

    [Fact]
    public void UploadToSFTP_RefusesFilesOver10000Bytes()
    {
        string source = Path.Combine(local, "big.bin");
        File.WriteAllBytes(source, new byte[10001]);
        // An oversize file gets a different refusal text from the FTP client, and the server
        // receives nothing.
        Assert.Equal("File to large", sftp.UploadToSFTP(Host, Port, User, Password, source, "big.bin", ""));
        Assert.False(File.Exists(Path.Combine(Root, "big.bin")));
    }

    [Fact]
    public void DownloadFromSFTP_WritesTheServersContent()
    {
        File.WriteAllText(Path.Combine(Root, "down.txt"), "served");
        string target = Path.Combine(local, "down.txt");
        Assert.Equal("", sftp.DownloadFromSFTP(Host, Port, User, Password, "down.txt", target, ""));
        Assert.Equal("served", File.ReadAllText(target));
    }

    [Fact]
    public void CreateDirectory_MakesTheFolder()
    {
        Assert.Equal("", sftp.CreateDirectory(Host, Port, User, Password, "made", ""));
        Assert.True(Directory.Exists(Path.Combine(Root, "made")));
    }

    [Fact]
    public void DeleteFile_RemovesTheFile()
    {
        File.WriteAllText(Path.Combine(Root, "old.txt"), "old");
        Assert.Equal("", sftp.DeleteFile(Host, Port, User, Password, "old.txt", ""));
        Assert.False(File.Exists(Path.Combine(Root, "old.txt")));
    }

    [Fact]
    public void DeleteDirectory_RemovesTheFolder()
    {
        Directory.CreateDirectory(Path.Combine(Root, "gone"));
        Assert.Equal("", sftp.DeleteDirectory(Host, Port, User, Password, "gone", ""));
        Assert.False(Directory.Exists(Path.Combine(Root, "gone")));
    }

    [Fact]
    public void ListDirectory_WritesADetailForEachEntry()
    {
        Directory.CreateDirectory(Path.Combine(Root, "listed", "sub"));
        File.WriteAllText(Path.Combine(Root, "listed", "a.txt"), "a");
        string output = Path.Combine(local, "list.xml");

        Assert.Equal("", sftp.ListDirectory(Host, Port, User, Password, "listed", output, ""));
        var details = XDocument.Load(output).Root.Elements("Detail").ToList();
        // Names may come back with a path prefix, so they are cut to the last segment.
        // ToDictionary throws on a repeated name.
        var types = details.ToDictionary(d => Path.GetFileName((string)d.Element("Name")), d => (string)d.Element("Type"));
        Assert.Equal("file", types["a.txt"]);
        Assert.Equal("dir", types["sub"]);
        // The URL element is the host, "/", and the listed path, with no scheme or port.
        Assert.All(details, d => Assert.Equal(Host + "/listed", (string)d.Element("URL")));
    }

    [Fact]
    public void ConnectsByKeyFileAndByPrefixedAddress()
    {
        // An empty password combined with a key file path logs in by key.
        Assert.Equal("", sftp.CreateDirectory(Host, Port, User, "", "bykey", Settings.Get("SFTP_KEY")));
        Assert.True(Directory.Exists(Path.Combine(Root, "bykey")));
        Assert.Equal("", sftp.CreateDirectory("sftp://" + Host, Port, User, Password, "prefixed", ""));
        Assert.True(Directory.Exists(Path.Combine(Root, "prefixed")));

        string missingKey = Path.Combine(local, "no-such-key");
        // Opening a missing key file yields the same message as opening that path with
        // StreamReader, and the message is returned as text.
        Assert.Equal(Record.Exception(() => new StreamReader(missingKey)).Message,
            sftp.CreateDirectory(Host, Port, User, "", "never", missingKey));
    }

    [Fact]
    public void ServerRefusalComesBackAsText()
    {
        // The server's error wording is passed back in the result.
        Assert.Contains("No such file", sftp.DeleteFile(Host, Port, User, Password, "missing.txt", ""));
    }
}
