/*
 * Queues requests to pull one named entry out of a zip archive and write it under the extract
 * path, running one coroutine per request. RequestExtract puts a container on the sync or async
 * queue, and Update, each frame, starts at most one queued request while fewer than
 * extractParallelMax are running, checking the sync queue before the async one. CoExtract picks
 * the archive, waits for it to exist, extracts the matching entry into memory and checks its CRC
 * before writing it to disk. It then calls the callback and frees its parallel slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using Ionic.Crc;

public class FileExtractor : SingletonMonoBehaviour<FileExtractor>
{
    /// <summary>
    /// Doubles as the index into requestList: Sync is 0 and Async is 1, matching the order in which
    /// Awake adds the two queues.
    /// </summary>
    private enum RequestType
    {
        Sync,
        Async,

        Max,
    }

    /// <summary>
    /// Per-request state, filled by RequestExtract with path, callback and sync flag, then updated
    /// by CoExtract with progress, size and isWork.
    /// </summary>
    public class FileContainer
    {
        public string relativePath;
        public int progress;
        public long size;

        public bool extractSync;
        public Action<bool> cbFinish;

        /// <summary>
        /// Set once a matching entry has been handled, and CoExtract turns it into the callback's
        /// argument.
        /// </summary>
        public bool isWork; // for debug
    }

    /// <summary>
    /// Non-generic queues hold plain objects, so Update casts each dequeued item back with as.
    /// </summary>
    private List<System.Collections.Queue> requestList;

    /// <summary>
    /// Number of CoExtract coroutines running, raised in Update when one starts and lowered at the
    /// end of CoExtract.
    /// </summary>
    public int extractParallelCount;
    /// <summary>
    /// Awake sets this to 1, so only one extraction runs at a time unless it is changed.
    /// </summary>
    public int extractParallelMax;
    /// <summary>
    /// Counts every RequestExtract call and is never lowered here.
    /// </summary>
    public int requestCount;

    private byte[] workBuffer;

    private static int WORK_BUFFER_SIZE = 32768;

    /// <summary>
    /// Must run before RequestExtract or Update, since both index requestList, which is null until
    /// this point.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        requestList = new List<System.Collections.Queue>();
        requestList.Add(new System.Collections.Queue());
        requestList.Add(new System.Collections.Queue());

        requestCount = 0;
        extractParallelCount = 0;
        extractParallelMax = 1;

        workBuffer = new byte[WORK_BUFFER_SIZE];
    }

    public void Update()
    {
        // Starts at most one request per frame, so with a higher max the free slots fill over
        // several frames.
        if (extractParallelCount < extractParallelMax)
        {
            FileContainer request = null;
            if (requestList[(int)RequestType.Sync].Count > 0)
            {
                request = requestList[(int)RequestType.Sync].Dequeue() as FileContainer;
            }
            else if (requestList[(int)RequestType.Async].Count > 0)
            {
                request = requestList[(int)RequestType.Async].Dequeue() as FileContainer;
            }

            if (request != null)
            {
                StartCoroutine(CoExtract(request));
                extractParallelCount++;
            }
        }
    }

    /// <summary>
    /// sync defaults to true, so callers that omit it get the priority queue; the method only
    /// enqueues, and work begins on a later Update.
    /// </summary>
    public void RequestExtract(string relativePath, Action<bool> cbFinish, bool sync = true)
    {
        requestCount++;
        FileContainer container = new FileContainer
        {
            relativePath = relativePath,
            cbFinish = cbFinish,
            extractSync = sync,
        };

        if (sync)
        {
            requestList[(int)RequestType.Sync].Enqueue(container);
        }
        else
        {
            requestList[(int)RequestType.Async].Enqueue(container);
        }
    }

    /// <summary>
    /// Extract 함수가 실행 완료 되어도 실제로 file들이 disk에 써질 때가 있음
    /// 기다리지 않고 다음 Extract를 시행하면 에러 가능성이 있어 보여서 추가 함
    /// AssemblyObb를 extract 하고 mono에서 불러 들이는데 
    /// 불러들일 때 없는 경우가 생기는 경우가 있음
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    private IEnumerator BlockUntilFileExists(string filePath)
    {
        // Real seconds, so the wait gives up after 500 seconds and just ends, and CoExtract then
        // goes on to open the archive.
        float timeout = 500.0f;
        float startTime = UnityEngine.Time.realtimeSinceStartup;

        while (File.Exists(filePath) == false)
        {
            if (UnityEngine.Time.realtimeSinceStartup - startTime > timeout)
            {
                yield break;
            }

            // Yielding 0 waits one frame between checks.
            yield return 0;
        }
        yield return 0;
    }

    private IEnumerator CoExtract(FileContainer data)
    {
        string rootPath = null;
        // Both OBB names map to the APK file path, so those requests read from that archive, while
        // every other name has its own archive.
        switch (data.relativePath)
        {
            case GlobalVar.OBB_FILE_NAME_MAIN:
            case GlobalVar.OBB_FILE_NAME_PATCH:
                rootPath = GlobalVar.GetApkFilePath();
                break;
            default:
                // The archive AssetSynchronizer stored in the cache path for this file.
                rootPath = ExternalUtil.CreateCacheFullpath(data.relativePath);
                break;
        }
        yield return StartCoroutine(BlockUntilFileExists(rootPath));

        // Plain string concatenation, so for 'a/b.bin' the output is ExtractPath() followed
        // directly by 'a/b.bin'.
        string extractFilePath = GlobalVar.ExtractPath() + data.relativePath;

        var zipReadOptions = new ReadOptions();
        zipReadOptions.Encoding = System.Text.Encoding.UTF8;
        zipReadOptions.StatusMessageWriter = null;

        // The using block keeps the archive open across the yields inside the loop and disposes it
        // once the loop ends.
        using (ZipFile zipFile = ZipFile.Read(rootPath, zipReadOptions))
        {
            int entriesExtracted = 0;

            IEnumerator<ZipEntry> e = zipFile.GetEnumerator();

            while (e.MoveNext())
            {
                ZipEntry entry = e.Current;
                string entryFileNameOnly = entry.FileName;
                if (!string.IsNullOrEmpty(rootPath))
                {
                    // Entry names are compared as paths relative to the extract root.
                    entryFileNameOnly = FileDownload.GetTargetFilename(entry.FileName);
                }

                // Only entries whose name equals the requested relative path are extracted, so one
                // archive can serve many requests, each taking one file.
                if (!data.relativePath.Equals(entryFileNameOnly))
                {
                    continue;
                }


                entriesExtracted++;

                data.progress = entry.UncompressedSize <= 0 ? 0 : (int)(((float)entriesExtracted / (float)entry.UncompressedSize) * 100.0f);
                data.size = entry.UncompressedSize;

                string directoryPath = Path.GetDirectoryName(extractFilePath);
                if (Directory.Exists(directoryPath) == false)
                {
                    Directory.CreateDirectory(directoryPath);
                }

                // Clearing read-only on an existing file lets the delete inside the retry loop
                // succeed.
                FileInfo fi = new FileInfo(extractFilePath);
                if (fi.Exists)
                {
                    fi.IsReadOnly = false;
                }

                UnityEngine.Debug.Log("file path: " + extractFilePath + ", file size: " + entry.UncompressedSize);

                bool copySuccess = false;
                int retryCount = 0;

                // A zero-byte entry skips the loop, so any existing file stays and no new one is
                // written.
                if (data.size == 0)
                {
                    data.progress = 100;
                    copySuccess = true;
                }

                // Each pass deletes the target, extracts into memory through a CRC stream, and
                // writes to disk only when the computed CRC equals the entry's stored CRC; on a
                // mismatch the freshly created file stays empty and the pass repeats on the next
                // frame.
                while(copySuccess == false)
                {
                    string pathInCache = extractFilePath;

                    FileInfo extractFileInfo = new FileInfo(extractFilePath);
                    if (extractFileInfo.Exists)
                    {
                        extractFileInfo.IsReadOnly = false;
                        extractFileInfo.Delete();
                    }

                    // Capacity is preset to the uncompressed size, cast to int.
                    using (MemoryStream memoryStream = new MemoryStream((int)entry.UncompressedSize))
                    using (FileStream fs = new FileStream(extractFilePath, FileMode.OpenOrCreate, FileAccess.Write))
                    using (CrcCalculatorStream calculator = new CrcCalculatorStream(memoryStream))
                    {
                                    entry.Extract(calculator);

                            int crcV = calculator.Crc;
                            if (entry.Crc != crcV)
                            {
                                UnityEngine.Debug.Log(
                                    "[CRCMismatch] expected = " + entry.Crc.ToString("X") + 
                                    ", actually = " + crcV.ToString("X") + 
                                    ", retryCount = " + retryCount + ", " +
                                    ", pathInCache = " + pathInCache);                                
                                ++retryCount;
                            }
                            else
                            {
                                data.size = entry.UncompressedSize;
                                data.progress = 100;
                                copySuccess = true;

                                fs.Write(memoryStream.ToArray(), 0, (int)memoryStream.Length);
                                fs.Flush();
                            }
                            // Waits one frame after each attempt, whether it passed or failed.
                            yield return null;
                    }
                }

                data.isWork = true;
            }
        }

        // The callback receives the error flag, as AssetSynchronizer reads it: true when no entry
        // matched, so nothing was extracted.
        if (data.cbFinish != null)
        {
            data.cbFinish(!data.isWork);
        }

        // Frees the slot so Update can start the next queued request.
        extractParallelCount--;

        yield return 0;
    }
}
