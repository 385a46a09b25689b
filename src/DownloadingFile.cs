/*
 * Reassembles a byte array from numbered 512-byte chunks that may arrive in any order or more than
 * once. Call newTransfer first to size the buffer and chunk flags; loadChunk then places each
 * chunk and counts it once, progress reports that count as a fraction, and neededChunk picks a
 * random chunk still missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DownloadingFile  {

    byte[] bits;

    bool[] chunkKeeper;

    int qProgressCount;
    int chunkCount;

    // Use this for initialization
	public DownloadingFile () {
		
	}

    public void newTransfer(int arraySize)
    {
        int chunkSize = 512;

        // One extra chunk is always added, so 1000 bytes gives 2 chunks and 1024 gives 3.
        chunkCount = (arraySize / chunkSize) + 1;
        bits = new byte[arraySize];
        chunkKeeper = new bool[chunkCount];
        qProgressCount = 0;

    }
    public float progress()
    {

        return (float)qProgressCount / chunkCount;
    }
    public void loadChunk(int chunkIndex,byte[] data)
    {

        int chunkSize = 512;
        if (bits == null || chunkKeeper == null || data == null || chunkIndex < 0 || chunkIndex >= chunkCount)
        {
            return;
        }
        // Chunk 2 starts at byte 1024; copying stops at the buffer end or the data end, clipping
        // odd-sized chunks.
        int startPoint = chunkIndex * chunkSize;

        

        if(chunkIndex == chunkCount -1)
        {
            for (int i = 0; i < chunkSize; i++)
            {
                if((startPoint + i) >= bits.Length || i >= data.Length)
                {
                    break;
                }
                bits[i + startPoint] = data[i];
            }
        }
        else
        {
            for (int i = 0; i < chunkSize; i++)
            {
                if ((startPoint + i) >= bits.Length || i >= data.Length)
                {
                    break;
                }
                bits[i + startPoint] = data[i];
            }
        }

        // Repeated chunks are copied again but counted once, so progress never exceeds 1.
        if (!chunkKeeper[chunkIndex])
        {
            chunkKeeper[chunkIndex] = true;
            qProgressCount += 1;
        }
        
    }
    public byte[] loadedData()
    {
        return bits;
    }
    public int neededChunk()
    {
        List<int> needKeeper = new List<int>();

       Debug.Log("Chunk keeper length," + chunkKeeper.Length);

        for(int i = 0; i < chunkKeeper.Length; i++)
        {
            if(chunkKeeper[i] == false)
            {
                needKeeper.Add(i);
            }
            
        }

        // The int overload of Random.Range excludes its upper bound, so every missing index can be
        // chosen.
        return needKeeper[UnityEngine.Random.Range(0, needKeeper.Count)];
       


    }

}
