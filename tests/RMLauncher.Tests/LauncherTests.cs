/*
 * Drives the example's scene the way Main does, sending Start and button names through
 * SendMessage, and then checks the files under the VelraRix folder, the UI fields and the saved
 * player data. Scene points the two downloads at file URIs in a local server folder, so WebClient
 * reads zip archives that each test builds with Pack and ZipFile. Compile builds a tiny
 * RMLauncher.exe whose only job is to record its arguments in started.txt, and Started waits for
 * that file, so a test can see what the launcher started and with which arguments.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Microsoft.CSharp;
using UnityEngine;
using Xunit;

// SaveSystem's path is relative on Linux: each test works in its own empty folder.
public class LauncherTests : IDisposable
{
    const string VelraRix = "C:/Users/Public/VelraRix";
    const string SavePath = VelraRix + "/rzz/player.rzz";
    /// <summary>
    /// Dispose restores this before deleting folder, so the process does not stay inside a removed
    /// directory.
    /// </summary>
    readonly string previous = Directory.GetCurrentDirectory();
    /// <summary>
    /// A random name under the temp folder, so no two test instances share files.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public LauncherTests()
    {
        Directory.CreateDirectory(folder);
        Directory.SetCurrentDirectory(folder);
    }

    public void Dispose()
    {
        Directory.SetCurrentDirectory(previous);
        Directory.Delete(folder, true);
    }

    // The example's scene, downloading from server/ in this folder; a version puts LauncherVersion.zip there.
    static GameObject Scene(string version)
    {
        // With null, no LauncherVersion.zip exists, so the version download fails.
        if (version != null)
        {
            Directory.CreateDirectory("server/VelraRix-main");
            // With a player version of 1.0, the tests expect "1.0" to show the games and "1.1" to
            // show the update message, so the second line is the one being compared, not 0.9.
            File.WriteAllText("server/VelraRix-main/LauncherVersion.txt", "0.9\n" + version + "\n");
            // includeBaseDirectory true puts every entry under VelraRix-main/, the folder name
            // that the cleanup check at the end of the first test looks for.
            ZipFile.CreateFromDirectory("server/VelraRix-main", "server/LauncherVersion.zip", CompressionLevel.Optimal, true);
        }
        GameObject scene = Program.Scene();
        RMLauncher launcher = scene.GetComponent<RMLauncher>();
        // File URIs make WebClient copy from disk; Launcher.zip exists only when a test has packed
        // it.
        launcher.Download_Launch_Version = new Uri(Path.GetFullPath("server/LauncherVersion.zip")).AbsoluteUri;
        launcher.Download_new_Launcher = new Uri(Path.GetFullPath("server/Launcher.zip")).AbsoluteUri;
        return scene;
    }

    /// <summary>
    /// Makes a zip holding one empty entry, which is enough to check where extraction puts it.
    /// </summary>
    static void Pack(string zip, string entry)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(zip));
        using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            archive.CreateEntry(entry);
        }
    }

    // A managed RMLauncher.exe that writes the arguments it was started with to started.txt.
    static void Compile(string exe)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(exe));
        CompilerParameters options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.GetFullPath(exe) };
        CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options,
            "class P { static void Main(string[] a) { System.IO.File.WriteAllText(\"s.tmp\", string.Join(\"|\", a)); System.IO.File.Move(\"s.tmp\", \"started.txt\"); } }");
        Assert.Empty(results.Errors);
    }

    static string Started()
    {
        // Waits for at most 200 × 100 ms = 20 s; if the file never appears, ReadAllText throws.
        for (int i = 0; i < 200 && !File.Exists("started.txt"); i++)
        {
            Thread.Sleep(100);
        }
        return File.ReadAllText("started.txt");
    }

    static string[] Files(string directory)
    {
        // Strips the root from each path and sorts the list, so two trees compare equal when they
        // hold the same relative files, e.g. ".../RMLauncher/RMLauncher.exe" becomes
        // "/RMLauncher.exe".
        return Directory.GetFiles(directory, "*", SearchOption.AllDirectories).Select(f => f.Substring(directory.Length)).OrderBy(f => f).ToArray();
    }

    [Fact]
    public void StartWithTheSameVersionSavesAndShowsTheGames()
    {
        GameObject scene = Scene("1.0");
        scene.SendMessage("Start");

        RMLauncher launcher = scene.GetComponent<RMLauncher>();
        Assert.True(File.Exists(SavePath));
        Assert.Equal("1.0", launcher.Launcher_Version.text);
        Assert.True(launcher.Button_Games.activeSelf);
        Assert.False(launcher.New_Versione_Mex.activeSelf);
        // The downloaded version zip and its extracted text file are expected to be gone after
        // Start.
        Assert.False(File.Exists(VelraRix + "/RMLauncher/LauncherVersion.zip"));
        Assert.False(File.Exists(VelraRix + "/RMLauncher/VelraRix-main/LauncherVersion.txt"));
    }

    [Fact]
    public void NewerVersionShowsTheUpdateAndNoVersionFileShowsNeither()
    {
        GameObject scene = Scene("1.1");
        scene.SendMessage("Start");
        RMLauncher launcher = scene.GetComponent<RMLauncher>();
        Assert.True(launcher.New_Versione_Mex.activeSelf);
        Assert.False(launcher.Button_Games.activeSelf);

        // With the zip removed and Scene(null) not rebuilding it, the version check fails, and the
        // launcher is expected to show neither the games nor the update.
        File.Delete("server/LauncherVersion.zip");
        scene = Scene(null);
        scene.SendMessage("Start");
        launcher = scene.GetComponent<RMLauncher>();
        Assert.False(launcher.New_Versione_Mex.activeSelf);
        Assert.False(launcher.Button_Games.activeSelf);
    }

    [Fact]
    public void SavedVersionComesBackAndAnotherTypeIsRefused()
    {
        Scene(null).SendMessage("Start");
        GameObject scene = Scene(null);
        // The first Start saved 1.0; the test expects the loaded save to override this 2.0.
        scene.GetComponent<Player>().Version_Launcher = "2.0";
        scene.SendMessage("Start");
        Assert.Equal("1.0", scene.GetComponent<RMLauncher>().Launcher_Version.text);

        using (FileStream stream = new FileStream(SavePath, FileMode.Create))
        {
            // A Version object stands where PlayerData belongs; reflection in SendMessage wraps
            // the resulting SerializationException in a TargetInvocationException.
            new BinaryFormatter().Serialize(stream, new Version(2, 0));
        }
        TargetInvocationException refused = Assert.Throws<TargetInvocationException>(() => Scene(null).SendMessage("Start"));
        Assert.IsType<SerializationException>(refused.InnerException);
    }

    [Fact]
    public void StartDeletesALeftOverDownload()
    {
        Directory.CreateDirectory(VelraRix + "/temp/VelraRix-Test");
        File.WriteAllText(VelraRix + "/temp/Launcher.zip", "");
        Scene(null).SendMessage("Start");
        Assert.False(File.Exists(VelraRix + "/temp/Launcher.zip"));
        Assert.False(Directory.Exists(VelraRix + "/temp/VelraRix-Test"));
    }

    [Fact]
    public void DownloadNewVersionExtractsSavesAndStartsTheNewLauncher()
    {
        GameObject scene = Scene("1.1");
        Compile("pack/VelraRix-Test/RMLauncher.exe");
        // The inner zips are expected to be unpacked in place: Assembly-CSharp.dll at the folder
        // root and the resS file inside RMLauncher_Data.
        Pack("pack/VelraRix-Test/UnityDll.zip", "Assembly-CSharp.dll");
        Pack("pack/VelraRix-Test/RMLauncher_Data/sharedassets0.assets.resS.zip", "sharedassets0.assets.resS");
        // Entries sit under VelraRix-Test/, which matches temp/VelraRix-Test checked below.
        ZipFile.CreateFromDirectory("pack/VelraRix-Test", "server/Launcher.zip", CompressionLevel.Optimal, true);
        scene.SendMessage("Start");
        scene.SendMessage("DownloadNewVersion");

        string test = VelraRix + "/temp/VelraRix-Test";
        Assert.True(File.Exists(test + "/Assembly-CSharp.dll"));
        Assert.True(File.Exists(test + "/RMLauncher_Data/sharedassets0.assets.resS"));
        PlayerData saved = SaveSystem.LoadPlayer();
        Assert.True(saved.New_Launcher);
        Assert.Equal("1.1", saved.Version_Launcher);
        // Two arguments, "/c" and the full path of the extracted exe, joined by the compiled
        // program's "|".
        Assert.Equal("/c|" + Path.GetFullPath(test + "/RMLauncher.exe"), Started());
    }

    [Fact]
    public void StartAfterDownloadInstallsCountsAndStartsTheLauncher()
    {
        GameObject scene = Scene(null);
        Player player = scene.GetComponent<Player>();
        Directory.CreateDirectory(VelraRix + "/rzz");
        player.New_Launcher = true;
        player.SavePlayer();
        Directory.CreateDirectory(VelraRix + "/RMLauncher");
        Compile(VelraRix + "/temp/VelraRix-Test/RMLauncher.exe");
        Directory.CreateDirectory(VelraRix + "/temp/VelraRix-Test/RMLauncher_Data");
        File.WriteAllText(VelraRix + "/temp/VelraRix-Test/RMLauncher_Data/sharedassets0.assets.resS", "");
        scene.SendMessage("Start");

        RMLauncher launcher = scene.GetComponent<RMLauncher>();
        // Installing is expected to copy the whole temp tree into RMLauncher.
        Assert.Equal(Files(VelraRix + "/temp/VelraRix-Test"), Files(VelraRix + "/RMLauncher"));
        // The tree holds two files, RMLauncher.exe and the resS file, so the slider is expected to
        // count one step per file: maxValue 2, value 2.
        Assert.Equal(2, launcher.Patcher.maxValue);
        Assert.Equal(2, launcher.Patcher.value);
        Assert.Equal("/c|" + Path.GetFullPath(VelraRix + "/RMLauncher/RMLauncher.exe"), Started());
        Assert.False(SaveSystem.LoadPlayer().New_Launcher);
    }

    [Fact]
    public void EachLinkButtonOpensItsOwnAddress()
    {
        RMLauncher launcher = Scene(null).GetComponent<RMLauncher>();
        string[] buttons = { "WebSite", "News1", "News2", "Facebook", "Discord", "Youtube" };
        string[] links = { launcher.Web_Site, launcher.News_1, launcher.News_2, launcher.Social_1, launcher.Social_2, launcher.Social_3 };
        // OpenURL in the stub prints to the console, so output is captured and the console is
        // restored before the assertion.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        foreach (string button in buttons)
        {
            launcher.gameObject.SendMessage(button);
        }
        Console.SetOut(console);
        // The expected text pairs buttons and links by position, so each button must open its own
        // address, in the order sent.
        Assert.Equal(string.Concat(links.Select(link => "OpenURL " + link + Environment.NewLine)), output.ToString());
    }
}
