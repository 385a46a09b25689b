/*
 * Checks the scene's managers after a fresh start: how campaign textures and material packs are
 * pooled, how a model is loaded off the main thread, and how lighting and floating notes change
 * from frame to frame. Tests that write into the campaign's folders load the campaign again, so
 * the asset pool reads what was written.
 */
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SceneTests
{
    [Fact]
    public void CampaignTexturesArePooledByFileNameAndUnknownKeysGetTheDefault()
    {
        string root = Game.StartCampaign();
        File.WriteAllBytes(root + "/Textures/wall.png", new byte[] { 1, 2 });
        File.WriteAllBytes(root + "/Textures/floor.jpg", new byte[] { 3 });
        File.WriteAllText(root + "/Textures/notes.txt", "not a texture");
        CampaignManager._instance.LoadCampaign("tomb");

        AssetManager assets = AssetManager._instance;
        // A png's file bytes are kept as they are in the texture's data.
        Assert.Equal(new byte[] { 1, 2 }, ((Texture2D)assets.getLoadedTexture("wall.png")).data);
        Assert.Equal("floor.jpg", assets.getLoadedTexture("floor.jpg").name);
        // A file that is not an image, like an unknown key, gets back the very same default
        // object.
        Assert.Same(assets.getLoadedTexture("default"), assets.getLoadedTexture("notes.txt"));
        Assert.Same(assets.getLoadedMaterial("default", null), assets.getLoadedMaterial("nothing", null));
    }

    [Fact]
    public void AMaterialPackBuildsAMaterialWithItsTexturesAndTints()
    {
        string root = Game.StartCampaign();
        File.WriteAllBytes(root + "/Textures/wall.png", new byte[] { 1 });
        File.WriteAllText(root + "/Textures/stone.matPaq", "{\"name\":\"stone\",\"baseTex\":\"wall.png\",\"tint1\":{\"r\":1,\"g\":0,\"b\":0,\"a\":1},\"tint4\":{\"r\":0,\"g\":0,\"b\":1,\"a\":1}}");
        CampaignManager._instance.LoadCampaign("tomb");

        Material stone = AssetManager._instance.getLoadedMaterial("stone", null);
        // The pack's baseTex goes to the _Decal slot, and _Diff stays empty because the pack names
        // no texture for it.
        Assert.Equal("wall.png", stone.GetTexture("_Decal").name);
        Assert.Null(stone.GetTexture("_Diff"));
        // tint1 and tint4 land in _Color1 and _Color4, and their alpha of 1 matches the
        // three-argument Color.
        Assert.Equal((new Color(1, 0, 0), new Color(0, 0, 1)), (stone.GetColor("_Color1"), stone.GetColor("_Color4")));
    }

    [Fact]
    public void TheMaterialLoaderPutsItsPacksMaterialIntoThePool()
    {
        string root = Game.StartCampaign();
        File.WriteAllText(root + "/Textures/moss.matPaq", "{\"name\":\"moss\",\"tint2\":{\"r\":0,\"g\":1,\"b\":0,\"a\":1}}");
        new Loader_Material().Start(null, "moss");
        // The pack is deleted before the check, so the material must already have been built and
        // pooled when Start ran.
        File.Delete(root + "/Textures/moss.matPaq");
        Assert.Equal(new Color(0, 1, 0), AssetManager._instance.getLoadedMaterial("moss", null).GetColor("_Color2"));
    }

    [Fact]
    public void AMiniatureButtonLoadsItsModelInTheBackground()
    {
        string root = Game.StartCampaign();
        File.WriteAllText(root + "/Models/cube.obj", "v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nf 1/1 2/2 3/3 4/4\n");
        CampaignManager._instance.LoadCampaign("tomb");
        Game.Say("click cube.obj");
        Assert.Null(GameObject.Find("cube"));

        // After the 3-6 s delay the model waits for the main thread, where engine objects are made.
        Thread.Sleep(6500);
        // Even after the delay, the model only appears once a frame runs.
        Assert.Null(GameObject.Find("cube"));
        Game.Frames(1);
        GameObject cube = GameObject.Find("cube");
        Mesh mesh = cube.GetComponent<MeshFilter>().mesh;
        Assert.Equal(new Vector3(1, 1, 0), mesh.vertices[2]);
        // The obj's 1-based indices become 0-based, and the four-cornered face is split into two
        // triangles that share corner 0.
        Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, mesh.triangles);
    }

    [Fact]
    public void TheLightManagerSetsTheLightAndTurnsTheSunOverTime()
    {
        Game.Start();
        AO_LightManager lights = AO_LightManager._instance;
        GameObject sun = GameObject.Find("Directional Light");
        lights.setValue("Sun Color", Color.black);
        lights.setValue("Sun Angle", new Vector3(10, 20, 0));
        lights.setValue("Ambient Color", Color.white);
        lights.setValue("Ambient Intensity", 0.25f);
        Assert.Equal(Color.black, sun.GetComponent<Light>().color);
        Assert.Equal((Color.white, 0.25f), (RenderSettings.ambientLight, RenderSettings.ambientIntensity));
        Game.Frames(2, 1f);
        // The angle is checked only after two frames have run, while the colours are already in
        // place as soon as they are set.
        Assert.Equal(new Vector3(10, 20, 0), sun.transform.eulerAngles);

        lights.setValue("Timescale", 15f);
        lights.setValue("Traverse the abyss of time", true);
        Game.Frames(2, 0.5f);
        // At timescale 15 with time flowing, 2 × 0.5 s of frames turns the sun's x angle by 15,
        // from 10 to 25.
        Assert.Equal(new Vector3(25, 20, 0), sun.transform.eulerAngles);
    }

    [Fact]
    public void AFloatingNoteShowsItsMessageOverThePointAndGoesAfterItsTime()
    {
        Game.Start();
        FloatyNoteManager._instance.FloatNote(new Vector3(3, 4, 5), "Crit!", 1f, 2f, 0f, 30f);
        Game.Frames(5, 0.5f);
        Text note = GameObject.Find("F-note").GetComponent<Text>();
        Assert.Equal("Crit!", note.text);
        Assert.Equal(new Vector3(3, 4, 5), note.transform.parent.position);
        // After 2.5 s of frames the note still shows, hangs under an object at the given point,
        // and has risen past 25 in local height.
        Assert.True(note.transform.localPosition.y > 25f);

        Game.Frames(2, 0.5f);
        // One more second of frames and the note is gone.
        Assert.Null(GameObject.Find("F-note"));
    }
}
