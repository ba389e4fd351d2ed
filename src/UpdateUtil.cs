/*
 * Downloads a list of changed files into a versioned folder under My Documents, unpacks the
 * archives among them and moves the results into the running program's directory. StartUpdate
 * fills the waiting queue and starts a timer whose handler, DeltaTimerHandle, drives the steps
 * from the main thread. Items move from waiting to downloading (at most three at once) to
 * finished, progress is reported, and StartExtract runs once both queues are empty. Extraction and
 * copying run on a background thread that only writes the static unzipState, unzipError and
 * extract* fields. Later ticks read those fields and raise onStateChanged, onUnzipStateNotify or
 * onError. Copying happens either in process (SilentUpdate) or through a helper executable given a
 * JSON file (ReplaceUnzipThread), chosen by the replace flag.
 */
using common;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 更新的文件数据
/// </summary>
public class UpdateFileConfig
{
    //文件相对路径
    public string relativePath;
    //文件hash值
    public string hash;
    //文件大小
    public long size;
    //是否是压缩文件
    public bool zip;
}
/// <summary>
/// 用于更新的数据
/// </summary>
public class UpdateReplaceFiles
{
    //更新压缩文件的父目录
    public string sourceDirectory;
    //需要更新的目录
    public string targetDirectory;
    //需要更新的文件
    public List<string> files;
}

/// <summary>
/// 客户的更新工具类
/// </summary>
public class UpdateUtil
{
    /// <summary>
    /// 解压状态
    /// </summary>
    private enum UnzipState
    {
        none,
        unziping,           // 解压中
        replace,            // 替换中
        error,              // 解压失败
        finish,             // 解压完成
    }

    /// <summary>
    /// Always returns true; both outputs come straight from PublishConfiger.
    /// </summary>
    public static bool LocalVersion(out string dlc, out string lua)
    {
        dlc = PublishConfiger.GetDlcTxt();
        lua = PublishConfiger.GetLuaTxt();
        return true;
    }

    /// <summary>
    /// 版本
    /// </summary>
    public static string Version
    {
        get{
            return Application.version;
        }
    }

    /// <summary>
    /// 调试时使用假版本，不检查更新
    /// </summary>
    public static bool createFakeVersion = false;

    /// <summary>
    /// 程序运行目录
    /// </summary>
    public static string binaryPath
    {
        get { return GetCurrTermDirectory(); }
    }

    /// <summary>
    /// 比较本地与远端的文件列表，返回需要更新的文件
    /// </summary>
    /// <param name="localFiles">本地文件列表</param>
    /// <param name="remoteFiles">远端文件列表</param>
    /// <returns></returns>
    public static List<UpdateFileConfig> GetChangeList(IEnumerable<UpdateFileConfig> localFiles, IEnumerable<UpdateFileConfig> remoteFiles)
    {
        List<UpdateFileConfig> result = new List<UpdateFileConfig>();
        // Returns the remote entries whose path is missing locally or whose hash differs; files
        // present only locally are ignored. Example: local {a:h1, b:h2} and remote {a:h1, b:h3,
        // c:h4} give [b, c].
        Dictionary<string, UpdateFileConfig> localMap = new Dictionary<string, UpdateFileConfig>();
        foreach (var file in localFiles)
        {
            // Indexer assignment instead of Add, so a duplicated local path keeps its last entry
            // rather than throwing.
            localMap[file.relativePath] = file;
        }
        foreach (var file in remoteFiles)
        {
            UpdateFileConfig local = null;
            localMap.TryGetValue(file.relativePath, out local);
            if (local == null || local.hash != file.hash)
            {
                result.Add(file);
            }
        }
        return result;
    }

    /// <summary>
    /// 实现并行下载的数量，最多3个
    /// </summary>
    const int DOWNLOAD_QUEUE_SIZE = 3;
    /// <summary>
    /// 压缩文件的后缀(拼在原始文件后面)
    /// </summary>
    const string ZIP_EXTENSION = ".zip";

    // 下载进度
    public static Action<float, ulong> onDownloadProgress;
    // UnzipState事件通知
    public static Action<int, int> onUnzipStateNotify;
    // 解压、更新出错事件通知
    public static Action<string> onError;
    // 更新状态改变事件通知
    public static Action<UpdateState> onStateChanged;

    // 文件的总大小，初始化时赋值，后续就不再计算
    static long totalSize = 0;
    // 整个更新过程中的 下载进度
    static float totalprogress = 0;
	
    // 当前状态
    private static UpdateState state = UpdateState.none;

    // 等待下载队列
    private static List<DownloadItem> WaitingQueue = new List<DownloadItem>();
    // 下载中的队列
    private static List<DownloadItem> DownloadingQueue = new List<DownloadItem>();
    // 已下载完成的队列
    private static List<DownloadItem> FinishedQueue = new List<DownloadItem>();

