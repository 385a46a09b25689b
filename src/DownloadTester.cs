/*
 * Exercises a chunked file transfer built on DownloadingFile. At start it writes a list of all
 * campaign files, registers a console command, and compresses a map from the Maps folder into
 * fileDat, served in 512-byte chunks. Inspector flags drive a local loop feeding one chunk per
 * frame into DL, a one-shot save, or a network announce. Over the network the receiver calls
 * StartFileReceive and asks for DL's needed chunk once a second; the sender answers from GetChunk,
 * and ReceiveChunk stores each reply and saves the decompressed file once progress reaches 1.
 * PrintFilesIDontHave compares another side's list with local files.
 */
using UnityEngine;
using System.IO;
using System;
using Assets.SimpleZip;
using System.Collections.Generic;

public class DownloadTester : MonoBehaviour {

    public static DownloadTester _TEST_Instance;
    private byte[] fileDat;
    public bool transfer;
    public bool save;
    public bool netSend;
    public string testFile = "wallTest.AOmap";
    private string filenameToSave = "transfer.AOmap";
    public string status = "FT Not started";
    public bool downloading;
    public int qProgressCount;
    public int chunkCount;
    private DownloadingFile DL;

    private float timer;

    public bool allFilesPresent;

    private void Awake() {
        _TEST_Instance = this;

    }

    // Use this for initialization
    void Start () {
        PrintWholeFileList();
        DL = new DownloadingFile();

        EEP_Game_Console._instance.registerCommand("testDownload", consoleExecute);

        // The chunks carry the test file compressed, counted as DownloadingFile counts them.
        fileDat = Zip.CompressBytes(File.ReadAllBytes(CampaignManager.campaignPath() + "/Maps/" + testFile));
        // For example 1300 compressed bytes give 1300 / 512 + 1 = 3 chunks, the last holding 276
        // bytes plus zero padding; 1024 bytes also give 3, the last being all padding.
        chunkCount = fileDat.Length / 512 + 1;
        // DL is sized for the local loop here; StartFileReceive resets it for a network transfer.
        DL.newTransfer(fileDat.Length);
	}
	
	// Update is called once per frame
	void Update () {
        // The flags are checked in order, so at most one of local transfer, save or announce runs
        // per frame, and the announce flag clears itself after one send.
        if (transfer) {
            transferFile();
        } else if (save) saveDL();
        else if (netSend) {
            StartFileSend(testFile,fileDat.Length);
            netSend = false;
        }

        // timer starts at 0, so the first request goes out on the first frame of a download and
        // then about once per second until ReceiveChunk clears downloading.
        if (downloading) {
            timer -= Time.deltaTime;
            if(timer <= 0) {
                RequestChunk();
                timer = 1f;
            }
        }
    }

    void transferFile() {
        if(DL.progress() >= 1f) {
            status = "File Transfer Complete";
            transfer = false;
        } else sendNextChunk();
    }

    string consoleExecute(List<string> command) {
        // Any non-empty argument list makes the local player request the test file; with no "Local
        // Player" object the Find result is null and the call throws.
        if (command.Count == 0) {
            return "Test Transfer requires a filename";
        }

        GameObject.Find("Local Player").GetComponent<Test_SetupLocalPlayer>().CallCmdRequestTestFile();
        return "no command found";
    }

    public void StartFileSend(string filename, int fullsize) {
        GameObject LocalPlayer = GameObject.Find("Local Player");
        // The announcement goes out only when a "Local Player" object exists, but is logged either
        // way; callers pass the compressed length as fullsize.
        if (LocalPlayer != null) {
            LocalPlayer.GetComponent<Test_SetupLocalPlayer>().CallCmdStartFileTransfer(fullsize, filename);
        }
        EEP_Game_Console._instance.consoleOutput.text += "\nStart Net File Send: " + filename + ", " + fullsize + " bytes";
        Debug.Log("Start Net File Send: " + filename + ", " + fullsize + " bytes");
    }

    public void StartFileReceive(string filename, int fullsize) {
        // This name comes from the sender and is checked only when saveDL resolves it against the
        // download folder.
        filenameToSave = filename;
        DL.newTransfer(fullsize);
        downloading = true;
        EEP_Game_Console._instance.consoleOutput.text += "\nStart Net File Receive: " + filename + ", " + fullsize + " bytes";
        Debug.Log("Start Net File Receive: " + filename + ", " + fullsize + " bytes");
    }

    void RequestChunk() {
        GameObject LocalPlayer = GameObject.Find("Local Player");
        if (LocalPlayer != null) {
            int neededChunk = DL.neededChunk();
            LocalPlayer.GetComponent<Test_SetupLocalPlayer>().CallCmdRequestChunk(neededChunk);
            // The console is cleared first so only the latest request shows.
            EEP_Game_Console._instance.consoleOutput.text = string.Empty;
            EEP_Game_Console._instance.consoleOutput.text += "\nRequesting Chunk: " + neededChunk;
            Debug.Log("Requesting Chunk: " + neededChunk);
        }
    }

