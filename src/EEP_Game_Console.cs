using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Game console. A typed line runs the command registered under its first word with the other
/// words, and the reply is added to consoleOutput.
/// </summary>
public class EEP_Game_Console : MonoBehaviour {

    public static EEP_Game_Console _instance;
    public Text consoleOutput;

    private Dictionary<string, Func<List<string>, string>> commands = new Dictionary<string, Func<List<string>, string>>();

    void Awake() {
        _instance = this;
    }

    public void registerCommand(string name, Func<List<string>, string> handler) {
        commands[name] = handler;
    }

    public void runCommand(string line) {
        List<string> words = new List<string>(line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        if (words.Count == 0) return;
        string command = words[0];
        words.RemoveAt(0);
        if (commands.ContainsKey(command)) {
            consoleOutput.text += "\n" + commands[command](words);
        } else consoleOutput.text += "\nUnknown command: " + command;
    }
}