    /// <summary>
    /// 是否正在更新的标志，时间间隔更新内存数据
    /// </summary>
    static int updateFlag = 0;
    /// <summary>
    /// 文件解压的状态
    /// </summary>
    static UnzipState unzipState = UnzipState.none;
    /// <summary>
    /// 解压出错的原因
    /// </summary>
    static string unzipError = null;
    /// <summary>
    /// 文件原始目录
    /// </summary>
    static string originalDirectory = null;
    /// <summary>
    /// Set by the extraction thread and cleared by the timer handler, so each progress change is
    /// passed on from the main thread; extractFileIndex and extractFileTotal carry the numbers.
    /// </summary>
    static bool extractInProgress = false;
    static int extractFileIndex = 0;
    static int extractFileTotal = 0;

    /// <summary>
    /// 开始更新文件
    /// </summary>
    /// <param name="version">版本目录</param>
    /// <param name="dataPath">数据目录</param>
    /// <param name="updateFiles">要更新的文件</param>
    /// <param name="replace">是否替换原文件</param>
    public static void StartUpdate(string version, string dataPath, List<UpdateFileConfig> updateFiles, bool replace)
    {

        // 重置状态
        WaitingQueue.Clear();
        // The queues are static, so a new StartUpdate discards anything left from a previous run.
        DownloadingQueue.Clear();
        FinishedQueue.Clear();

        // originalDirectory is the version folder name that GetDirectory, and so every local
        // download path, is built from. It must be set before GetDirectory below and before any
        // download starts.
        originalDirectory = version;
        isReplace = replace;

        foreach (var file in updateFiles)
        {
            var downloadItem = new DownloadItem(file, dataPath);
            WaitingQueue.Add(downloadItem);
        }

        // 创建目录
        string directory = GetDirectory();
        // Folders beside the version folder are removed only when the version folder does not
        // exist yet. Older version folders are purged once, and a partly downloaded current folder
        // is kept for resuming.
        if (!Directory.Exists(directory))
        {
            DeleteAllFileInFolder(directory);
            Directory.CreateDirectory(directory);
        }
        totalprogress = 0;
        totalSize = 0;
        // totalSize is summed once here from the declared sizes and serves as the denominator of
        // every later progress ratio.
        for (int i = 0; i < WaitingQueue.Count; i++)
        {
            totalSize += WaitingQueue[i].fileInfo.size;
        }
        // state is set to download before the timer starts, so the first tick already enters the
        // download branch.
        NotifyUpdateStateChanged(UpdateState.download);
        StartProgressUpdate();
    }
    /// <summary>
    /// 清理磁盘
    /// </summary>
    /// <param name="dir">文件夹路径</param>
    public static void DeleteAllFileInFolder(string dir)
    {
        try
        {
            // Works on the parent of dir and acts only when that parent exists and its name equals
            // NetInfo.publishPath; in any other case it returns without deleting.
            DirectoryInfo folder = Directory.GetParent(dir);
            if (folder == null)
            {
                return;
            }

            if (!folder.Exists)
            {
                return;
            }
            if (folder.Name != NetInfo.publishPath)
            {
                return;
            }
            DirectoryInfo[] dics = folder.GetDirectories();
            //清除除了新版本的文件夹之外的文件夹
            foreach (var item in dics)
            {
                // Every subfolder except dir itself is deleted recursively; the test is an exact
                // string comparison of full paths.
                if (item.FullName != dir)
                {
                    item.Delete(true);
                    UnityEngine.Debug.Log("临时文件夹删除===" + item.FullName);
                }
            }
        }
        catch (Exception e)
        {
            // IO failures are only logged, and the update carries on.
            UnityEngine.Debug.Log("临时文件夹删除失败===" + e.Message);
        }
    }
    /// <summary>
    /// 启动一个进度更新通知定时器
    /// </summary>
    private static void StartProgressUpdate()
    {
        // updateFlag holds the timer id, with 0 meaning no timer, so repeated calls never start a
        // second timer.
        if (updateFlag == 0)
        {
            updateFlag = TimerUtils.getInstance().StartTimer(int.MaxValue, null, DeltaTimerHandle, 0.1f, 1);
        }
    }
    /// <summary>
    /// 停止进度更新通知定时器
    /// </summary>
    private static void StopProgressUpdate()
    {
        if (updateFlag > 0)
        {
            TimerUtils.getInstance().StopTimer(updateFlag);
            updateFlag = 0;
        }
    }

    /// <summary>
    /// 是否暂停自动更新
    /// </summary>
    public static bool IsPaused { get; private set; }