    void sendNextChunk() {
        // qProgressCount is the next index for the local loop, so chunk 2 starts at byte 1024.
        int chunkStartIndex = qProgressCount * 512;
        byte[] chunk = new byte[512];

        //if last piece of sysnc
        if (qProgressCount == chunkCount - 1)
        {
            for (int i = 0; i < 512; i++)
            {
                // Bytes past the end of fileDat are zero, so every chunk is exactly 512 bytes,
                // padding included.
                if (chunkStartIndex + i >= fileDat.Length) chunk[i] = 0;
                else chunk[i] = fileDat[chunkStartIndex + i];
            }
        }
        else
        {
            for (int i = 0; i < 512; i++)
            {
                chunk[i] = fileDat[chunkStartIndex + i];
            }
        }

        sendChunk(qProgressCount, chunk);
        qProgressCount++;
        status = "Transfer is " + DL.progress().ToString("P1") + " complete.";
    }

    /// <summary>
    /// Uses the same slicing as sendNextChunk but pads only the last index, so a negative index, or
    /// one at or past chunkCount, throws IndexOutOfRangeException.
    /// </summary>
    public byte[] GetChunk(int chunkIndex) {
        EEP_Game_Console._instance.consoleOutput.text = string.Empty;
        EEP_Game_Console._instance.consoleOutput.text += "\nChunk " + chunkIndex + " requested.";
        int chunkStartIndex = chunkIndex * 512;
        byte[] chunk = new byte[512];

        if (chunkIndex == chunkCount - 1)
        {
            for (int i = 0; i < 512; i++)
            {
                if (chunkStartIndex + i >= fileDat.Length) chunk[i] = 0;
                else chunk[i] = fileDat[chunkStartIndex + i];
            }
        }
        else
        {
            for (int i = 0; i < 512; i++)
            {
                chunk[i] = fileDat[chunkStartIndex + i];
            }
        }

        return chunk;

        
    }

    void sendChunk(int chunkIndex, byte[] chunk) {      
        DL.loadChunk(chunkIndex, chunk);
    }

    public void ReceiveChunk(int chunkIndex, byte[] chunk) {
        DL.loadChunk(chunkIndex, chunk);
        EEP_Game_Console._instance.consoleOutput.text += "\nChunk recived. Transfer is " + DL.progress().ToString("P1") + " complete.";
        status = "Transfer is " + DL.progress().ToString("P1") + " complete.";
        // Saving happens here directly, without the save flag, and polling stops.
        if (DL.progress()>=1f) {
        	saveDL();
            downloading = false;
        }
    }

    void finishLoad() {

    }

    void saveDL() {
        if (DL.progress() >= 1f)
        {
            string saveFolder = Path.GetFullPath(Application.persistentDataPath + "/DL Test/");
            string savePath = Path.GetFullPath(Path.Combine(saveFolder, filenameToSave));
            // GetFullPath keeps the trailing separator, so the prefix test passes only paths
            // inside this folder: "map.AOmap" passes, while "../map.AOmap" or a sibling such as
            // "DL Test2" resolves outside and is refused.
            if (!savePath.StartsWith(saveFolder, StringComparison.Ordinal))
            {
                EEP_Game_Console._instance.consoleOutput.text += "\nDownload Complete. Not saving " + filenameToSave + ": path is outside the download folder.";
                Debug.LogWarning("Not saving " + filenameToSave + ": path is outside the download folder.");
                save = false;
                return;
            }
            Directory.CreateDirectory(saveFolder);
            EEP_Game_Console._instance.consoleOutput.text += "\nDownload Complete. Saving " + filenameToSave;
            // DL holds compressed bytes, so they are decompressed before writing.
            File.WriteAllBytes(savePath, Zip.DecompressBytes(DL.loadedData()));
        }
        // Cleared on every path, so the save branch in Update runs once per request.
        save = false;
    }


    void PrintWholeFileList()
    {
        File.WriteAllText(CampaignManager.campaignPath() + "/fileList.txt", PrintFileList(CampaignManager.campaignPath()));
    }

    /// <summary>
    /// Recurses through the tree and returns one line per file and per folder, with the campaign
    /// root cut off so each line begins at the separator after it. A folder's own line comes before
    /// its contents, and path must lie under the campaign root.
    /// </summary>
    string PrintFileList(string path)
    {
        string toReturn = string.Empty;
        int campaignRootLength = CampaignManager.campaignPath().Length;

        //For all the files in that directory
        foreach (string filename in Directory.GetFiles(path))
        {
            toReturn += filename.Substring(campaignRootLength) + "\n";
        }

        foreach (string subDir in Directory.GetDirectories(path))
        {
            toReturn += subDir.Substring(campaignRootLength) + "\n";
            toReturn += PrintFileList(subDir);
        }
        return toReturn;
    }

    public string FileList()
    {
        return PrintFileList(CampaignManager.campaignPath());
    }

    public void PrintFilesIDontHave(string fileList) {
        allFilesPresent = true;
        // "\n"[0] is the newline character. The empty piece after the final newline and any entry
        // without a dot, such as most folder lines, are skipped.
        string[] inFiles = fileList.Split("\n"[0]);
        string filesIDontHave = "These are the files you don't have:\n";

        for(int i = 0; i < inFiles.Length; i++)
        {
            if (inFiles[i].Contains(".")) { 
                // Each entry keeps its leading separator, so appending it to campaignPath rebuilds
                // the local path.
                if (!File.Exists(CampaignManager.campaignPath() + inFiles[i]))
                {
                    filesIDontHave += CampaignManager.campaignPath() + inFiles[i] + "\n";
                    allFilesPresent = false;
                }
            }
        }
        // Written on every call, holding just the header when allFilesPresent stays true.
        File.WriteAllText(CampaignManager.campaignPath() + "/neededFiles.txt", filesIDontHave);
    }

}
