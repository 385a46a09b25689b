using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Engine state is static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the host's scene on a data folder and plays it as a user would, one line a frame.
/// </summary>
static class Game
{
    public static string Start(string data = null)
    {
        data = data ?? Directory.CreateTempSubdirectory("game").FullName;
        Host.Start(data);
        Frames(1);
        return data;
    }

    /// <summary>
    /// A new data folder whose campaign "tomb" is loaded at start, with map as its test file.
    /// Returns the campaign's folder.
    /// </summary>
    public static string StartCampaign(byte[] map = null)
    {
        string data = Start();
        Create("Tomb", "tomb");
        if (map != null) File.WriteAllBytes(data + "/Campaigns/tomb/Maps/wallTest.AOmap", map);
        Start(data);
        return data + "/Campaigns/tomb";
    }

    public static void Frames(int count, float deltaTime = 0.1f)
    {
        for (int i = 0; i < count; i++) Engine.Frame(deltaTime);
    }

    public static void Say(params string[] lines)
    {
        foreach (string line in lines)
        {
            Host.Handle(line);
            Frames(1);
        }
    }

    public static void Create(string name, string root)
    {
        Say("click New Campaign", "type Campaign Name=" + name, "type Campaign Root=" + root, "type Campaign Version=1.5",
            "type Campaign Author=Ann", "type Campaign Description=A crypt", "click New Campaign");
    }

    /// <summary>
    /// The text of the field, or of the label, of that name.
    /// </summary>
    public static string Text(string name)
    {
        GameObject o = GameObject.Find(name);
        return o.GetComponent<InputField>()?.text ?? o.GetComponentInChildren<Text>().text;
    }

    public static string Log(Action action)
    {
        TextWriter output = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(output);
        }
        return log.ToString();
    }
}
