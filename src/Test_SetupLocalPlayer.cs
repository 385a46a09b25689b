using UnityEngine;

/// <summary>
/// The local player's side of the download test. The host is server and local player in one
/// process, so each command runs here directly on the host's DownloadTester.
/// </summary>
public class Test_SetupLocalPlayer : MonoBehaviour {

    public void CallCmdRequestTestFile() {
        DownloadTester._TEST_Instance.netSend = true;
    }

    public void CallCmdStartFileTransfer(int fullsize, string filename) {
        DownloadTester._TEST_Instance.StartFileReceive(filename, fullsize);
    }

    public void CallCmdRequestChunk(int chunkIndex) {
        DownloadTester._TEST_Instance.ReceiveChunk(chunkIndex, DownloadTester._TEST_Instance.GetChunk(chunkIndex));
    }
}
