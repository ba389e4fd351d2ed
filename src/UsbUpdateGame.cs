/*
 * Watches for a drive carrying a marker settings file and, when one appears, installs games from
 * it one at a time. A coroutine polls the drives every 15 seconds, and the first match hands off
 * to CheckForGamesUpdate. That method may first copy shared resource files, then drains a queue of
 * game ids through Install. Each game is expanded by an external decompression tool whose Exited
 * event chains to the next step, so the queue advances from process callbacks rather than from
 * Unity frames. Those callbacks only set fields, and Update reads them on the main thread to
 * refresh the hint text and trigger the restart steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using lo;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class UsbUpdateGame : MonoBehaviour
{
    /// <summary>
    /// Set once a drive is found and never cleared, so both the coroutine and the public flag below
    /// treat the install as started.
    /// </summary>
    private bool isProcessing = false;
    /// <summary>
    /// True from the moment a drive is picked until the last queued game has been handled.
    /// </summary>
    public bool IsLazyStartTesting => isProcessing && !_isUpdateAllDone;

    /// <summary>
    /// Relative file name whose existence on a drive root marks that drive as a game source.
    /// </summary>
    private readonly string usbSettingsFile = global::aa.a.ur();
    private int currentInstallIndex = 0;
    /// <summary>
    /// Queue of game ids still to install; Install removes ids from the front.
    /// </summary>
    private List<int> games = new List<int>();
    /// <summary>
    /// Root of the chosen drive; every path helper below builds on it, so CheckForGamesUpdate must
    /// set it before they run.
    /// </summary>
    private string usbDrive;
    /// <summary>
    /// When shared resource files were copied from the drive, ProcessGame skips the per-game
    /// resource copy.
    /// </summary>
    private bool isUsingUsbGames = false;
    /// <summary>
    /// The decompression process now running. Only one runs at a time, because the next one is
    /// started only after the previous one's exit handler. Both exit handlers read its ExitCode
    /// through this field.
    /// </summary>
    private static Process process = null;
    /// <summary>
    /// Reset for each game and set by any non-empty error output; it chooses which completion
    /// message UpdateGameFinished logs.
    /// </summary>
    private bool hadUsingUsbGamesManagerError = false;
    private string lastUsbGameStatus = null;
    /// <summary>
    /// Written by AddLog2 from any thread and consumed by Update on the main thread.
    /// </summary>
    private bool statusChanged = false;
    private bool _isUpdateAllDone = false;

    void Start()
    {
        // 15秒后开始定时检测USB
        StartCoroutine(CheckUsbCoroutine());

    }

    /// <summary>
    /// The first 15-second wait comes before the first check. The coroutine ends as soon as
    /// detection is turned off or a drive is handed to CheckForGamesUpdate, so at most one install
    /// run starts per component.
    /// </summary>
    IEnumerator CheckUsbCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(15f);

            if (CheckUpdate.Instance.EnableUsbDetect)
            {
                if (!isProcessing)
                {
                    string drive = FindUsbDriveWithGames();
                    if (drive != null)
                    {
                        isProcessing = true;
                        CheckForGamesUpdate(drive);
                        yield break;
                    }
                }
            }
            else
            {
                yield break;
            }
        }
    }

    private string FindUsbDriveWithGames()
    {
        string[] drives = Directory.GetLogicalDrives();
        // With two or fewer logical drives no scan is done; for example, a machine with only
        // drives C and D returns null here.
        if (drives.Length <= 2)
        {
            return null;
        }

        foreach (var drive in drives)
        {
            // Drives whose root starts with either of these two prefixes are never considered.
            if(!drive.StartsWith(global::aa.a.tq()) && !drive.StartsWith(global::aa.a.tr()))
            {
                string settingFile = Path.Combine(drive, usbSettingsFile);
                if (File.Exists(settingFile))
                {
                    // The first matching drive in GetLogicalDrives order wins.
                    return drive;
                }
            }
        }

        return null;
    }

    private string GetGamesBaseDir(int gameId)
    {
        // Each game has its own folder named by its id; for example, id 12 maps to
        // <drive>/<folder>/12, and GetBaseDir is a sibling under the same folder.
        return Path.Combine(usbDrive, global::aa.a.ts(), gameId.ToString());
    }
    private string GetBaseDir()
    {
        return Path.Combine(usbDrive, global::aa.a.ts(), global::aa.a.tt());
    }
    private string GetZipFile(int gameId)
    {
        return Path.Combine(GetGamesBaseDir(gameId), global::aa.a.tu());
    }

    private string GetPassFile(int gameId)
    {
        return Path.Combine(GetGamesBaseDir(gameId), global::aa.a.tv());
    }

    async void CheckForGamesUpdate(string usbDrive)
    {
        this.usbDrive = usbDrive;
        isUsingUsbGames = false;
        AddInstallerLog(string.Concat(global::aa.a.td(), usbDrive));

        // Only games whose status is add are queued, sorted by ascending id; for example, ids 7,
        // 3, 5 are installed as 3, 5, 7.
        var gameList = LocalDataUtil.GetGameSettings().FindAll(a => a.status == GameStatus.add);
        gameList.Sort((a, b) => a.id - b.id);
        this.games = gameList.Select(a => a.id).ToList();

        // 查找u盘的res目录进行替换
        string resDir = GetBaseDir();
        // Files directly inside the shared resource folder, not its subfolders, replace local
        // resource files. Finding any of them marks the run as using the drive's resources.
        if (Directory.Exists(resDir))
        {
            string[] resFiles = Directory.GetFiles(resDir);
            if (resFiles.Length > 0)
            {
                isUsingUsbGames = true;
                List<string> resFileList = new List<string>(resFiles);
                // All resource copies finish before the first game starts.
                await InstallResFiles(resFileList);
            }
        }

        Install();
    }

    async Task InstallResFiles(List<string> resList)
    {
        var totalResCount = resList.Count;
        AddInstallerLog(string.Format(global::aa.a.te(), resList.Count));
        // Files are taken from the front, and the counter shows the position being copied; with 3
        // files the first copy reports 1 of 3 and the last reports 3 of 3.
        while (resList.Count > 0)
        {
            var resFile = resList[0];
            resList.RemoveAt(0);
            var toFile = Path.Combine(global::aa.a.jx(), Path.GetFileName(resFile));
            AddLog2(string.Format(global::aa.a.tf(), (totalResCount - resList.Count), totalResCount));
            bool success = await CopyFileWithPermissionHandling(resFile, toFile, CancellationToken.None);
            AddInstallerLog(string.Concat(global::aa.a.tg(), toFile));
        }
    }

    void Install()
    {
        // Each call installs one game. The next call comes from an exit handler or from
        // UsingUsbGamesManagerFailed, so games are processed strictly in sequence.
        if (games.Count > 0)
        {
            var game = games[0];
            games.RemoveAt(0);
            ProcessGame(game);
            return;
        }

        // An empty queue flags the run as done, so Update restarts with the USB game refresh and
        // destroys this object.
        AddInstallerLog(global::aa.a.tw());
        AddLog2(global::aa.a.tw());
        _isUpdateAllDone = true;
    }

    async void ProcessGame(int game)
    {
        // currentInstallIndex holds a game id, not a position, and every later step for this game
        // reads it.
        currentInstallIndex = game;
        hadUsingUsbGamesManagerError = false;
        AddInstallerLog(string.Format(global::aa.a.th(), game));
        AddLog2(string.Format(global::aa.a.ti(), game));
        if (!isUsingUsbGames)
        {
            await UpdateGameRes();
        }

        // ExtractGame only starts its process and does not wait for it, so the archive step below
        // runs straight after.
        ExtractGame();
        // A false result means there is no archive or no appData path, so the fallback runs at
        // once instead of from an exit handler.
        if (EnableUsingUsbGameManager() == false)
        {
            UsingUsbGamesManagerFailed();
        }
    }

    async Task UpdateGameRes()
    {
        // Two files, named by the game id plus two suffixes, are copied from a subfolder of the
        // game's drive folder into one local folder.
        var gameSetting = LocalDataUtil.GetGameSetting(lo.GameSettingField.id, currentInstallIndex);
        string gameDir = GetGamesBaseDir(currentInstallIndex);
        string srcFile1 = Path.Combine(gameDir, global::aa.a.tj(), string.Concat(gameSetting.id.ToString(), global::aa.a.tk()));
        string srcFile2 = Path.Combine(gameDir, global::aa.a.tj(), string.Concat(gameSetting.id.ToString(), global::aa.a.tl()));
        string toFile1 = Path.Combine(global::aa.a.jx(), string.Concat(gameSetting.id.ToString(), global::aa.a.tk()));
        string toFile2 = Path.Combine(global::aa.a.jx(), string.Concat(gameSetting.id.ToString(), global::aa.a.tl()));
        string toDir = Path.GetDirectoryName(toFile1);
        // Both targets share this folder, so creating it once covers both copies.
        if (!Directory.Exists(toDir))
        {
            Directory.CreateDirectory(toDir);
        }

        if (File.Exists(srcFile1))
        {
            AddInstallerLog(string.Concat(global::aa.a.tm(), toFile1));
            try
            {
                // A failure here is logged and the second file is still tried.
                File.Copy(srcFile1, toFile1, true);
            }
            catch (Exception e)
            {
                AddInstallerLog(e.Message);
            }
        }
        else
        {
            AddInstallerLog(string.Concat(global::aa.a.tn(), toFile1));
        }

        if (File.Exists(srcFile2))
        {
            AddInstallerLog(string.Concat(global::aa.a.to(), toFile2));
            await CopyFileWithPermissionHandling(srcFile2, toFile2, CancellationToken.None);
        }
        else
        {
            AddInstallerLog(string.Concat(global::aa.a.tp(), srcFile2));
        }
    }

    void ExtractGame()
    {
        // The archive name is the game id plus a suffix, and one substring of the path is replaced
        // before use.
        string zip = Path.Combine(GetGamesBaseDir(currentInstallIndex), currentInstallIndex + global::aa.a.tx());
        zip = zip.Replace(global::aa.a.cu(), global::aa.a.es());
        if (!File.Exists(zip))
        {
            return;
        }

        ProcessStartInfo pstart = new ProcessStartInfo();
        pstart.FileName = global::aa.a.ty();
        pstart.UseShellExecute = false;
        pstart.CreateNoWindow = true;
        pstart.Arguments = global::aa.a.tz() + zip;
        Process process = new Process();
        process.EnableRaisingEvents = true;
        process.StartInfo = pstart;
        // The exit handler only logs; nothing waits on this process and its object is not kept.
        process.Exited += Exe_ExitHandler;
        process.Start();
    }

    void Exe_ExitHandler(object sender, System.EventArgs e)
    {
        AddInstallerLog(global::aa.a.ua());
        return;
    }
    
    bool EnableUsingUsbGameManager()
    {
        string zip = GetZipFile(currentInstallIndex);
        // Without this archive the caller goes straight to the fallback in
        // UsingUsbGamesManagerFailed.
        if (string.IsNullOrEmpty(zip) || !File.Exists(zip))
        {
            return false;
        }

        var gameSetting = LocalDataUtil.GetGameSetting(lo.GameSettingField.id, currentInstallIndex);
        if (string.IsNullOrEmpty(gameSetting.appData))
        {
            AddInstallerLog(global::aa.a.ub() + currentInstallIndex);
            return false;
        }

        DirectoryInfo targetDir = new DirectoryInfo(gameSetting.appData);
        // The existing appData folder is removed first. If deleting fails, the error is logged and
        // decompression still proceeds over whatever is left.
        if (Directory.Exists(gameSetting.appData))
        {
            try
            {
                AddInstallerLog(global::aa.a.uc() + targetDir.FullName);
                Directory.Delete(targetDir.FullName, true);
            }
            catch (Exception e)
            {
                AddInstallerLog(global::aa.a.hs() + e.Message);
            }
        }

        // The archive is expanded into the parent of appData, and when the tool exits,
        // EnableUsingUsbGameManagerDone continues with the fallback step.
        ZipDecompression(zip, targetDir.Parent.FullName, EnableUsingUsbGameManagerDone);
        return true;
    }

    private string GetInstalledAppIdFile()
    {
        var gameSetting = LocalDataUtil.GetGameSetting(lo.GameSettingField.id, currentInstallIndex);
        // Marker file beside the game's executable. UpdateGameFinished writes the game id into it,
        // and while it exists the fallback skips this game.
        return Path.Combine(Path.GetDirectoryName(gameSetting.exe), global::aa.a.ud());
    }

    /// <summary>
    /// Runs after the appData step whether or not that step succeeded. An existing marker file
    /// skips to the next game; otherwise a pass archive replaces the whole game folder. With
    /// neither, only a message is logged and Install is not called, so the queue stops here.
    /// </summary>
    void UsingUsbGamesManagerFailed()
    {
        string pass = GetPassFile(currentInstallIndex);
        Regex gamePassRegex =
            new Regex(global::aa.a.iq(), RegexOptions.IgnoreCase);
        if (File.Exists(GetInstalledAppIdFile()))
        {
            AddInstallerLog(string.Format(global::aa.a.ue(), currentInstallIndex));
            Install();
            return;
        }

        if (File.Exists(pass))
        {
            DirectoryInfo gameRootDir =
                new DirectoryInfo(CheckUpdate.Instance.GetGameDirectory(currentInstallIndex));
            if (gameRootDir.Exists)
            {
                AddInstallerLog(global::aa.a.uf() + gameRootDir.FullName);
                // The game folder is deleted recursively before the archive is expanded into its
                // parent.
                gameRootDir.Delete(true);
            }

            AddInstallerLog(global::aa.a.ug() + gameRootDir.Parent.FullName);
            ZipDecompression(pass, gameRootDir.Parent.FullName, UpdateGameFinished);
        }
        else
        {
            AddInstallerLog(global::aa.a.uh());
        }
    }

    /// <summary>
    /// Runs the decompression tool found next to the current executable, passing the archive and
    /// the target through a format string. Standard output and error are read asynchronously and
    /// fed to the two handlers. callback is attached to Exited and takes over when the tool ends.
    /// </summary>
    void ZipDecompression(string filename, string savePath, System.EventHandler callback)
    {
        //自定义进程名
        string curPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        ProcessStartInfo p = new ProcessStartInfo();
        p.FileName = Path.Combine(curPath, global::aa.a.fj());
        p.UseShellExecute = false;
        p.WindowStyle = ProcessWindowStyle.Hidden;
        p.CreateNoWindow = true;
        p.RedirectStandardOutput = true;
        p.RedirectStandardError = true;
        p.Arguments = string.Format(global::aa.a.ui(), filename, savePath);
        // Overwrites the shared static field; each caller starts a new decompression only after
        // the previous exit handler has cleared it.
        process = new Process();
        process.StartInfo = p;
        process.EnableRaisingEvents = true;
        process.Start();

        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        process.OutputDataReceived += new DataReceivedEventHandler(OnOutputDataReceived);
        process.ErrorDataReceived += new DataReceivedEventHandler(OnErrorDataReceived);

        process.Exited += callback;
        AddInstallerLog(global::aa.a.uj() + filename);
    }

    /// <summary>
    /// Exit handler for the appData archive: logs the exit code, detaches and disposes the process,
    /// then runs the fallback step for the same game.
    /// </summary>
    void EnableUsingUsbGameManagerDone(object sender, System.EventArgs e)
    {
        AddInstallerLog(global::aa.a.uk() + process.ExitCode);
        process.OutputDataReceived -= new DataReceivedEventHandler(OnOutputDataReceived);
        process.ErrorDataReceived -= new DataReceivedEventHandler(OnErrorDataReceived);
        try
        {
            process.Dispose();
        }
        catch
        {
        }

        // Cleared before the next step, because UsingUsbGamesManagerFailed may start a new
        // decompression that reassigns it.
        process = null;
        UsingUsbGamesManagerFailed();
    }

    void UpdateGameFinished(object sender, System.EventArgs e)
    {
        AddInstallerLog(global::aa.a.ul() + process.ExitCode);
        process.OutputDataReceived -= new DataReceivedEventHandler(OnOutputDataReceived);
        process.ErrorDataReceived -= new DataReceivedEventHandler(OnErrorDataReceived);
        try
        {
            process.Dispose();
        }
        catch
        {
        }

        process = null;
        var gameSetting = LocalDataUtil.GetGameSetting(lo.GameSettingField.id, currentInstallIndex);
        // The marker is written only when the executable exists after expansion, so without one a
        // later run does not skip this game.
        if (File.Exists(gameSetting.exe))
        {
            File.WriteAllText(GetInstalledAppIdFile(), gameSetting.id.ToString());
        }

        if (!hadUsingUsbGamesManagerError)
        {
            AddInstallerLog(string.Format(global::aa.a.um(), gameSetting.id, gameSetting.name));
        }
        else
        {
            AddInstallerLog(string.Format(global::aa.a.un(), gameSetting.id, gameSetting.name));
        }

        // Asks Update to run the partial restart steps, then moves on to the next queued game.
        _isNeedRestart = true;
        Install();
    }

    /// <summary>
    /// Group 1 of a match is read as a whole-number percentage.
    /// </summary>
    Regex progressRegex = new Regex(global::aa.a.fv(), RegexOptions.IgnoreCase);

    void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.Data))
        {
            return;
        }

        // Any non-empty error line marks the current game as having had errors, even if the tool
        // finally succeeds.
        hadUsingUsbGamesManagerError = true;
        AddLog2(string.Format(global::aa.a.uo(), currentInstallIndex, e.Data));
        AddInstallerLog(e.Data);
    }

    private void OnOutputDataReceived(object sender, DataReceivedEventArgs e)
    {
        // A null line marks the end of the stream.
        if (e.Data == null) return;
        string s = e.Data.Trim();
        Match m = progressRegex.Match(s);
        if (m.Success)
        {
            // For example, a line whose first group is 45 shows progress 45 for the current game
            // id.
            int percent = int.Parse(m.Groups[1].Value);
            AddLog2(string.Format(global::aa.a.up(), currentInstallIndex, percent));
        }

        AddInstallerLog(e.Data);
    }

    /// <summary>
    /// Copies with an 81920-byte buffer and returns true only on a full copy. An existing
    /// destination is deleted first, and the new file is pre-sized to the source length.
    /// Cancellation deletes the partial file and returns false, and an IOException returns false,
    /// while other exceptions reach the caller. On success the source's creation time, write time
    /// and attributes are applied to the copy.
    /// </summary>
    private async Task<bool> CopyFileWithPermissionHandling(string sourcePath, string destinationPath, CancellationToken cancellationToken)
    {
        FileInfo sourceFile = new FileInfo(sourcePath);
        bool canceled = false;
        int bufferSize = 81920;
        try
        {
            using (FileStream sourceStream = sourceFile.OpenRead())
            {
                if (File.Exists(destinationPath))
                {
                    File.Delete(destinationPath);
                }

                using (FileStream destinationStream = File.Create(destinationPath, bufferSize, FileOptions.Asynchronous))
                {
                    try
                    {
                        destinationStream.SetLength(sourceStream.Length);
                        await sourceStream.CopyToAsync(destinationStream, bufferSize, cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        canceled = true;
                    }
                }
            }
        }
        catch (IOException)
        {
            return false;
        }

        if (canceled)
        {
            if (File.Exists(destinationPath))
            {
                File.Delete(destinationPath);
            }

            return false;
        }

        File.SetCreationTimeUtc(destinationPath, sourceFile.CreationTimeUtc);
        File.SetLastWriteTimeUtc(destinationPath, sourceFile.LastWriteTimeUtc);
        File.SetAttributes(destinationPath, sourceFile.Attributes);
        return true;
    }

    private void AddInstallerLog(string line)
    {
        // Null or empty lines are dropped; all others go to the shared log with a fixed prefix.
        if (string.IsNullOrEmpty(line))
        {
            return;
        }

        Log.Instance.Info(global::aa.a.uq() + line);
    }

    private void AddLog2(string line)
    {
        // Only stores the text, and Update shows the latest value, so of several calls between
        // frames only the last is displayed.
        statusChanged = true;
        lastUsbGameStatus = line;
    }

    private bool _isNeedRestart = false;

    void Update()
    {
        if (statusChanged)
        {
            statusChanged = false;
            CommonModel.Instance.SetHintWidgetText(lastUsbGameStatus);
        }

        // Checked before the restart flag. When the run is complete the full restart runs and the
        // object is destroyed, and any pending partial restart is not run separately.
        if (_isUpdateAllDone)
        {
            _isUpdateAllDone = false;
            PrepareRestart(true);
            Destroy(this.gameObject);
        }
        else if(_isNeedRestart)
        {
            _isNeedRestart = false;
            PrepareRestart(false);
        }
    }

    /// <summary>
    /// updateUsbGames is true only for the final call after the queue is empty, which also asks
    /// CheckUpdate to update the USB games.
    /// </summary>
    private void PrepareRestart(bool updateUsbGames)
    {
        PlayerRefUtils.isDataUpdated = true;
        CommonModel.Instance.GotoPage(global::aa.a.dt());
        HttpRequest.Instance.StopCheckTimer();
        if (updateUsbGames)
        {
            CheckUpdate.Instance.UpdateUsbGames();
        }
    }
}
