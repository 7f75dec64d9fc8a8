/*
 * Gives each test a fresh game. Start resets the engine, clears two types' static flags, points
 * PlayerPrefs at a prefs file and starts the host. Saved first writes a changed default player
 * into a new prefs file. Screen, Do and Player read and drive what the host shows. Tests share
 * this static state, so parallel test runs are turned off.
 */
using System;
using System.IO;
using System.Reflection;
using Entity;
using Newtonsoft.Json;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as play/ does, on a fresh engine, and reads what it shows.</summary>
public static class Run
{
    public static string Prefs;

    public static void Start(string prefs = null)
    {
        Engine.Reset();
        // Sets the private static _inited field on both types back to false, so a second Start in
        // the same process does not find them already set.
        foreach (Type t in new[] { typeof(GamePrepare), typeof(NativeCallBack) })
            t.GetField("_inited", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        // Prefs keeps the file path so a test can restart on the same save with Start(Run.Prefs).
        PlayerPrefs.FilePath = Prefs = prefs ?? NewPrefs();
        Host.Start();
    }

    /// <summary>Starts with a saved player changed by the action (level 2 or more opens MergeScene).</summary>
    public static void Saved(Action<PlayerInfo> change)
    {
        PlayerInfo player = PlayerInfo.CreateDefault();
        change(player);
        PlayerPrefs.FilePath = NewPrefs();
        // The player is written before Start, so the host finds it under "player_key" when it
        // loads.
        PlayerPrefs.SetString("player_key", JsonConvert.SerializeObject(player));
        Start(PlayerPrefs.FilePath);
    }

    public static string NewPrefs()
    {
        // A new Guid per call gives each run its own save file.
        return Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json");
    }

    public static PlayerInfo Player { get { return UnitySingleton<PlayerMan>.Instance.player; } }
    public static string Screen { get { return Host.Screen(); } }

    public static void Do(params string[] commands)
    {
        foreach (string c in commands) Host.Run(c);
    }

    public static object Field(object target, string name)
    {
        // GetField returns null for an unknown name, so a wrong name fails with
        // NullReferenceException.
        return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
    }
}
