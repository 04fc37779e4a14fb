/*
 * Exercises the WOW64 registry extension methods against a folder tree: as set up here, each hive
 * is a folder under REGISTRY_DIR, each key is a subfolder path, and each value is a file named
 * after it.
 */
using System;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;
using OutlookAddIn;
using Xunit;

public class RegistryWOW64Tests
{
    const string Key = @"SOFTWARE\Tests";
    readonly string keyDir;

    public RegistryWOW64Tests()
    {
        // xUnit builds a new instance per test, so every test gets a fresh, empty GUID-named root.
        string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Environment.SetEnvironmentVariable("REGISTRY_DIR", root);
        keyDir = Directory.CreateDirectory(Path.Combine(root, "HKEY_LOCAL_MACHINE", "SOFTWARE", "Tests")).FullName;
        // The current-user hive exists but lacks SOFTWARE\Tests, which is what the null reads
        // under Registry.CurrentUser rely on.
        Directory.CreateDirectory(Path.Combine(root, "HKEY_CURRENT_USER"));
    }

    [Fact]
    public void GetValueReadsTextAndGivesNullForAMissingKey()
    {
        File.WriteAllText(Path.Combine(keyDir, "Url"), "http://portal/");

        Assert.Equal("http://portal/", Registry.LocalMachine.GetValueWOW64(Key, "Url"));
        Assert.Null(Registry.CurrentUser.GetValueWOW64(Key, "Url"));
    }

    [Fact]
    public void GetValue2ConvertsBytesByKind()
    {
        // Little-endian 2A 00 00 00 is the DWord 42.
        File.WriteAllBytes(Path.Combine(keyDir, "Count"), new byte[] { 0x2A, 0, 0, 0 });
        // UTF-16LE for "a" and "é", then a two-byte terminator that the String read drops.
        File.WriteAllBytes(Path.Combine(keyDir, "Name"), new byte[] { (byte)'a', 0, 0xE9, 0, 0, 0 });

        Assert.Equal(42, Registry.LocalMachine.GetValueWOW642(Key, "Count", RegistryValueKind.DWord));
        Assert.Equal("a\u00E9", Registry.LocalMachine.GetValueWOW642(Key, "Name", RegistryValueKind.String));
        Assert.Null(Registry.CurrentUser.GetValueWOW642(Key, "Count", RegistryValueKind.DWord));
    }

    [Fact]
    public void SetValueIsReadBack()
    {
        Registry.LocalMachine.SetValueWOW64(Key, "Port", 8080);
        Registry.LocalMachine.SetValueWOW64(Key, "City", "Z\u00FCrich");

        // GetValueWOW64 gives the stored int back as the text "8080".
        Assert.Equal("8080", Registry.LocalMachine.GetValueWOW64(Key, "Port"));
        Assert.Equal("Z\u00FCrich", Registry.LocalMachine.GetValueWOW64(Key, "City"));
    }

    [Fact]
    public void DeleteValueRemovesItAndThrowsForAMissingOne()
    {
        File.WriteAllText(Path.Combine(keyDir, "Old"), "x");

        Registry.LocalMachine.DeleteValueWOW64(Key, "Old");

        Assert.False(File.Exists(Path.Combine(keyDir, "Old")));
        Assert.Throws<Win32Exception>(() => Registry.LocalMachine.DeleteValueWOW64(Key, "Old"));
    }
}