    /// <summary>
    /// 每隔0.1秒执行的定时器回调
    /// </summary>
    private static void DeltaTimerHandle(float param)
    {
        // While CommonModel.Instance.userInfo is set, every tick returns here and no download,
        // extraction or notification advances. IsPaused records that, and each log line is written
        // only when the flag changes.
        if (CommonModel.Instance.userInfo != null)
        {
            if (!IsPaused)
            {
                IsPaused = true;
                Log.Instance.LogGreen("检测到账号可登录 开始自动更新");
            }
            return;
        }
        if (IsPaused)
        {
            IsPaused = false;
            Log.Instance.LogGreen("检测到账号被禁 停止自动更新");
        }
        // Each tick handles only the current state. NotifyUpdateStateChanged moves it through
        // download, unzip, update and complete.
        if (state == UpdateState.download)
        {
            UpdateDownloadState();
            UpdateDownloadProgress();
        
        }
        else if (state == UpdateState.unzip)
        {
            // The worker thread raises extractInProgress; clearing it here forwards the latest
            // index and total to onUnzipStateNotify from the main thread once per change seen.
            if(extractInProgress)
            {
                extractInProgress = false;
                NotifyUnzipStateChanged(extractFileIndex, extractFileTotal);
            }
            // unzipState is written by the background thread, and a tick reacts only to the value
            // it reads then. If the thread has already moved from replace to finish, the replace
            // step is skipped and the finish case below completes directly.
            switch (unzipState)
            {
                case UnzipState.error:
                    // NotifyError stops the timer, so an error is reported once.
                    NotifyError(unzipError);
                    break;
                case UnzipState.replace:
                    // Reached in both copy modes when a tick sees the replace phase; later ticks
                    // then use the update branch, which waits for finish or error.
                    NotifyUpdateStateChanged(UpdateState.update);
                    break;
                case UnzipState.finish:
                    NotifyUpdateStateChanged(UpdateState.complete);
                    // Stopping the timer after complete ends the loop; no further ticks run.
                    StopProgressUpdate();
                    break;
            }
        }
        else if (state == UpdateState.update)
        {
            if (extractInProgress)
            {
                extractInProgress = false;
                NotifyUnzipStateChanged(extractFileIndex, extractFileTotal);
            }
            switch (unzipState)
            {
                case UnzipState.error:
                    NotifyError(unzipError);
                    break;
                case UnzipState.finish:
                    NotifyUpdateStateChanged(UpdateState.complete);
                    StopProgressUpdate();
                    break;
            }
        }
    }
    /// <summary>
    /// 下载流程。会持续更新，直到没什么可下载的则结束
    /// </summary>
    private static void UpdateDownloadState()
    {
        // 下载等待队列
        if (DownloadingQueue.Count > 0)
        {
            // Items are polled in order; a finished item is removed and i is decremented so the
            // following item is not skipped.
            for (int i = 0; i < DownloadingQueue.Count; i++)
            {
                DownloadItem downloadItem = DownloadingQueue[i];
                downloadItem.Update();
                if (downloadItem.isDone == true)
                {
                    DownloadingQueue.RemoveAt(i);   // 下载完成，移除
                    i--;
                    FinishedQueue.Add(downloadItem);// 加入完成队列
                }
                else if (downloadItem.isError == true)
                {
                    // A failed item stays in the downloading queue and restarts. Once its retries
                    // are used up, its request error is stored in unzipError and reported, which
                    // also stops the timer.
                    if (!downloadItem.ReDownLoadFile())
                    {
                        NotifyError(unzipError = downloadItem.error);
                    }
                }
            }
        }

        // 并行下载，确保不超过3个请求同时在下载
        if (DownloadingQueue.Count < DOWNLOAD_QUEUE_SIZE && WaitingQueue.Count > 0)
        {
            // At most one new download starts per tick, in list order, so reaching the
            // three-request limit takes several ticks.
            DownloadItem downloadItem = WaitingQueue[0];
            WaitingQueue.RemoveAt(0);
            DownloadingQueue.Add(downloadItem);

            downloadItem.Download();
        }

        // 都下载完了，开始解压
        if (DownloadingQueue.Count == 0 && WaitingQueue.Count == 0)
        {
            // Also reached on the first tick when updateFiles was empty. StartExtract switches
            // state to unzip, so this branch is not entered again.
            UnityEngine.Debug.Log("都下载完了，开始解压");
            // 解压需要耗时一段时间，开个线程执行避免UI卡顿
            // 跨平台下，非unity创建的子线程无法操作(读写)unity的object，下面会可能会操作ProgressBar的数据
            // 故而将数据变动通知放在主线程
            StartExtract();
        }
    }
    /// <summary>
    /// 统计已下载的字节数，进度变化时通知
    /// </summary>
    private static void UpdateDownloadProgress()
    {
        // Finished items count at their declared size and active ones at received plus resumed
        // bytes. Example: totalSize 1000, one finished item of 600 and one active item at 150 give
        // 0.75.
        long downloadedBytes = 0;
        foreach (var item in FinishedQueue)
        {
            downloadedBytes += item.size;
        }
        foreach (var item in DownloadingQueue)
        {
            downloadedBytes += item.downloadedBytes;
        }
        // With totalSize 0, as with nothing to download or all sizes zero, progress is 1. The
        // callback fires only when the value differs from the last report.
        float progress = totalSize > 0 ? downloadedBytes * 1f / totalSize : 1f;
        if (progress != totalprogress)
        {
            totalprogress = progress;
            NotifyDownloadProgressChanged(progress, (ulong)downloadedBytes);
        }
    }
    /// <summary>
    /// 当前客户端更新的目录
    /// </summary>
    /// <returns></returns>
    public static string GetDirectory(string directory = null)
    {
         // Returns <MyDocuments>/<productName>_debug/<version>, where version is the argument when
         // non-empty and otherwise originalDirectory from StartUpdate.
         string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
         string ver = string.IsNullOrEmpty(directory)? originalDirectory:directory;
         return Path.Combine(folder, Application.productName + "_debug", ver);
    }


