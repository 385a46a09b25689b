/*
 * Drives the game through the Game helpers: each test starts a campaign whose test map is random
 * bytes, gives console lines or sets fields on the download tester, and advances frames. It then
 * checks the console, status text and files under the persistent data path. One test works on
 * DownloadingFile alone to pin how chunks are counted, ignored and joined. The last test checks
 * the campaign's file list and the list of files that are missing.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using Xunit;

public class DownloadTests
{
    [Fact]
    public void TheConsoleRunsTheCommandOfTheFirstWordAndNamesUnknownOnes()
    {
        Game.StartCampaign();
        Game.Say("testDownload", "fly away");
        // Only the first word picks the command: "testDownload" with no filename names what it
        // lacks, and "fly away" is reported as the unknown command "fly".
        Assert.EndsWith("\nTest Transfer requires a filename\nUnknown command: fly", Game.Text("Console Output"));
    }

    [Fact]
    public void TestDownloadSendsTheMapAChunkASecondAndSavesItDecompressed()
    {
        byte[] map = RandomNumberGenerator.GetBytes(3000);
        Game.StartCampaign(map);
        string data = Application.persistentDataPath;
        Game.Say("testDownload wallTest.AOmap");
        // With one-second frames, nothing is saved after three seconds, and the whole map is on
        // disk, byte for byte, ten seconds later.
        Game.Frames(3, 1f);
        Assert.False(File.Exists(data + "/DL Test/wallTest.AOmap"));
        Game.Frames(10, 1f);
        Assert.Equal(map, File.ReadAllBytes(data + "/DL Test/wallTest.AOmap"));

        // A name that leads outside DL Test is not saved.
        DownloadTester._TEST_Instance.StartFileReceive("../escaped.AOmap", 100);
        // One 512-byte chunk covers a 100-byte transfer, so the file completes and the save is
        // tried and refused.
        DownloadTester._TEST_Instance.ReceiveChunk(0, new byte[512]);
        Assert.False(File.Exists(data + "/escaped.AOmap"));
        Assert.Contains("path is outside the download folder", Game.Text("Console Output"));
    }

    [Fact]
    public void TheLocalTransferMovesTheMapChunkByChunkAndSaveWritesIt()
    {
        byte[] map = RandomNumberGenerator.GetBytes(3000);
        Game.StartCampaign(map);
        string data = Application.persistentDataPath;
        DownloadTester tester = DownloadTester._TEST_Instance;
        tester.transfer = true;
        // Three default 0.1 s frames bring the status to half done, and four more finish it.
        Game.Frames(3);
        Assert.StartsWith("Transfer is 50.0", tester.status);
        Game.Frames(4);
        Assert.Equal("File Transfer Complete", tester.status);

        tester.save = true;
        // The save flag writes the received bytes to transfer.AOmap within one frame.
        Game.Frames(1);
        Assert.Equal(map, File.ReadAllBytes(data + "/DL Test/transfer.AOmap"));
    }

    [Fact]
    public void ADownloadingFileCountsEachChunkOnceAndAsksOnlyForMissingOnes()
    {
        DownloadingFile file = new DownloadingFile();
        // This chunk arrives before any transfer has begun, so the later data shows the 7s rather
        // than its zeros.
        file.loadChunk(0, new byte[512]);
        file.newTransfer(1000);
        file.loadChunk(0, Enumerable.Repeat((byte)7, 512).ToArray());
        file.loadChunk(0, Enumerable.Repeat((byte)7, 512).ToArray());
        file.loadChunk(2, new byte[512]);
        file.loadChunk(-1, new byte[512]);
        // Of 1000 bytes' two chunks, only chunk 0 counts, once despite the repeat; chunks 2 and -1
        // lie out of range, giving 1 of 2 = 0.5.
        Assert.Equal(0.5f, file.progress());
        // Asked twenty times, it names chunk 1 each time, as that is the only chunk missing.
        for (int i = 0; i < 20; i++) Assert.Equal(1, file.neededChunk());

        file.loadChunk(1, Enumerable.Repeat((byte)9, 512).ToArray());
        Assert.Equal(1f, file.progress());
        // The joined data is cut to the transfer size: 512 sevens, then 1000 - 512 = 488 nines.
        Assert.Equal(Enumerable.Repeat((byte)7, 512).Concat(Enumerable.Repeat((byte)9, 488)), file.loadedData());

        file.newTransfer(1024);
        file.loadChunk(0, new byte[512]);
        file.loadChunk(1, new byte[512]);
        // A new transfer starts empty, and 1024 bytes make three chunks (1024 / 512 + 1), so two
        // of them give 2/3.
        Assert.Equal(2f / 3f, file.progress());
    }

    [Fact]
    public void TheFileListNamesTheCampaignsFilesAndTheMissingOnes()
    {
        string root = Game.StartCampaign();
        string list = File.ReadAllText(root + "/fileList.txt");
        Assert.Contains("/campaignInfo.txt\n", list);
        // Paths are relative to the campaign folder and end in a newline, and folders such as
        // /Maps are listed before their files.
        Assert.Contains("/Maps\n/Maps/wallTest.AOmap\n", list);

        DownloadTester tester = DownloadTester._TEST_Instance;
        tester.PrintFilesIDontHave(tester.FileList() + "/Maps/lost.AOmap\n");
        Assert.False(tester.allFilesPresent);
        // A listed path not on disk is written out with the campaign folder in front, under the
        // heading.
        Assert.Equal("These are the files you don't have:\n" + root + "/Maps/lost.AOmap\n", File.ReadAllText(root + "/neededFiles.txt"));

        tester.PrintFilesIDontHave(tester.FileList());
        Assert.True(tester.allFilesPresent);
        // When every file is present, the file holds only the heading.
        Assert.Equal("These are the files you don't have:\n", File.ReadAllText(root + "/neededFiles.txt"));
    }
}
