// The host's part of Unity: builds RMLauncher's scene as the Inspector sets it, sends Start,
// then clicks each button named on the command line, printing the screen after each step.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class Program
{
    public static GameObject Scene()
    {
        GameObject scene = new GameObject();
        RMLauncher launcher = scene.AddComponent<RMLauncher>();
        Player player = scene.AddComponent<Player>();
        launcher.Target = scene;
        player.Target = scene;
        launcher.Launcher_Version = new GameObject().AddComponent<Text>();
        launcher.Kb = new GameObject().AddComponent<Text>();
        launcher.Test = new GameObject().AddComponent<Text>();
        launcher.Patcher = new GameObject().AddComponent<Slider>();
        launcher.Button_Games = new GameObject();
        launcher.New_Versione_Mex = new GameObject();
        // The folder that SaveSystem's fixed path names, in full: Mono strips "C:" from a process's file name.
        launcher.Launcher_Path = Path.GetFullPath("C:/Users/Public");
        player.Version_Launcher = "1.0";
        // Local addresses; the tests replace both with file URIs in their own folder.
        launcher.Download_Launch_Version = "http://127.0.0.1:8000/LauncherVersion.zip";
        launcher.Download_new_Launcher = "http://127.0.0.1:8000/Launcher.zip";
        launcher.Web_Site = "https://velrarix.example/";
        launcher.News_1 = "https://velrarix.example/news/1";
        launcher.News_2 = "https://velrarix.example/news/2";
        launcher.Social_1 = "https://facebook.example/VelraRix";
        launcher.Social_2 = "https://discord.example/VelraRix";
        launcher.Social_3 = "https://youtube.example/VelraRix";
        return scene;
    }

    static void Main(string[] args)
    {
        // Application.Quit only raises quitting, so this ends the process there; buttons named
        // after it on the command line never run.
        Application.quitting += () => Environment.Exit(0);
        GameObject scene = Scene();
        // Calls Start on each component that has one, RMLauncher before Player, in the order they
        // were added.
        scene.SendMessage("Start");
        Print(scene.GetComponent<RMLauncher>());
        foreach (string button in args)
        {
            // Each argument is a method name; a name that no component has does nothing.
            scene.SendMessage(button);
            Print(scene.GetComponent<RMLauncher>());
        }
    }

    static void Print(RMLauncher launcher)
    {
        // Reads every object that Scene sets; one left null would throw here.
        Console.WriteLine("Launcher_Version: {0} | Kb: {1} | Test: {2} | Patcher: {3}/{4} | Button_Games: {5} | New_Versione_Mex: {6}",
            launcher.Launcher_Version.text, launcher.Kb.text, launcher.Test.text, launcher.Patcher.value, launcher.Patcher.maxValue,
            launcher.Button_Games.activeSelf ? "shown" : "hidden", launcher.New_Versione_Mex.activeSelf ? "shown" : "hidden");
    }
}