    /// <summary>
    /// 获取下载文件放置路径
    /// </summary>
    /// <returns></returns>
    private static string GetLocalPath(UpdateFileConfig fileInfo)
    {
        // Archives are stored with ZIP_EXTENSION appended. Example: relativePath 'data/a.bin' with
        // zip set is saved as '<dir>/data/a.bin.zip'; other files keep their path.
        string directory = GetDirectory();
        string localPath = Path.Combine(directory, fileInfo.relativePath);

        if (fileInfo.zip)
        {
            return localPath + ZIP_EXTENSION;
        }
        else
        {
            return localPath;
        }
    }

    /// <summary>
    ///  解决打包方式使用UpdatePackage方式打包无法看到_Data路径问题。应该大包体，不使用该功能。
    /// </summary>
    /// <param name="fileLocalPath"></param>
    /// <returns></returns>
    private static string ParentDirectory(string fileLocalPath)
    {
        // Path.Combine with a single argument returns it unchanged, so this is the folder holding
        // the archive, and entries are extracted beside it.
        return Path.Combine(Path.GetDirectoryName(fileLocalPath));
    }

    /// <summary>
    /// 获取游戏运行目录
    /// 下面的网友解决方法适合所有模式
    /// </summary>
    /// <returns></returns>
    private static string GetCurrTermDirectory()
    {
        // Accepts the current directory only if '<productName>.exe' exists there. Otherwise it
        // falls back to the folder of the running process's main module, and returns null if
        // neither file exists.
        string exeName = Application.productName;
        string currentDir = Environment.CurrentDirectory;
        string checkFile = Path.Combine(currentDir, exeName + ".exe");
        if (File.Exists(checkFile))
        {
            return currentDir;
        }
        checkFile = Process.GetCurrentProcess().MainModule.FileName;
        if (File.Exists(checkFile))
        {
            return Path.GetDirectoryName(checkFile);
        }
        return null;
    }

    // 开始解压文件
    private static void StartExtract()
    {
        // State moves to unzip first, so even when the directory lookup fails, the next tick runs
        // the unzip branch and reports the error stored below.
        UpdateUtil.NotifyUpdateStateChanged(UpdateState.unzip);
        m_hotTermDirectory = GetCurrTermDirectory();
        if (string.IsNullOrEmpty(m_hotTermDirectory))
        {
            unzipState = UnzipState.error;
            unzipError = "获取程序当前运行目录失败";
            return;
        }

        // Reset before the thread starts, so a tick never acts on an error or finish left from an
        // earlier run.
        unzipState = UnzipState.unziping;
        unzipError = null;

        // 开启一个线程执行，否则主线程解压卡住，进度UI也会停止更新
        Thread thread = new Thread(ExtractThread);
        // A background thread does not keep the process alive when the program exits.
        thread.IsBackground = true;
        thread.Start();
    }

    // 解压文件, 压缩文件解压到临时文件夹内
    private static void ExtractThread()
    {
        // 先解压文件
        for (int i = 0; i < FinishedQueue.Count; i++)
        {
            // Runs on the worker thread and reads FinishedQueue, which UpdateDownloadState no
            // longer changes once state has left download.
            DownloadItem downloadItem = FinishedQueue[i];
            if (downloadItem.fileInfo.zip)
            {
                string fileLocalPath = GetLocalPath(downloadItem.fileInfo);
                UnzipFile(fileLocalPath);
                // UnzipFile reports failure only through unzipState, so the loop checks it after
                // each archive and stops at the first failure.
                if(unzipState == UnzipState.error)
                {
                    return;
                }
            }
        }
        // Marks the copy phase, which the timer turns into the update state.
        unzipState = UnzipState.replace;
        unzipError = null;

        // A failed copy or listing sets the error state instead of ending this thread.
        try
        {
            // isReplace comes from the replace argument of StartUpdate.
            if(isReplace)
            {
                ReplaceUnzipThread();
            }
            else
            {
                SilentUpdate();
            }
        }
        catch (Exception e)
        {
            unzipError = e.Message;
            unzipState = UnzipState.error;
        }
    }


