using System;
using System.IO;

// The local servers' settings, which tests/run passes in as environment variables.
static class Settings
{
    public static string Get(string name) =>
        Environment.GetEnvironmentVariable(name) ?? throw new InvalidOperationException(name + " is not set: run the tests with tests/run");
}

// A fresh local folder for each test, removed after it.
public abstract class LocalFolder : IDisposable
{
    protected readonly string local = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

    public void Dispose() => Directory.Delete(local, true);
}
