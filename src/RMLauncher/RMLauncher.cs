/*
 * Checks for launcher updates and installs them by replacing its own files. AfterStart either
 * finishes a pending update, copying the unpacked build from the temp folder into the install
 * folder and relaunching, or clears leftover temp files. It then downloads a version archive and
 * compares the last line of its text file with the saved version. A mismatch shows the update
 * message; a match enables the games button. DownloadNewVersion fetches and unpacks the new build,
 * saves the pending flag, starts that build and quits, so the next start performs the copy. The
 * remaining handlers open configured links.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.IO;
using System.IO.Compression;
using UnityEngine.EventSystems;

public class RMLauncher : MonoBehaviour
{
    private Player _player;
    public GameObject Button_Games;

    [Header("Extra")]
    public GameObject Target;
    public Text Test;

    [Header("Launcher")]

    public string Launcher_Path;
    public string Download_Launch_Version;
    public Text Launcher_Version;
    /// <summary>
    /// Last line read by ReadTextFile, null until a check finishes; DownloadNewLauncherVersion
    /// saves it as the new version, so the update depends on a completed check.
    /// </summary>
    string inp_ln;

    public string Download_new_Launcher;
    public Slider Patcher;
    UnityWebRequest New_Download;
    public Text Kb;
    public GameObject New_Versione_Mex;

    [Header("Extra Link")]
    public string Web_Site;
    public string News_1;
    public string News_2;
    public string Social_1;
    public string Social_2;
    public string Social_3;


    void Start()
    {       
        Kb.text = "Current Version";
        Screen.SetResolution(1920, 1080, false);
        
        _player = Target.GetComponent<Player>();
    }
    public void AfterStart()
    {
        Launcher_Version.text = _player.Version_Launcher;

        // The flag is set only after a new build was unpacked into temp and launched, and cleared
        // once the copy succeeds.
        if (_player.New_Launcher)
        {
            Test.text = "Fin qui ha scaricato tutto";
            // The old install folder is removed first, so the copy fills an empty directory and no
            // files from the previous build remain.
            Directory.Delete(Launcher_Path + "/VelraRix/RMLauncher", true);
            string initial_Launcher = Launcher_Path + "/VelraRix/temp/VelraRix-Test";
            Directory.CreateDirectory(Launcher_Path + "/VelraRix/RMLauncher");
            string final_Launcher = Launcher_Path + "/VelraRix/RMLauncher";
            StartCoroutine(CopyDirectory(initial_Launcher, final_Launcher));
        }
        else
        {
            // Without a pending update the unpacked temp files are removed;
            // ZipFile.ExtractToDirectory throws on existing files, so leftovers would break the
            // next update.
            if (Directory.Exists(Launcher_Path + "/VelraRix/temp/VelraRix-Test"))
            {
                File.Delete(Launcher_Path + "/VelraRix/temp/Launcher.zip");
                Directory.Delete(Launcher_Path + "/VelraRix/temp/VelraRix-Test", true);
            }
        }
        // Runs on every start, even while the copy coroutine is still working.
        StartCoroutine(DownloadLauncherVersion());
    }
    IEnumerator DownloadLauncherVersion()
    {
        UnityWebRequest _www = new UnityWebRequest(Download_Launch_Version);
        _www.method = UnityWebRequest.kHttpVerbGET;
        string dest = Launcher_Path + "/VelraRix/RMLauncher/LauncherVersion.zip";
        // The response body goes straight to this file rather than into memory.
        _www.downloadHandler = new DownloadHandlerFile(dest);
        
        yield return _www.SendWebRequest();

        if (_www.result == UnityWebRequest.Result.Success)
        {
            ZipFile.ExtractToDirectory(Launcher_Path + "/VelraRix/RMLauncher/LauncherVersion.zip", Launcher_Path + "/VelraRix/RMLauncher");
            ReadTextFile(Launcher_Path + "/VelraRix/RMLauncher/VelraRix-main/LauncherVersion.txt");
        }
    }
    void ReadTextFile(string _path) //cerca e prova a leggere il File di testo
    {
        StreamReader _inp = new StreamReader(_path);

        // Only the final line is kept; a file with "1.0" then "1.1" leaves inp_ln as "1.1", and an
        // empty file leaves it unchanged.
        while (!_inp.EndOfStream) //Finchè trova informazioni
        {
            inp_ln = _inp.ReadLine();
        }
        _inp.Close(); //chiude il file .txt

        // Exact string comparison, so any difference, whitespace included, counts as a new
        // version.
        if (_player.Version_Launcher != inp_ln)
        {
            New_Versione_Mex.SetActive(true);
        }
        else
        {
            _player.Version_Launcher = inp_ln;            
            Launcher_Version.text = _player.Version_Launcher;

            Button_Games.SetActive(true);
        }
        // Deletion waits a tenth of a second in a coroutine, after the reader has been closed.
        StartCoroutine(DeleteCheckVersion());
    }
    IEnumerator DeleteCheckVersion()
    {
        yield return new WaitForSeconds(.1f);
        File.Delete(Launcher_Path + "/VelraRix/RMLauncher/VelraRix-main/LauncherVersion.txt");
        File.Delete(Launcher_Path + "/VelraRix/RMLauncher/LauncherVersion.zip");
    }
    public void DownloadNewVersion()
    {
        StartCoroutine(DownloadNewLauncherVersion());
    }
    IEnumerator DownloadNewLauncherVersion()
    {
        if (!File.Exists(Launcher_Path + "/VelraRix/temp"))
        {
            Directory.CreateDirectory(Launcher_Path + "/VelraRix/temp");
        }
        UnityWebRequest _www = new UnityWebRequest(Download_new_Launcher);
        _www.method = UnityWebRequest.kHttpVerbGET;
        string dest = Launcher_Path + "/VelraRix/temp/Launcher.zip";
        _www.downloadHandler = new DownloadHandlerFile(dest);
        New_Download = _www;
        yield return _www.SendWebRequest();

        if (New_Download.result == UnityWebRequest.Result.Success)
        {
            // The outer archive creates the folder that holds two further zips, the DLLs and an
            // asset file, each unpacked in place in this order.
            ZipFile.ExtractToDirectory(Launcher_Path + "/VelraRix/temp/Launcher.zip", Launcher_Path + "/VelraRix/temp");
            ZipFile.ExtractToDirectory(Launcher_Path + "/VelraRix/temp/VelraRix-Test/UnityDll.zip", Launcher_Path + "/VelraRix/temp/VelraRix-Test");
            ZipFile.ExtractToDirectory(Launcher_Path + "/VelraRix/temp/VelraRix-Test/RMLauncher_Data/sharedassets0.assets.resS.zip", Launcher_Path + "/VelraRix/temp/VelraRix-Test/RMLauncher_Data");
            // Saved before quitting so the new build's Player.Start loads the flag and its
            // AfterStart performs the copy.
            _player.New_Launcher = true;
            _player.Version_Launcher = inp_ln;            
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.FileName = Launcher_Path + "/VelraRix/temp/VelraRix-Test/RMLauncher.exe";
            startInfo.Arguments = "/c \"" + startInfo.FileName + "\"";
            // With UseShellExecute, the "runas" verb asks Windows to start the program elevated.
            startInfo.Verb = "runas";
            startInfo.UseShellExecute = true;
            System.Diagnostics.Process.Start(startInfo);
            _player.SavePlayer();
            yield return new WaitForSeconds(.1f);
            Application.Quit();
        }
    }
    IEnumerator CopyDirectory(string sourceDir, string destinationDir)
    {

        yield return new WaitForSeconds(0.1f);
        string[] files = Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories);
        // The slider's maximum is the number of files under the source, counted recursively.
        Patcher.maxValue = files.Length;
        int fileCount = 0;
        Test.text = "Qui deve copiare :" + fileCount.ToString() + " files";

        System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
        startInfo.FileName = "robocopy";
        // /E copies subdirectories including empty ones, /COPYALL copies all file information, and
        // /R:0 /W:0 disable retries and waits on failed files.
        startInfo.Arguments = "\"" + sourceDir + "\" \"" + destinationDir + "\" /E /COPYALL /R:0 /W:0";
        startInfo.UseShellExecute = false;
        // Redirected output is required for OutputDataReceived; the handler runs on another thread
        // and only increments the counter this coroutine reads.
        startInfo.RedirectStandardOutput = true;
        startInfo.RedirectStandardError = true;
        startInfo.CreateNoWindow = true;


        System.Diagnostics.Process process = System.Diagnostics.Process.Start(startInfo);
        process.OutputDataReceived += (sender, e) =>
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                if (e.Data.Contains("Copied"))
                {
                    fileCount++;
                }
            }
        };
        process.BeginOutputReadLine();

        // Yields one frame per pass so the slider and text update while robocopy runs.
        while (!process.HasExited)
        {
            Patcher.value = fileCount;
            Kb.text = "Patch Extraction : " + Patcher.value.ToString();
            yield return null;
        }
        process.WaitForExit();
        Patcher.value = fileCount;
        Kb.text = "Patch Extraction : " + Patcher.value.ToString();
        // Drains the redirected error stream; its contents are discarded.
        process.StandardError.ReadToEnd();
        // robocopy reports success with exit codes below 8
        if (process.ExitCode < 8)
        {
            // On failure the saved flag stays true, so the next start attempts the copy again.
            OnCopyComplete();
        }
    }

    /// <summary>
    /// Starts the freshly copied program elevated, then clears and saves the flag so the next start
    /// runs the normal version check.
    /// </summary>
    void OnCopyComplete()
    {
        Test.text = "Qui va bene";
        Kb.text = "Current Version";
        System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
        startInfo.FileName = Launcher_Path + "/VelraRix/RMLauncher/RMLauncher.exe";
        startInfo.Arguments = "/c \"" + startInfo.FileName + "\"";
        startInfo.Verb = "runas";
        startInfo.UseShellExecute = true;
        System.Diagnostics.Process.Start(startInfo);
        _player.New_Launcher = false;
        _player.SavePlayer();
        Application.Quit();
    }

    /// <summary>
    /// Each link handler passes one inspector-set string to Application.OpenURL.
    /// </summary>
    public void WebSite()
    {
        Application.OpenURL(Web_Site);
    }
    public void News1()
    {
        Application.OpenURL(News_1);
    }
    public void News2()
    {
        Application.OpenURL(News_2);
    }

    public void Facebook()
    {
        Application.OpenURL(Social_1);
    }

    public void Discord()
    {
        Application.OpenURL(Social_2);
    }

    public void Youtube()
    {
        Application.OpenURL(Social_3);
    }

}