    /// <summary>
    /// 文件解压
    /// </summary>
    /// <param name="fileLocalPath">源文件路径</param>
    private static void UnzipFile(string fileLocalPath)
    {
        string directory = ParentDirectory(fileLocalPath);

        try
        {
            // 创建目录结构
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The streams are closed on an error too, so the bad archive can be deleted below.
            using FileStream stream = File.OpenRead(fileLocalPath);
            using ZipInputStream s = new ZipInputStream(stream);
            ZipEntry theEntry;

            UnityEngine.Debug.Log("开始解压文件目录 : " + directory);
            // Entry data is copied in 2048-byte chunks.
            int size = 2048;
            while ((theEntry = s.GetNextEntry()) != null)
            {
                // Directory entries only create folders. For file entries, the folder path is
                // created and any existing file at the target is deleted before writing.
                string directoryName = Path.GetDirectoryName(theEntry.Name);
                string fileName = Path.GetFileName(theEntry.Name);
                if (directoryName != String.Empty)
                {
                    // GetExtractPath throws IOException for entries that resolve outside
                    // directory, and the catch below turns that into the error state.
                    Directory.CreateDirectory(GetExtractPath(directory, directoryName));
                }
                if (fileName != String.Empty)
                {
                    string targetFilePath = GetExtractPath(directory, theEntry.Name);
                    if (File.Exists(targetFilePath))
                    {
                        File.Delete(targetFilePath);
                    }
                    Log.Instance.LogGreen("开始解压 : " + targetFilePath);
                    using FileStream streamWriter = File.Create(targetFilePath);

                    byte[] data = new byte[size];
                    while (true)
                    {
                        // ZipInputStream.Read returns only the current entry's data and gives 0 at
                        // that entry's end.
                        int count = s.Read(data, 0, data.Length);
                        if (count > 0)
                        {
                            streamWriter.Write(data, 0, count);
                        }
                        else
                        {
                            break;
                        }
                    }
                    streamWriter.Close();

                    Log.Instance.LogGreen("结束解压 : " + targetFilePath);
                }
            }
            s.Close();
            stream.Close();
        }
        catch (Exception ex)
        {
            unzipError = ex.Message;
            unzipState = UnzipState.error;
            Log.Instance.LogGreen("解压出错 : " + unzipError);
        }

        // 解压失败的话，删除原zip文件，让玩家重试
        if (unzipState == UnzipState.error)
        {
            // With the archive deleted, the next Download finds no local file and fetches it again
            // from byte 0.
            if (File.Exists(fileLocalPath))
            {
                Log.Instance.LogGreen("解压出错，删除原文件 : " + fileLocalPath);
                try
                {
                    File.Delete(fileLocalPath);
                }
                catch
                {

                }
            }
        }
    }

    /// <summary>
    /// 获取压缩包内条目的解压路径，路径必须位于解压目录内
    /// </summary>
    private static string GetExtractPath(string directory, string entryName)
    {
        // Full paths are compared, so '..' segments are resolved first. Example: directory
        // '/d/out' with entry '../x' gives '/d/x', which lacks the prefix '/d/out/' and throws.
        // The trailing separator stops a sibling such as '/d/outside' from passing, and case is
        // ignored.
        string root = Path.GetFullPath(directory);
        string rootPrefix = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(Path.Combine(root, entryName));
        if (fullPath != root && !fullPath.StartsWith(rootPrefix, StringComparison.OrdinalIgnoreCase))
        {
            throw new IOException("解压路径超出解压目录 : " + entryName);
        }
        return fullPath;
    }

    /// <summary>
    /// Set by StartExtract and used as the destination of every copy.
    /// </summary>
    private static string m_hotTermDirectory = null; //热更运行目录路径
    private static bool isReplace = false;           //是否替换

