using System;
using System.Diagnostics;
using System.IO;
using ShitiInstallNew;
using Xunit;

public class InstallerHelperTests : IDisposable
{
    static readonly string Here = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// Each test gets its own instance, so every test starts from an unused directory that Dispose
    /// removes afterwards.
    /// </summary>
    readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    // Mono's working directory for the code's C:\WINDOWS\Microsoft.NET\Framework\v2.0.50727\.
    string Framework => Path.Combine(root, "C:/WINDOWS/Microsoft.NET/Framework/v2.0.50727\\");

    public void Dispose() => Directory.Delete(root, true);

    // Lays out an installed site under root as Mono sees the code's Windows paths, runs InstallUtil
    // on the DLL in site\<binFolder>, and returns Install.log.
    string InstallUtil(string binFolder, string inetinfo)
    {
        // On Linux a backslash is an ordinary name character, so each of these is a single
        // directory under root whose name is the whole Windows-style path.
        Directory.CreateDirectory(Path.Combine(root, "site\\App_Data"));
        Directory.CreateDirectory(Path.Combine(root, "site\\Word\\ShiJuan"));
        foreach (string name in new[] { "Aspnetdb.sdf", "shiti.sdf", "ShiTiInfo.xml" })
            File.WriteAllText(Path.Combine(root, "site\\App_Data\\" + name), "");
        string dll = "site\\" + binFolder + "/ShitiInstallNew.dll";
        Directory.CreateDirectory(Path.Combine(root, "site\\" + binFolder));
        File.Copy(Path.Combine(Here, "ShitiInstallNew.dll"), Path.Combine(root, dll));
        if (inetinfo != null)
            File.Copy(Path.Combine(Here, inetinfo), Path.Combine(root, "\\inetsrv\\inetinfo.exe"));
        // Mono looks aspnet_regiis.exe up on PATH, then runs it from the working directory.
        Directory.CreateDirectory(Path.Combine(root, "path"));
        Directory.CreateDirectory(Framework);
        File.Copy(Path.Combine(Here, "aspnet_regiis.exe"), Path.Combine(root, "path/aspnet_regiis.exe"));
        File.Copy(Path.Combine(Here, "aspnet_regiis.exe"), Path.Combine(Framework, "aspnet_regiis.exe"));
        // The copy on PATH needs the execute bit to be found as a command.
        Process.Start("chmod", "+x " + Path.Combine(root, "path/aspnet_regiis.exe")).WaitForExit();

        var start = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe \"" + dll + "\"")
        {
            WorkingDirectory = root, UseShellExecute = false, RedirectStandardOutput = true
        };
        start.EnvironmentVariables["PATH"] = Path.Combine(root, "path") + ":" + Environment.GetEnvironmentVariable("PATH");
        using (Process installUtil = Process.Start(start))
        {
            // Reading all output before WaitForExit keeps a full pipe from blocking the child, and
            // the text becomes the assertion message.
            string output = installUtil.StandardOutput.ReadToEnd();
            installUtil.WaitForExit();
            Assert.True(installUtil.ExitCode == 0, output);
        }
        return File.ReadAllText(Path.Combine(root, "site\\Install.log"));
    }

    string Registered => File.ReadAllText(Path.Combine(Framework, "aspnet_regiis.args"));

    [Fact]
    public void InstallUtilSetsRightsThenRegisters()
    {
        string log = InstallUtil("bin", "inetinfo.exe");

        Assert.StartsWith("set file and folder fullcontrol...user name:", log);
        // Windows ACLs are the host's: Mono has none, so the code's own error branch logs it.
        Assert.Contains("set fullcontorl error msg:Operation is not supported on this platform.", log);
        Assert.Contains("run aspnet_regiis -i...start:", log);
        Assert.Contains("run finished! end:", log);
        // One line holding just -i means exactly one run with that single argument.
        Assert.Equal("-i\n", Registered);
    }

    [Fact]
    public void RegistrationFollowsTheIisVersionAndSurvivesARightsError()
    {
        string log = InstallUtil("bin", "iis5/inetinfo.exe");
        Assert.DoesNotContain("aspnet_regiis", log);
        Assert.False(File.Exists(Path.Combine(Framework, "aspnet_regiis.args")));
        // Clears root so the next run's copies don't find existing files.
        Dispose();

        InstallUtil("bin", "iis75/inetinfo.exe");
        Assert.Equal("-i\n", Registered);
        Dispose();

        log = InstallUtil("lib", "inetinfo.exe");
        Assert.Contains("set fullcontorl error msg:", log);
        Assert.DoesNotContain("Operation is not supported", log);
        Assert.Equal("-i\n", Registered);
        Dispose();

        // With no inetinfo.exe, the logged error and the missing args file show that registration
        // is skipped.
        log = InstallUtil("bin", null);
        Assert.Contains("aspnet_regiis.exe error:", log);
        Assert.False(File.Exists(Path.Combine(Framework, "aspnet_regiis.args")));
    }

    [Fact]
    public void AddpathPowerClearsReadOnlyBeforeTheWindowsAcl()
    {
        Directory.CreateDirectory(root);
        string file = Path.Combine(root, "shiti.sdf");
        File.WriteAllText(file, "");
        File.SetAttributes(file, FileAttributes.ReadOnly);

        // The Windows ACL call throws on Mono, yet the read-only flag is already gone, so clearing
        // it happens first.
        Assert.Throws<PlatformNotSupportedException>(() => new InstallerHelper().addpathPower(file, "Authenticated Users", "FullControl"));
        Assert.False(File.GetAttributes(file).HasFlag(FileAttributes.ReadOnly));
    }
}
