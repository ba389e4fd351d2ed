/*
 * Downloads each cloud game's wide image into GameIconCache.GameRes as two cropped JPEG sizes,
 * then gets the self-extracted client program in place by running an extractor and then an
 * installer as external processes. Start or CheckAllGamesIcon begin a coroutine chain:
 * DelayLoadGameInfo polls for the game list, and SaveAllIcons walks the games through
 * DownloadAndSaveImage and SaveToTextureAsJPG. SaveAllIcons then calls SelfExtraction, which picks
 * a case from files on disk. Process callbacks run off the main thread, so for progress they only
 * write pendingMessage, which Update hands to CloudGameModel on the next frame. The other public
 * methods start cloud API requests in a fixed order from the values held in CloudData.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;
using System.Text.RegularExpressions;
using Debug = UnityEngine.Debug;

public class CloudGameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. CloudGameModel calls through it when cloud gaming is switched on or a paas
    /// game changes, so it is null until this component has awoken.
    /// </summary>
    public static CloudGameManager Instance { get; private set; }
    private bool iconsLoaded; // flag indicating if the icon download is completed
    private bool iconsLoading; // flag indicating if the icon download is in progress
    private string pendingMessage; // the latest progress message, shown on the next frame
    private Process extractorProcess; // process of the extractor
    private bool extractorRunning; // flag indicating if the extractor is running
    private bool extractorNeedsRestart; // flag that the extractor output asks for the self-extraction to be launched

    /// <summary>
    /// Only the first id gets its icon from StreamingAssets in SaveAllIcons, while DelIconFile
    /// deletes the saved icons of both ids.
    /// </summary>
    private readonly int[] testGameIds = new int[]
    {
        // icons of the test games,
        // need to correspond to the corresponding game icon in StreamingAssets
        5154938,
        5154940,
    };

    protected void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        // When cloud gaming is off at start, the icons are loaded later by
        // CloudGameModel.SetCloudGameEnabled(true).
        if (CloudGameModel.GetInstance().cloudGameEnabled)
        {
            CheckAllGamesIcon();
        }
    }

    public void CheckAllGamesIcon()
    {
        // A second call while the download runs, or after all icons were saved, does nothing.
        // iconsLoaded stays false when any icon failed, so a later call tries again.
        if (iconsLoaded || iconsLoading)
        {
            return;
        }
        iconsLoading = true;
        StartCoroutine(DelayLoadGameInfo());
        UpdateProgress(aa.a.eb());
    }

    private void UpdateProgress(string message)
    {
        CloudGameModel.GetInstance().SetProgressMessage(message);
    }

    /// <summary>
    /// Delay load game info.
    /// </summary>
    /// <returns></returns>
    IEnumerator DelayLoadGameInfo()
    {
        yield return new WaitForSeconds(2f);
        // Polls every two seconds with no limit on tries, asking for the game list again each
        // time, until CloudGameModel.gameData is set.
        while (CloudGameModel.GetInstance().gameData == null)
        {
            CloudGameApi.I.GetGameList();
            yield return new WaitForSeconds(2f);
        }
        LoadGameInfo();
    }

    private void LoadGameInfo()
    {
        GameData data = CloudGameModel.GetInstance().gameData;
        if (data == null)
        {
            return;
        }
        // The icon work runs as its own coroutine, and iconsLoading stays true until it ends.
        StartCoroutine(SaveAllIcons(data.games));
    }

    IEnumerator SaveAllIcons(List<GameInfo> games)
    {
        if (!Directory.Exists(GameIconCache.GameRes))
            Directory.CreateDirectory(GameIconCache.GameRes);

        // DelIconFile acts only while its PlayerPrefs key is empty, so the test-game icons are
        // removed once and then copied anew from StreamingAssets.
        DelIconFile(); // delete temporary icon files
        // DownloadAndSaveImage adds an id here on failure and removes it on success, so after both
        // tries the list tells whether this game still has no icon.
        List<int> failedIds = new List<int>();

        int failedIconsCount = 0;
        
        for (int index = 0; index < games.Count; index++)
        {
            GameInfo item = games[index];
            // Games with no wide image are skipped and not counted as failed.
            if (item.image == null || item.image.wide == null || item.image.wide.Count == 0)
            {
                continue;
            }
            string iconFilename = Path.Combine(GameIconCache.GameRes, string.Format(aa.a.dp(), item.id));
            // Only the small icon's file is checked; when it exists the game is skipped even if
            // the large one is missing.
            if (File.Exists(iconFilename))
            {
                Debug.Log(aa.a.dq() + iconFilename);
                continue;
            }

            // If it is the test game. Copy local icon resources to the corresponding directory.
            if (item.id == testGameIds[0])
            {
                // The local file is loaded through the same texture request as a remote one, with
                // the prefix from aa.a.ds() put before the StreamingAssets path.
                var filename_source_wide4k = Application.streamingAssetsPath + string.Format(aa.a.dr(), item.id);
                yield return StartCoroutine(DownloadAndSaveImage(aa.a.ds() + filename_source_wide4k, iconFilename, item, failedIds));
                continue;
            }
            
            
            // use wide image only, since we generate the narrow image
            // Note that we need to download ALL icons, because we need to generate the narrow icons

            var wideUrl = item.image.wide[0];
            yield return StartCoroutine(DownloadAndSaveImage(wideUrl, iconFilename, item, failedIds));
            // If the wide URL failed, the narrow URL is tried and saved under the same two file
            // names.
            if (failedIds.Contains(item.id) && !string.IsNullOrEmpty(item.image.narrow))
            {
                yield return StartCoroutine(DownloadAndSaveImage(item.image.narrow, iconFilename, item, failedIds));
            }

            if (failedIds.Contains(item.id))
            {
                failedIconsCount += 1;
            }
            
            yield return null;
        }
        // The loading flag is cleared even after failures, and the lobby rows and the event are
        // refreshed from the game list whether or not every icon was saved.
        iconsLoading = false;
        if (failedIconsCount == 0)
        {
            iconsLoaded = true;
        }
        CloudGameModel.GetInstance().UpdateCloudGameSettings();
        CommonModel.Instance.Event(aa.a.dt());
        
        yield return null;
        UpdateProgress(aa.a.m()); // clear progress
        
        // SelfExtraction runs two seconds after the progress line is cleared. avaliable is true
        // only when the extracted program and its result file both exist, and then one more
        // message is shown for two seconds.
        bool avaliable = false;
        yield return new WaitForSeconds(2f);
        SelfExtraction(out avaliable);
        if (avaliable)
        {
            UpdateProgress(aa.a.dv());
            yield return new WaitForSeconds(2f);
        }
    }

    /// <summary>
    /// Writes two JPEGs from one download: 384x218 at the given path and 885x490 at the name from
    /// aa.a.dz(), the same pair DelIconFile removes. The id leaves failedIds on success and joins
    /// it at most once on failure, so a retry that succeeds clears an earlier failure.
    /// </summary>
    IEnumerator DownloadAndSaveImage(string path, string saveFilepathForWide, GameInfo item, List<int> failedIds)
    {
        UnityWebRequest www = UnityWebRequestTexture.GetTexture(path);
        Debug.Log(aa.a.dw() + path);
        UpdateProgress(aa.a.dx() + item.name);
        yield return www.SendWebRequest();
        if (www.result == UnityWebRequest.Result.Success)
        {
            var downloadHandlerTexture = www.downloadHandler as DownloadHandlerTexture;
            Texture2D origin_texture = downloadHandlerTexture.texture;

            SaveToTextureAsJPG(origin_texture, 384, 218, saveFilepathForWide);
            yield return null;
            Debug.Log(aa.a.dy() + saveFilepathForWide);
            
            // The parameter is reused to hold the large file's path.
            saveFilepathForWide = Path.Combine(GameIconCache.GameRes, string.Format(aa.a.dz(), item.id));
            SaveToTextureAsJPG(origin_texture, 885, 490, saveFilepathForWide);
            yield return null;
            
            Debug.Log(aa.a.dy() + saveFilepathForWide);
            // The downloaded texture is destroyed once both sizes are written.
            Destroy(origin_texture);
            if (failedIds.Contains(item.id))
            {
                failedIds.Remove(item.id);
            }
            origin_texture = null;
        }
        else
        {
            if (!failedIds.Contains(item.id))
            {
                failedIds.Add(item.id);
            }
            // On failure the handler's error and the byte count of any received data are logged.
            var downloadHandlerTexture = www.downloadHandler as DownloadHandlerTexture;
            UnityEngine.Debug.LogError(downloadHandlerTexture.error);
            if (downloadHandlerTexture.data != null)
            UnityEngine.Debug.LogError(aa.a.ea() + downloadHandlerTexture.data.Length);
        }
    }

    /// <summary>
    /// Scales the source uniformly until it covers width x height, then cuts out the centre.
    /// Example: 1920x1080 into 384x218 gives ratio 1.778 against 1.761, so the height is fitted,
    /// 218 high and round(218*1.778)=388 wide, with offsets x=2 and y=0. A 1000x1000 source gives
    /// 384x384 with offset y=83.
    /// </summary>
    void SaveToTextureAsJPG(Texture2D source, int width, int height, string filename){
        // calc how to stretch uniformly
        float ratio = (float)source.width / source.height;
        float ratio_of_width_output = (float)width / height;

        int newWidth, newHeight;
        if (ratio > ratio_of_width_output) { // source is wider: fit the height
            newHeight = height;
            newWidth = Mathf.RoundToInt(height * ratio);
        } else {
            newWidth = width;
            newHeight = Mathf.RoundToInt(width / ratio);
        }

        Texture2D stretchedTexture = ResizeTexture(source, newWidth, newHeight);
        Texture2D croppedTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);

        // The cover scaling rounds up to at least the target in both sides, so both offsets are
        // zero or more; integer halving leaves an odd spare pixel on the far side.
        int offset_x = (newWidth - width) / 2;
        int offset_y = (newHeight - height) / 2;
        // The offsets are equal on both sides, so the crop is centred whichever corner GetPixels
        // counts from.
        croppedTexture.SetPixels(stretchedTexture.GetPixels(offset_x, offset_y, width, height));
        croppedTexture.Apply();
        saveToFileAsJPG(croppedTexture, filename);

        // Only the two textures made here are destroyed; the source stays with the caller.
        Destroy(stretchedTexture);
        Destroy(croppedTexture);
    }

    /// <summary>
    /// Scales on the GPU: Blit draws the source into a temporary render texture of the new size,
    /// and ReadPixels copies the active render texture back into a readable Texture2D. The active
    /// target is reset and the temporary texture released before returning; the caller destroys the
    /// result.
    /// </summary>
    private Texture2D ResizeTexture(Texture2D source, int newWidth, int newHeight)
    {
        RenderTexture renderTexture = RenderTexture.GetTemporary(newWidth, newHeight);
        Graphics.Blit(source, renderTexture);
        Texture2D resizedTexture = new Texture2D(newWidth, newHeight);
        RenderTexture.active = renderTexture;
        resizedTexture.ReadPixels(new Rect(0, 0, newWidth, newHeight), 0, 0);
        resizedTexture.Apply();
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(renderTexture);
        return resizedTexture;
    }
    
    void saveToFileAsJPG(Texture2D data, string filename){
        // Quality 100 is the encoder's highest setting, and an existing file is overwritten.
        byte[] bytes = data.EncodeToJPG(100);
        File.WriteAllBytes(filename, bytes);
    }

    /// <summary>
    /// Folder and file name passed to the extractor as arguments. GetExtractorHopesLocation builds
    /// its path in this folder, and ApplySelfExtractionResult deletes the file there.
    /// </summary>
    private string extractorDirectory = aa.a.ft();
    private string extractorFileName = aa.a.fu();
    /// <summary>
    /// Returns while the PlayerPrefs key holds a non-empty value and sets it after the attempt.
    /// Both icon sizes of each test id are deleted; any error is swallowed and the key is still
    /// set, so the deletion is not tried again.
    /// </summary>
    void DelIconFile()
    {
        string key = aa.a.ec();
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString(key)))
        {
            return;
        }
        try
        {
            foreach (var gameId in testGameIds)
            {
                // for test games
                string originIconFilename = Path.Combine(GameIconCache.GameRes, string.Format(aa.a.dp(), gameId));
                if (File.Exists(originIconFilename))
                {
                    File.Delete(originIconFilename);
                }
                originIconFilename = Path.Combine(GameIconCache.GameRes, string.Format(aa.a.dz(), gameId));
                if (File.Exists(originIconFilename))
                {
                    File.Delete(originIconFilename);
                }
            }
        }
        catch { }
        PlayerPrefs.SetString(key, aa.a.ed());
    }

    /// <summary>
    /// Asks for the queue only when a provider is known and its queue is still empty.
    /// UpdateProvider clears that queue when the provider changes, so each new provider leads to
    /// one request.
    /// </summary>
    public void CheckCloudInfo()
    {
        CloudData data = CloudGameModel.GetInstance().cloudData;
        if (string.IsNullOrEmpty(data.provider))
        {
            return;
        }
        if (!string.IsNullOrEmpty(data.providerQueue))
        {
            return;
        }
        CloudGameApi.I.UpdateQueueInfo();
    }

    /// <summary>
    /// Same rule for the paas game: a request goes out only when a game id is set and its queue is
    /// empty, as after UpdatePaasGame resets them.
    /// </summary>
    public void CheckGameServerData()
    {
        CloudData data = CloudGameModel.GetInstance().cloudData;
        if (string.IsNullOrEmpty(data.paasGameId))
        {
            return;
        }
        if (!string.IsNullOrEmpty(data.queue))
        {
            return;
        }
        if (data.state == 0)
        {
            CloudGameApi.I.UpdateQueueInfo();
        }
        else
        {
            CloudGameApi.I.UpdateQueueInfo();
        }
    }

    /// <summary>
    /// The info panel shows the selected cloud game: follow the state and queue of its paas game.
    /// </summary>
    public void StartRealtimePing()
    {
        CloudGameModel model = CloudGameModel.GetInstance();
        // UpdatePaasGame does nothing when cloud gaming is off or the id is unchanged. A null id
        // for a game not in the list is stored as a change, and CheckGameServerData then stops at
        // the empty id.
        model.UpdatePaasGame(model.GetPaasGameId(CommonModel.Instance.gameSetting.id));
    }

    /// <summary>
    /// The info panel shows the selected cloud game: follow the queue of its provider.
    /// </summary>
    public void StartSseReconnect()
    {
        CloudGameModel model = CloudGameModel.GetInstance();
        // gameData may still be null while the list loads, and a game without paas data leaves the
        // provider as it was.
        GameInfo game = model.gameData == null ? null : model.gameData.games.Find(g => g.id == CommonModel.Instance.gameSetting.id);
        if (game != null && game.paas != null)
        {
            model.UpdateProvider(game.paas.provider);
        }
    }

    /// <summary>
    /// No user token for the launch: ask for the department first, else the user id (then a token).
    /// </summary>
    public void TryGetCloudGameIdentityToken()
    {
        // Each call makes only one request, for the first missing step, so calling again after
        // each answer goes from department to user id to token.
        CloudData data = CloudGameModel.GetInstance().cloudData;
        if (string.IsNullOrEmpty(data.DepartmentId))
        {
            CloudGameApi.I.GetDepartment();
        }
        else if (data.UserId == 0)
        {
            CloudGameApi.I.RequestUserId();
        }
        else
        {
            CloudGameApi.I.GetUserToken();
        }
    }

    /// <summary>
    /// No instance code (the device serial) for the launch: ask for the department first, else
    /// register the device again.
    /// </summary>
    public void TryGetCloudGameAppCode()
    {
        if (string.IsNullOrEmpty(CloudGameModel.GetInstance().cloudData.DepartmentId))
        {
            CloudGameApi.I.GetDepartment();
        }
        else
        {
            CloudGameApi.I.RegisterDevice();
        }
    }

    void Update()
    {
        // Process callbacks only store pendingMessage, and it is forwarded here on the main
        // thread. If several lines arrive within one frame, only the latest is shown.
        if (!string.IsNullOrEmpty(pendingMessage))
        {
            UpdateProgress(pendingMessage);
            pendingMessage = null;
        }
    }

    /// <summary>
    /// Picks one of four cases from files on disk. If the extracted program and its result file
    /// both exist, there is nothing to do. If the package at the expected location exists without
    /// the file named by adding aa.a.el(), the self-extraction program is launched directly. If
    /// both files exist, or neither case holds, the extractor runs, with a log line and another
    /// message in the last case.
    /// </summary>
    private void SelfExtraction(out bool avalible)
    {
        avalible = Available_Case_None();
        if (avalible)
        {
            Log.Ins.Info(aa.a.ee());
            return;
        }
        if (Available_Case_HasWorkinDir())
        {
            UpdateProgress(aa.a.ef());
            Launch_Self_extraction_program();
        }
        else if (Available_Case_Normal())
        {
            UpdateProgress(aa.a.eg());
            ExecuteGameUpdateExtractor();
        }
        else
        {
            Log.Ins.Info(aa.a.eh());
            UpdateProgress(aa.a.ei());
            ExecuteGameUpdateExtractor();
        }
    }

    private string GetExtractorHopesLocation()
    {
        // The expected location is the name of the folder holding SelfExtractorPath plus the
        // suffix from aa.a.ej(), inside extractorDirectory; for a program at .../Foo/app the name
        // starts with Foo.
        string extractor_dirname = Path.GetFileName(Path.GetDirectoryName(CloudGameModel.GetInstance().SelfExtractorPath));
        return Path.Combine(extractorDirectory, extractor_dirname + aa.a.ej());
    }

    // The self-extracted program exists together with its result file
    bool Available_Case_None()
    {
        if (File.Exists(CloudGameModel.GetInstance().SelfExtractorPath))
        {
            // A program without its result file counts as not ready and is logged, so the
            // extraction is done again.
            if (!File.Exists(CloudGameModel.GetInstance().SelfExtractionResultPath))
            {
                Log.Ins.Info(aa.a.ek());
                return false;
            }
            return true;
        }
        return false;
    }

    bool Available_Case_Normal()
    {
        string extractor_hopes_location = GetExtractorHopesLocation();
        if (File.Exists(extractor_hopes_location) && File.Exists(extractor_hopes_location + aa.a.el()))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True only when the package exists and the file with the aa.a.el() suffix does not.
    /// Available_Case_Normal needs both, so for an existing package the two never agree.
    /// </summary>
    bool Available_Case_HasWorkinDir()
    {
        string extractor_hopes_location = GetExtractorHopesLocation();
        if (File.Exists(extractor_hopes_location))
        {
            if (File.Exists(extractor_hopes_location + aa.a.el()))
            {
                return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Called after the installer exits with code 0. The result file makes Available_Case_None true
    /// on the next run, and the package and the extractor's file in extractorDirectory are deleted.
    /// </summary>
    void ApplySelfExtractionResult()
    {
        File.WriteAllText(CloudGameModel.GetInstance().SelfExtractionResultPath, aa.a.em()); // write result file
        Log.Ins.Info(aa.a.en());
        string extractor_hopes_directory = GetExtractorHopesLocation();
        if (File.Exists(extractor_hopes_directory))
        {
            File.Delete(extractor_hopes_directory);
        }
        string extractor_hopes_location = Path.Combine(extractorDirectory, extractorFileName);
        if (File.Exists(extractor_hopes_location))
        {
            File.Delete(extractor_hopes_location);
        }
        Log.Ins.Info(aa.a.eo());
    }

    /// <summary>
    /// Starts the extractor found in the installation folder, at most one at a time. Its output
    /// drives progress messages and may ask for the self-extraction program, which OnExtractExited
    /// launches after a clean exit.
    /// </summary>
    public void ExecuteGameUpdateExtractor()
    {
        string installDir = GetInstallationPath();
        // When no installation folder is found, the name is combined with aa.a.m() instead, and
        // the File.Exists check below decides.
        string exePath = Path.Combine(installDir ?? aa.a.m(), aa.a.ep());
        
        if (extractorRunning)
        {
            Log.Ins.Info(aa.a.eq());
            return;
        }
        // Cleared for each run, so a restart request from an earlier run is not acted on again.
        extractorNeedsRestart = false;
        if (File.Exists(exePath))
        {
            Log.Ins.Info(aa.a.er() + exePath);
            // The update URL, with aa.a.es() replaced by aa.a.cu(), is appended after the
            // formatted folder and file arguments.
            string url = CloudGameModel.GetInstance().GetUpdateUrl().Replace(aa.a.es(), aa.a.cu());
            // Configure process startup information
            var startInfo = new ProcessStartInfo
            {
                WorkingDirectory = installDir,
                FileName = exePath,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                Arguments = string.Format(aa.a.et(), extractorDirectory, extractorFileName) + url,
            };
            // The handlers and the running flag are set before the start, so a quick exit or an
            // early line is not missed; a start that fails clears the flag again.
            extractorProcess = new Process { StartInfo = startInfo, EnableRaisingEvents = true };
            extractorProcess.Exited += OnExtractExited;
            extractorProcess.OutputDataReceived += OnOutputDataReceived;
            extractorProcess.ErrorDataReceived += OnErrorDataReceived;
            extractorRunning = true;
            try
            {
                extractorProcess.Start();
            }
            catch
            {
                extractorRunning = false;
                throw;
            }
            // Asynchronous reading can only begin after Start and needs the redirects set above.
            extractorProcess.BeginOutputReadLine();
            extractorProcess.BeginErrorReadLine();
            Log.Ins.Info(startInfo.Arguments);
        }
        else
        {
            extractorRunning = false;
            Log.Ins.Info(aa.a.eu());
        }
    }

    private void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.Data))
        {
            return;
        }
        Log.Ins.Info(aa.a.ev() + e.Data);
    }

    void OnOutputDataReceived(object sender, DataReceivedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.Data))
        {
            return;
        }
        Log.Ins.Info(aa.a.ew() + e.Data);
        // Leading spaces are trimmed before the prefix test. A progress line needs the prefix and
        // a regex match with four groups: target name and size, then current name and size.
        string data = e.Data.TrimStart();
        if (data.StartsWith(aa.a.ex()))
        {
            Match m = Regex.Match(data, aa.a.ey());
            if (m.Success)
            {
                // aa.a.ez() is replaced in both names before they go into the message.
                string target_fullname = m.Groups[1].Value.Replace(aa.a.ez(), aa.a.m());
                string target_size = m.Groups[2].Value;
                string current_fullname = m.Groups[3].Value.Replace(aa.a.ez(), aa.a.m());
                string current_size = m.Groups[4].Value;

                pendingMessage = string.Format(aa.a.fa(), target_fullname, target_size, current_fullname, current_size);
            }
        }
        else if (data.Contains(aa.a.fb())) // Indicates that the program needs to be updated 
        {
            // This flag is acted on only after the process exits with code 0.
            pendingMessage = aa.a.fc();
            extractorNeedsRestart = true;
        }
    }

    void OnExtractExited(object sender, EventArgs e)
    {
        // Waits for the last output lines (the restart request) to be handled.
        extractorProcess.WaitForExit();
        int code = extractorProcess.ExitCode;
        extractorProcess.Exited -= OnExtractExited;
        extractorProcess = null;
        // Clearing the flag here lets ExecuteGameUpdateExtractor start a new run.
        extractorRunning = false;
        Log.Ins.Info(string.Format(aa.a.fd(), code));
        if (code == 0)
        {
            if (extractorNeedsRestart)
            {
                Launch_Self_extraction_program();
            }
        }
        else
        {
            // A non-zero code is shown with the code appended.
            pendingMessage = aa.a.fe() + code.ToString();
        }
    }

    /// <summary>
    /// Needs the package at the expected location; otherwise it reports the path and stops. The
    /// folder of SelfExtractorPath is deleted with all its contents first, so Available_Case_None
    /// stays false until a new result file is written. A failed delete stops the launch and shows
    /// the exception's message.
    /// </summary>
    void Launch_Self_extraction_program()
    {
        string extractor_hopes_location = GetExtractorHopesLocation();
        if (!File.Exists(extractor_hopes_location))
        {
            pendingMessage = aa.a.ff() + extractor_hopes_location;
            return;
        }
        string dir = Path.GetDirectoryName(CloudGameModel.GetInstance().SelfExtractorPath);
        if (Directory.Exists(dir))
        {
            try
            {
                Directory.Delete(dir, true);
            }
            catch (Exception e)
            {
                pendingMessage = aa.a.fg() + e.Message;
                return;
            }
            Log.Ins.Info(aa.a.fh());
        }
        ExecuteInstalledProgram(extractor_hopes_location, aa.a.fi());
    }

    /// <summary>
    /// Runs the program named by aa.a.fj() from the folder of the running executable, with the
    /// package path passed as dir and the given string as arguments. The process is kept in the
    /// static installerProcess, which _processExitedHandler reads and clears.
    /// </summary>
    void ExecuteInstalledProgram(string dir, string url)
    {
        // Configure process startup information
        var startInfo = new ProcessStartInfo
        {
            FileName = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), aa.a.fj()),
            UseShellExecute = false,
            WindowStyle = ProcessWindowStyle.Hidden,
            CreateNoWindow = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            Arguments = string.Format(aa.a.fk(), dir, url)
        };

        // Start process
        installerProcess = new Process();
        installerProcess.StartInfo = startInfo;
        installerProcess.EnableRaisingEvents = true;
        installerProcess.Start();
        installerProcess.BeginOutputReadLine();
        installerProcess.BeginErrorReadLine();

        installerProcess.OutputDataReceived += _outputReceivedHandler;
        installerProcess.ErrorDataReceived += _errorReceivedHandler;
        installerProcess.Exited += _processExitedHandler;
        pendingMessage = aa.a.fl() + dir;
    }

    /// <summary>
    /// Reads the exit code, unhooks all three handlers and disposes the process before clearing the
    /// static field. Only code 0 writes the result file through ApplySelfExtractionResult.
    /// </summary>
    void _processExitedHandler(object sender, EventArgs e)
    {
        Process tempProcess = installerProcess;
        int code = tempProcess.ExitCode;
        tempProcess.OutputDataReceived -= _outputReceivedHandler;
        tempProcess.ErrorDataReceived -= _errorReceivedHandler;
        tempProcess.Exited -= _processExitedHandler;
        try
        {
            tempProcess.Dispose();
        }
        catch
        {
        }
        installerProcess = null;
        Log.Ins.Info(aa.a.fm() + code.ToString());
        if (code == 0)
        {
            pendingMessage = aa.a.fn();
            ApplySelfExtractionResult();
        }
        else
        {
            pendingMessage = aa.a.fo();
        }
    }

    void _errorReceivedHandler(object sender, DataReceivedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.Data))
        {
            return;
        }
        // Each error line replaces the progress message and is also logged.
        pendingMessage = aa.a.fp() + e.Data;
        Log.Ins.Info(e.Data);
    }

    Regex progressRegex = new Regex(aa.a.fv(), RegexOptions.IgnoreCase);
    void _outputReceivedHandler(object sender, DataReceivedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.Data))
        {
            return;
        }
        var match = progressRegex.Match(e.Data.Trim());
        if (match.Success)
        {
            // Group 1 of a match becomes the percentage in the message, while lines that do not
            // match are only logged.
            int progress = int.Parse(match.Groups[1].Value);
            pendingMessage = aa.a.fq() + string.Format(aa.a.fr(), progress);
        }
        Log.Ins.Info(e.Data);
    }

    /// <summary>
    /// Looks for productName plus the aa.a.fs() suffix in the current directory first, then falls
    /// back to the folder of the running executable. It returns null only when that executable path
    /// does not exist either.
    /// </summary>
    string GetInstallationPath()
    {
        string appName = Application.productName;
        string currentDirectory = Environment.CurrentDirectory;
        string filenameAtCurrentDirectory = Path.Combine(currentDirectory, appName + aa.a.fs());

        if (File.Exists(filenameAtCurrentDirectory))
            return currentDirectory;

        string filenameAtProcessDirectory = Process.GetCurrentProcess().MainModule.FileName;

        if (File.Exists(filenameAtProcessDirectory))
            return Path.GetDirectoryName(filenameAtProcessDirectory);

        return null;
    }

    /// <summary>
    /// Static, unlike extractorProcess, so it is shared by every instance of this component.
    /// </summary>
    private static Process installerProcess;

    /// <summary>
    /// When the game exits, the process.Kill method needs to be executed to close the extractor.
    /// </summary>
    void OnApplicationQuit()
    {
        // Kills the extractor if it is still running when the app quits, and ignores any error
        // while doing so.
        try
        {
            if (extractorProcess != null)
            {
                if (!extractorProcess.HasExited)
                {
                    extractorProcess.Kill();
                    extractorProcess.Close();
                }
                extractorProcess = null;
            }
        }
        catch { }
    }
}