    /// <summary>
    /// 实际替换文件替换
    /// </summary>
    private static void ReplaceUnzipThread()
    {
        string directory = GetDirectory();
        string dest = m_hotTermDirectory;

        // Separators are normalised to '/' so that the prefix strip below matches the file paths
        // after the same replacement.
        string hotUpdatePath = directory.Replace(@"\", @"/");
        string[] files = Directory.GetFiles(hotUpdatePath, "*.*", SearchOption.AllDirectories);

        List<string> configFiles = new List<string>();

        // These are the relative paths of downloaded archives. The archive file of each is
        // skipped, while its extracted contents are copied.
        foreach (var item in FinishedQueue)
        {
            if (item.fileInfo.zip)
            {
                configFiles.Add(item.fileInfo.relativePath);
            }
        }
        int len = files.Length;

        UpdateReplaceFiles data = new UpdateReplaceFiles();
        data.sourceDirectory = hotUpdatePath;
        data.targetDirectory = dest;
        data.files = new List<string>();
        for (int i = 0; i < len; i++)
        {
            string file = files[i].Replace(@"\", @"/");
            // Example: hotUpdatePath 'C:/D/P_debug/v1' and file 'C:/D/P_debug/v1/a/b.zip' give
            // localFile 'a/b.zip'. Its file2 'a/b' is skipped when 'a/b' is a downloaded archive.
            string localFile = file.Substring(hotUpdatePath.Length).TrimStart('/'); //去掉临时目录前缀
            string target = Path.Combine(dest, localFile);                          //目标文件路径

            if (file.EndsWith(ZIP_EXTENSION))
            {
                string file2 = localFile.Substring(0, localFile.Length - ZIP_EXTENSION.Length);
                if (configFiles.Contains(file2))
                {
                    continue; //压缩包不拷贝
                }
            }

            // Target folders are created here, including those for files later left to the helper.
            if (!File.Exists(target))
            {
                string targetDir = Path.GetDirectoryName(target);
                if (!Directory.Exists(targetDir))
                {
                    Directory.CreateDirectory(targetDir);
                }
            }

           
            // A file whose target ends with both NetInfo.TermName and the helper executable name
            // is copied here directly, so the helper started below is already the downloaded one.
            // Every other file is listed for the helper.
            if (target.EndsWith(NetInfo.TermName) && target.EndsWith(NetInfo.HelperName  + NetInfo.ExecutableName))
            {
                Log.Instance.LogGreen("关闭增强器");

                File.Copy(file, target, true);
                System.Threading.Thread.Sleep(100);
            }
            else
            {
                data.files.Add(localFile);
            }
        }

        // The job is handed over as a temp file holding the serialised UpdateReplaceFiles, with
        // its path quoted as the helper's only argument.
        string json = Newtonsoft.Json.JsonConvert.SerializeObject(data);
        string jsonFile = Path.GetTempFileName();
        try
        {
            Log.Instance.LogGreen(NetInfo.HelperName + "写入文件:" + jsonFile);
            File.WriteAllText(jsonFile, json);
        }
        catch (Exception e)
        {
            unzipError = e.Message;
            unzipState = UnzipState.error;
            Log.Instance.LogGreen(NetInfo.HelperName + "解压出错 : " + unzipError);
            return;
        }


        // The helper is looked up in the program directory, not in the downloaded folder.
        string helperPath = Path.Combine(dest, NetInfo.HelperName + NetInfo.ExecutableName);
        if (File.Exists(helperPath))
        {
            Log.Instance.LogGreen("启动检测更新");
            ProcessGuard.CloseOtherGuardProcess();

            Thread.Sleep(100);

            Log.Instance.LogGreen("检测更新启动成功");
            Log.Instance.LogGreen(NetInfo.HelperName + " : path " + helperPath);
            Process helper = Process.Start(new ProcessStartInfo()
            {
                WorkingDirectory = dest,
                FileName = helperPath,
                Arguments = "\"" + jsonFile + "\"",
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Output is redirected so that each helper line is logged through
            // Helper_OutputDataReceived; BeginOutputReadLine has to follow Start.
            helper.OutputDataReceived += Helper_OutputDataReceived;
            helper.BeginOutputReadLine();
            // With EnableRaisingEvents, Exited fires when the helper ends and sets the final
            // state. This thread has returned by then, and unzipState stays replace until that
            // event.
            helper.EnableRaisingEvents = true;
            helper.Exited += Helper_Exited;
        }
        else
        {
            unzipError = NetInfo.HelperName + " 没找到";
            unzipState = UnzipState.error;
            Log.Instance.LogGreen(NetInfo.HelperName + "解压出错 : " + unzipError);
        }
    }

    private static void Helper_Exited(object sender, EventArgs e)
    {
        // Runs off the main thread when the helper ends. Exit code 0 gives finish; any other code,
        // or a sender that is not a Process, gives the error state.
        var process = sender as Process;
        Log.Instance.LogGreen(NetInfo.HelperName + "退出 : ExitCode " + process?.ExitCode);
        if (process != null)
        {
            // Handlers are detached so the finished process no longer references this class.
            process.OutputDataReceived -= Helper_OutputDataReceived;
            process.Exited -= Helper_Exited;
            if (process.ExitCode == 0)
            {// 助手已替换完文件
                unzipState = UnzipState.finish;
                return;
            }
        }

        unzipError = NetInfo.HelperName + "启动失败";
        unzipState = UnzipState.error;
    }
	/// <summary>
	/// 检测助手输出事件
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
    private static void Helper_OutputDataReceived(object sender, DataReceivedEventArgs e)
    {
        Log.Instance.LogGreen(NetInfo.HelperName + ": " + e.Data);
    }

    /// <summary>
    /// 静默更新 直接拷贝覆盖
    /// </summary>
    private static void SilentUpdate()
    {
        // Same path mapping and archive skipping as ReplaceUnzipThread, but every file is copied
        // here with no helper process.
        string directory = GetDirectory();
        string dest = m_hotTermDirectory;

        string hotUpdatePath = directory.Replace(@"\", @"/");
        string[] files = Directory.GetFiles(hotUpdatePath, "*.*", SearchOption.AllDirectories);

        List<string> configFiles = new List<string>();

        foreach (var item in FinishedQueue)
        {
            if (item.fileInfo.zip)
            {
                configFiles.Add(item.fileInfo.relativePath);
            }
        }
        int len = files.Length;

        // The total and the zero-based index are published for the timer, and extractInProgress is
        // raised again for each file. Skipped archives also advance the index.
        extractFileTotal = len;
        extractFileIndex = 0;
        extractInProgress = true;

        try
        {
            for (int i = 0; i < len; i++)
            {
                string file = files[i].Replace(@"\", @"/");
                string localFile = file.Substring(hotUpdatePath.Length).TrimStart('/'); //去掉临时目录前缀
                string target = Path.Combine(dest, localFile);                          //目标文件路径
                extractFileIndex = i;
                extractInProgress = true;
                if (file.EndsWith(ZIP_EXTENSION))
                {
                    string file2 = localFile.Substring(0, localFile.Length - ZIP_EXTENSION.Length);
                    if (configFiles.Contains(file2))
                    {
                        continue; //压缩包不拷贝
                    }
                }

                if (!File.Exists(target))
                {
                    string targetDir = Path.GetDirectoryName(target);
                    if (!Directory.Exists(targetDir))
                    {
                        Directory.CreateDirectory(targetDir);
                    }
                }

                // Before the file matching the helper name is overwritten,
                // ProcessGuard.CloseOtherGuardProcess is called and the thread waits one second.
                if (target.EndsWith(NetInfo.TermName) && target.EndsWith(NetInfo.HelperName + NetInfo.ExecutableName))
                {
                    Log.Instance.LogGreen("关闭增强器");
                    ProcessGuard.CloseOtherGuardProcess();
                    Thread.Sleep(1000);
                    Log.Instance.LogGreen("关闭增强器成功");
                }

                Log.Instance.LogGreen("准备替换文件 : " + target);
                // Existing files are overwritten. Any exception stops the loop, sets the error
                // state and leaves the downloaded folder in place.
                File.Copy(file, target, true);
                Log.Instance.LogGreen("替换文件 : " + target + " 成功");
            }
        }
        catch (Exception e)
        {
            unzipError = e.Message;
            unzipState = UnzipState.error;
            Log.Instance.LogGreen(NetInfo.HelperName + "解压出错 : " + unzipError);
            return;
        }
        try
        {
            // The downloaded version folder is removed only after every copy succeeded. A failed
            // delete is ignored and does not hold back finish.
            if (Directory.Exists(hotUpdatePath))
            {
                Directory.Delete(hotUpdatePath, true);
            }
        }
        catch
        {
        }
        unzipState = UnzipState.finish;
        Log.Instance.LogGreen("解压成功");
    }
    // 通知下载进度发生变化
    private static void NotifyDownloadProgressChanged(float percent, ulong bytes)
    {
        // Listener exceptions are swallowed so that the update flow continues.
        try
        {
            if (onDownloadProgress != null)
            {
                onDownloadProgress(percent, bytes);
            }
        }
        catch
        {
            // 预防外部的调用代码抛错，捕获它以使更新流程继续
        }
    }

    // 通知出错
    private static void NotifyError(string errorMessage)
    {
        UnityEngine.Debug.Log("NotifyError : " + errorMessage);
		// The timer stops here, so after an error nothing advances until StartUpdate is called
		// again.
		StopProgressUpdate();
        try
        {
            if (onError != null)
            {
                onError(errorMessage);
            }
        }
        catch
        {
            // 预防外部的调用代码抛错，捕获它以使更新流程继续
        }
    }

    /// <summary>
    /// 是否正在更新（定时器运行中）
    /// </summary>
    public static bool bIsDeltaTimerInUsing
    {
        get
        {
            // True while a timer id is stored, from StartProgressUpdate until completion or an
            // error stops the timer.
            return updateFlag > 0;
        }
    }

    // 通知UpdateState改变
    private static void NotifyUpdateStateChanged(UpdateState updateState)
    {
        // state is set before listeners run, so the next tick takes the new branch even if a
        // listener throws.
        state = updateState;
        UnityEngine.Debug.Log("NotifyStateChanged : " + updateState.ToString());
        try
        {
            if (onStateChanged != null)
            {
                onStateChanged(updateState);
            }
        }
        catch
        {
            // 预防外部的调用代码抛错，捕获它以使更新流程继续
        }
    }

    // 通知解压进度发生变化
    private static void NotifyUnzipStateChanged(int index, int total)
    {
        try
        {
            if (onUnzipStateNotify != null)
            {
                onUnzipStateNotify(index, total);
            }
        }
        catch
        {
            // 预防外部的调用代码抛错，捕获它以使更新流程继续
        }
    }

    public static string GetDownloadProgress(float percent, ulong bytes)
    {
        // Returns an empty string until StartUpdate has counted a non-zero total size.
        if (totalSize == 0)
        {
            return "";
        }

        // On completion, the size is shown in MB above 1 MiB (1048576 bytes) and in KB otherwise.
        // The divisions are integer divisions on ulong and happen before Mathf.Floor.
        if (percent == 1)
        {
            if (bytes > 1048576)
            {
                //下载完成
                return string.Format(LanguageDataProvider.GetText(300028), Mathf.Floor(bytes / 1024 / 1024));
            }
            return string.Format(LanguageDataProvider.GetText(300029), Mathf.Floor(bytes / 1024));
        }
        ulong estimatedTotalBytes = 0;
        if (percent > 0 && bytes > 0)
        {
            // The total is estimated from progress. Example: percent 0.25 and bytes 2621440 give
            // 10485760, which is over 1 MiB, so the MB text receives 25, 2 and 10.
            estimatedTotalBytes = (ulong)(bytes / percent);
        }


        if (estimatedTotalBytes > 0)
        {
            if (estimatedTotalBytes > 1048576)
            {
                //正在下载中...
                return string.Format(LanguageDataProvider.GetText(300030), Mathf.Floor(percent * 100), Mathf.Floor(bytes / 1024 / 1024), Mathf.Floor(estimatedTotalBytes / 1024 / 1024));
            }
            return string.Format(LanguageDataProvider.GetText(300031), Mathf.Floor(percent * 100), Mathf.Floor(bytes / 1024), Mathf.Floor(estimatedTotalBytes / 1024));
        }
        // Before any bytes have arrived, only the percentage is formatted.
        return string.Format(LanguageDataProvider.GetText(300032), Mathf.Floor(percent * 100));
    }

    /// <summary>
    /// 单个文件的下载项
    /// </summary>
    private class DownloadItem
    {
        // 下载请求
        private UnityWebRequest request;
        private UnityWebRequestAsyncOperation operation;
        // 断点续传时本地已有的字节数
        private long resumeBytes;
        // 重试次数
        private int retryCount;

        // 文件信息
        public UpdateFileConfig fileInfo { get; private set; }
        // 下载地址
        public string url { get; private set; }
        // 是否下载完成
        public bool isDone { get; private set; }
        // 是否下载出错
        public bool isError { get; private set; }
        // 文件大小
        public long size { get; private set; }

        /// <summary>
        /// 下载出错的原因
        /// </summary>
        public string error
        {
            get
            {
                if (request == null)
                {
                    return null;
                }
                return request.error;
            }
        }

        /// <summary>
        /// 已下载的字节数
        /// </summary>
        public long downloadedBytes
        {
            get
            {
                if (request == null)
                {
                    return 0;
                }
                // Adds resumeBytes because request.downloadedBytes counts only this request's
                // body. Example: 400 resumed bytes plus 150 received reports 550.
                return (long)request.downloadedBytes + resumeBytes;
            }
        }

        public DownloadItem(UpdateFileConfig config, string dataPath)
        {
            fileInfo = config;
            // The URL gets ZIP_EXTENSION only when the path lacks it, while GetLocalPath appends
            // it for every zip entry.
            if (config.zip && !config.relativePath.EndsWith(ZIP_EXTENSION))
            {
                url = Path.Combine(dataPath, config.relativePath + ZIP_EXTENSION);
            }
            else
            {
                url = Path.Combine(dataPath, config.relativePath);
            }
            size = config.size;
        }

        /// <summary>
        /// 开始下载，本地已有部分文件时断点续传
        /// </summary>
        public void Download()
        {
            // A second call does nothing while a request exists; ReDownLoadFile clears the request
            // first.
            if (request != null)
            {
                return;
            }
            long startBytes = 0;
            string localPath = GetLocalPath(fileInfo);
            // Example with size 1000: a 1000-byte local file marks the item done with no request.
            // A 400-byte file resumes with Range 'bytes=400-' and appends. An empty or larger file
            // starts from byte 0 and is overwritten.
            if (File.Exists(localPath))
            {
                FileInfo localFile = new FileInfo(localPath);
                if (localFile.Length == size)
                {
                    isDone = true;
                    return;
                }
                if (localFile.Length < size && localFile.Length > 0)
                {
                    startBytes = localFile.Length;
                }
            }
            resumeBytes = startBytes;
            request = UnityWebRequest.Get(url);
            if (startBytes > 0)
            {
                request.SetRequestHeader("Range", "bytes=" + startBytes.ToString() + "-");
                Log.Instance.LogGreen(string.Format("断点续传 : {0} 总大小 {1} 已下载 {2}", fileInfo.relativePath, size, startBytes));
            }
            // The second argument of DownloadHandlerFile selects append mode, which is used only
            // when resuming.
            request.downloadHandler = new DownloadHandlerFile(localPath, startBytes > 0);
            operation = request.SendWebRequest();
            Log.Instance.LogGreen("开始下载 : " + fileInfo.relativePath);
        }

        /// <summary>
        /// 重新下载，最多重试3次
        /// </summary>
        public bool ReDownLoadFile()
        {
            // Allows three restarts; the failure after the third returns false and the item is
            // reported as failed.
            if (retryCount >= 3)
            {
                return false;
            }
            try
            {
                // Dispose errors are ignored so that the retry still starts.
                if (request != null)
                {
                    request.Dispose();
                    if (request.downloadHandler != null)
                    {
                        request.downloadHandler.Dispose();
                    }
                    request = null;
                }
            }
            catch
            {
            }
            isDone = false;
            isError = false;
            retryCount++;
            // Download checks the local file again, so a retry resumes from whatever partial file
            // remains.
            Download();
            return true;
        }

        /// <summary>
        /// 检查下载状态
        /// </summary>
        public void Update()
        {
            // Returns early for items that finished without a request because the complete file
            // was already on disk, and for items already done.
            if (request == null)
            {
                return;
            }
            if (isDone)
            {
                return;
            }
            UnityWebRequest.Result result = request.result;
            // Only a finished operation is judged: success sets isDone, and any other result sets
            // isError.
            if (operation.isDone)
            {
                if (result == UnityWebRequest.Result.Success)
                {
                    isDone = true;
                    Log.Instance.LogGreen("下载完成 : " + fileInfo.relativePath);
                    return;
                }
                isError = true;
                // When an error text exists, the partial file is deleted, so the retry starts from
                // byte 0 rather than resuming.
                if (!string.IsNullOrEmpty(request.error))
                {
                    Log.Instance.LogGreen("下载出错 : " + request.error);
                    string localPath = GetLocalPath(fileInfo);
                    if (File.Exists(localPath))
                    {
                        try
                        {
                            File.Delete(localPath);
                            Log.Instance.LogGreen("删除下载出错的文件 : " + localPath);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
    }
}
