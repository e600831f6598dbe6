using System;

// The local servers' settings, which tests/run passes in as environment variables.
static class Settings
{
    public static string Get(string name) =>
        Environment.GetEnvironmentVariable(name) ?? throw new InvalidOperationException(name + " is not set: run the tests with tests/run");
}
