/*
 * Checks the campaign panel from the outside. Each test starts a scene on a data folder through
 * Game and drives it with lines in the form Host.Handle reads (click NAME, type NAME=TEXT). It
 * then inspects the folders and campaignInfo.txt on disk, the texts of named objects, and whether
 * GameObject.Find sees an object, which it does only while that object and its parents are active.
 * The tests share process-wide state such as the static _instance fields and, in the last test,
 * the PATH variable.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CampaignTests
{
    [Fact]
    public void NewCampaignMakesTheFolderFromTheFormAndLoadsIt()
    {
        string data = Game.Start();
        Game.Create("Tomb", "tomb");

        string root = data + "/Campaigns/tomb";
        CampaignManager.campaignData info = JsonUtility.FromJson<CampaignManager.campaignData>(File.ReadAllText(root + "/campaignInfo.txt"));
        // Create receives only a name and a root here, so the version 1.5, "Ann" and "A crypt"
        // must come from Game.Create itself.
        Assert.Equal(("tomb", "Tomb", 1.5f, "Ann", "A crypt"), (info.fileRoot, info.campaignName, info.version, info.author, info.description));
        // Folder names may contain a space or a subfolder, as "u LoreSheets" and "Audio/Effects"
        // show.
        foreach (string folder in new[] { "LoreSheets", "Maps", "Models", "Scripts", "Audio/Effects", "Audio/Music", "TableTopTemplates", "Textures", "u LoreSheets", "u PersistentTTI" })
        {
            Assert.True(Directory.Exists(root + "/" + folder), folder);
        }
        Assert.True(File.Exists(root + "/Maps/wallTest.AOmap"));
        // The My Campaigns label shows the name of the campaign that is currently loaded.
        Assert.Equal("Tomb", Game.Text("My Campaigns"));
        Assert.NotNull(GameObject.Find("tomb"));
        Assert.True(GameObject.Find("Campaign Name").GetComponent<InputField>().readOnly);
    }

    [Fact]
    public void NewCampaignNeedsEveryFieldAndNeverOverwrites()
    {
        string data = Game.Start();
        // Only two fields are filled, so the second click must create nothing.
        Game.Say("click New Campaign", "type Campaign Name=Tomb", "type Campaign Root=tomb", "click New Campaign");
        Assert.False(Directory.Exists(data + "/Campaigns/tomb"));

        Game.Create("Tomb", "tomb");
        string info = File.ReadAllText(data + "/Campaigns/tomb/campaignInfo.txt");
        Assert.Contains("Campaign already exists!", Game.Log(() => Game.Create("Other", "tomb")));
        // A refused Create leaves the existing campaignInfo.txt byte for byte unchanged.
        Assert.Equal(info, File.ReadAllText(data + "/Campaigns/tomb/campaignInfo.txt"));
    }

    [Fact]
    public void TheListHasAButtonPerCampaignAndAClickShowsItReadOnly()
    {
        string data = Game.Start();
        Game.Create("Tomb", "tomb");
        Game.Create("Keep", "keep");
        // junk has no campaignInfo.txt, so it should get no button in the list.
        Directory.CreateDirectory(data + "/Campaigns/junk");
        // The first click hides the panel and the second shows it again, after which the list
        // holds one button per campaign.
        Game.Say("click My Campaigns", "click My Campaigns");
        Assert.Equal(2, GameObject.Find("Campaign List").transform.childCount);
        Assert.Null(GameObject.Find("junk"));

        Game.Say("click tomb");
        Assert.Equal(("Tomb", "tomb"), (Game.Text("Campaign Name"), Game.Text("Campaign Root")));
        Assert.True(GameObject.Find("Campaign Root").GetComponent<InputField>().readOnly);
        // Viewing a campaign does not load it; Keep, created last, stays loaded.
        Assert.Equal("Keep", Game.Text("My Campaigns"));
    }

    [Fact]
    public void LoadCampaignLoadsTheRootFieldsFolderAgainAtTheNextStart()
    {
        string data = Game.Start();
        Game.Create("Tomb", "tomb");
        Game.Create("Keep", "keep");
        Game.Say("click tomb", "click Load Campaign");
        Assert.Equal("Tomb", Game.Text("My Campaigns"));

        string log = Game.Log(() => Game.Say("click New Campaign", "type Campaign Root=nowhere", "click Load Campaign"));
        Assert.Contains("Campaign Folder 'nowhere' not found!", log);
        Assert.Equal("Tomb", Game.Text("My Campaigns"));

        // Starting again on the same folder has to bring back the last campaign loaded.
        Game.Start(data);
        Assert.Equal("Tomb", Game.Text("My Campaigns"));
        Assert.Equal("tomb", CampaignManager._instance.currentCampaign.fileRoot);
    }

    [Fact]
    public void MyCampaignsTogglesThePanelAndOnlineHidesTheControls()
    {
        Game.Start();
        Game.Say("click My Campaigns");
        // Find sees only active objects, so a hidden panel gives null.
        Assert.Null(GameObject.Find("Campaign Panel"));
        Game.Say("click My Campaigns");
        Assert.NotNull(GameObject.Find("New Campaign"));

        AO_NetworkUI._instance.online = true;
        // The online flag takes effect only once a frame has run.
        Game.Frames(1);
        Assert.Null(GameObject.Find("Campaign Controls"));
        // Only the controls are hidden; the rest of the panel stays visible.
        Assert.NotNull(GameObject.Find("Campaign Name"));
    }

    [Fact]
    public void OpenCampaignFolderHandsTheFolderToTheFileBrowser()
    {
        string root = Game.StartCampaign();
        // The file browser is this machine's xdg-open: here, one that writes down what it opens.
        string bin = Directory.CreateTempSubdirectory("bin").FullName;
        File.WriteAllText(bin + "/xdg-open", "#!/bin/sh\necho \"$1\" > \"" + bin + "/opened\"\n");
        File.SetUnixFileMode(bin + "/xdg-open", UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        string path = Environment.GetEnvironmentVariable("PATH");
        // Putting bin first makes this script shadow any system xdg-open.
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        try
        {
            Game.Say("click Open Campaign Folder");
        }
        finally
        {
            // PATH is restored even if the click throws, so later tests see the usual one.
            Environment.SetEnvironmentVariable("PATH", path);
        }
        // The script runs as a separate process, so the test waits up to 50 × 100 ms, about five
        // seconds, for its file.
        for (int i = 0; i < 50 && !File.Exists(bin + "/opened"); i++) Thread.Sleep(100);
        // Trim drops the newline that echo adds.
        Assert.Equal(root, File.ReadAllText(bin + "/opened").Trim());
    }
}
