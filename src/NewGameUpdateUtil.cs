/*
 * Downloads and installs one new game while the app runs, driven by a repeating timer that calls
 * OnTick. StartUpdateGame queues one download task per file item. Each tick moves tasks from
 * waiting to running, with up to three running at once, and then to finished, and reports byte
 * progress. When no task is left, StartUnzip copies media files, launches an installer if one was
 * downloaded, and runs an external extractor for app data and then for the game archive. Process
 * events only set static fields, which the next tick turns into state changes and listener
 * callbacks. All state is static, so a new StartUpdateGame stops the downloads of the run before
 * it.
 */
using System;
using System.Collections.Generic;
using common;
using lo;

public class NewGameUpdateUtil
{
	/// <summary>
	/// Progress of the extraction stage, written from process event handlers and read by OnTick;
	/// replace maps to UpdateState.update, and finish ends the update.
	/// </summary>
	private enum UnzipState
	{
		none,
		unziping,
		replace,
		error,
		finish
	}

	public const string gwj = "D:/Cache";

	public const string gwk = "D:/GameRes";

	public const string gwl = "appData.7z";

	public const string gwm = "game/game.7z";

	public const string gwn = "res";

	public const string gwo = "files.json";

	public const string gwp = "NewGame";

	public const string gwq = "games.json";

	public const string gwr = ".jpg";

	public const string gws = ".mp4";

	private const int DownloadLimit = 3;

	private const string ZipExtension = ".zip";

	/// <summary>
	/// Listener callbacks, each invoked through a Notify or SetState helper that swallows
	/// exceptions thrown by the listener.
	/// </summary>
	public static Action<float, ulong> updateProgress = null;

	public static Action<int, int> updateItemCount = null;

	public static Action<string> showError = null;

	public static Action<UpdateState> updateStateChange = null;

	/// <summary>
	/// Sum of all file item sizes in the current run, used as the denominator of progress.
	/// </summary>
	private static long totalSize = 0L;

	private static float progress = 0f;

	private static UpdateState updateState = UpdateState.none;

	/// <summary>
	/// A DownloadTask lives in exactly one of these three lists: waiting until it is started,
	/// running while its request is active, and finished once its file is complete.
	/// </summary>
	private static List<NewGameUpdateUtil.DownloadTask> waitingTasks = new List<NewGameUpdateUtil.DownloadTask>();

	private static List<NewGameUpdateUtil.DownloadTask> runningTasks = new List<NewGameUpdateUtil.DownloadTask>();

	private static List<NewGameUpdateUtil.DownloadTask> finishedTasks = new List<NewGameUpdateUtil.DownloadTask>();

	private static int gameId = 0;

	/// <summary>
	/// Nonzero while the tick timer is registered; isUpdate reads it, so the update counts as
	/// active until StopTimer resets it to zero.
	/// </summary>
	private static int timerId = 0;

	public static bool isUpdate
	{
		get { return timerId > 0; }
	}

	/// <summary>
	/// Set while OnTick skips all work because CommonModel has user info or UpdateUtil's delta
	/// timer is in use.
	/// </summary>
	public static bool IsPaused { get; private set; }

	// 本次运行中安装完成的新游戏，大厅重启后由CheckUpdate交给CommonModel刷新游戏信息
	public static List<GameSetting> gameInfos = new List<GameSetting>();

	private static NewGameUpdateUtil.UnzipState unzipState = NewGameUpdateUtil.UnzipState.none;

	private static string errorMessage = null;

	private static System.Diagnostics.Process unzipProcess = null;

	/// <summary>
	/// Set by any non-empty line on the extractor's error stream and cleared only in
	/// StartUpdateGame, so errors during app data extraction also mark the later game extraction as
	/// failed.
	/// </summary>
	private static bool unzipHasError = false;

	private static string appDirectory = null;

	/// <summary>
	/// These three are written by the output handler and read by OnTick, which forwards them to
	/// updateItemCount once per change.
	/// </summary>
	private static bool unzipProgressChanged = false;

	private static int unzipProgress = 0;

	private static int unzipTotal = 0;

	/// <summary>
	/// Its first group is parsed as the percentage in OnUnzipOutput.
	/// </summary>
	private static System.Text.RegularExpressions.Regex progressRegex = new System.Text.RegularExpressions.Regex(aa.a.fv(), System.Text.RegularExpressions.RegexOptions.Multiline);

	public static void StartUpdateGame(int id, System.Collections.Generic.List<FileItem> files)
	{
		// Downloads of an earlier run are stopped, so none keeps writing to the files this run uses.
		foreach (NewGameUpdateUtil.DownloadTask t in runningTasks)
		{
			t.Stop();
		}
		waitingTasks.Clear();
		runningTasks.Clear();
		finishedTasks.Clear();
		// gameId must be set before GetCacheDirectory(0) below, which falls back to it.
		gameId = id;
		unzipHasError = false;
		progress = 0f;
		totalSize = 0L;
		string d = GetCacheDirectory(0);
		// Every file of this game is fetched from BaseURL combined with a path segment and the
		// game id, followed by the item's relative path.
		string f = System.IO.Path.Combine(CheckUpdate.Instance.BaseURL, aa.a.jc(), id.ToString());
		if (!System.IO.Directory.Exists(d))
		{
			System.IO.Directory.CreateDirectory(d);
		}
		foreach (FileItem p in files)
		{
			// Example: items of 30 and 70 bytes give a totalSize of 100, against which
			// UpdateProgress measures the bytes done.
			totalSize += p.size;
			waitingTasks.Add(new NewGameUpdateUtil.DownloadTask(p, f));
		}
		// The state is set to download before the timer starts, so the first tick already runs the
		// download branch.
		SetState(UpdateState.download);
		StartTimer();
	}

	public static bool GetDownloadProgress(out int id, out float currentProgress)
	{
		id = gameId;
		currentProgress = progress;
		return NewGameUpdateUtil.isUpdate;
	}

	private static void StartTimer()
	{
		// Prevents a second timer from being registered when an update is restarted while one is
		// running.
		if (timerId == 0)
		{
			timerId = TimerUtils.getInstance().StartTimer(int.MaxValue, null, new CountdownUpdateHandler(NewGameUpdateUtil.OnTick), 0.1f, 1);
		}
	}

	private static void StopTimer()
	{
		if (timerId > 0)
		{
			TimerUtils.getInstance().StopTimer(timerId);
			timerId = 0;
		}
	}

	private static void OnTick(float deltaTime)
	{
		// While paused, the tick returns early and nothing advances; the log line is written only
		// when the pause begins or ends.
		if (CommonModel.Instance.userInfo != null)
		{
			if(!IsPaused)
			{
				IsPaused = true;
				Log.Ins.Info(aa.a.bgm());
			}
			return;
		}
		if(UpdateUtil.bIsDeltaTimerInUsing)
		{
			if(!IsPaused)
			{
				IsPaused = true;
				Log.Ins.Info(aa.a.bgn());
			}
			return;
		}
		if(IsPaused)
		{
			IsPaused = false;
			Log.Ins.Info(aa.a.bgo());
		}
		// Only the download and unzip states do work; other states, such as complete, leave the
		// tick idle.
		if (updateState != UpdateState.unzip)
		{
			if (updateState == UpdateState.download)
			{
				UpdateDownloads();
				UpdateProgress();
			}
		}
		else
		{
			// The flag is consumed here, so each new percentage from the output handler is
			// forwarded once.
			if (unzipProgressChanged)
			{
				unzipProgressChanged = false;
				NotifyUnzipProgress(unzipProgress, unzipTotal);
			}
			switch (unzipState)
			{
			case UnzipState.error:
			{
				// NotifyError also stops the timer, so this error is reported only once.
				NotifyError(errorMessage);
				break;
			}
			case UnzipState.replace:
			{
				SetState(UpdateState.update);
				break;
			}
			case UnzipState.finish:
			{
				// isUpdate turns false here, before the install is recorded.
				SetState(UpdateState.complete);
				StopTimer();
				OnInstallComplete();
				break;
			}
			default:
			{
				break;
			}
			}
		}
	}

	private static void UpdateDownloads()
	{
		if (runningTasks.Count > 0)
		{
			// The loop is index based because finished tasks are removed in place; a-- keeps the
			// next task from being skipped.
			for (int a = 0; a < runningTasks.Count; a++)
			{
				NewGameUpdateUtil.DownloadTask d = runningTasks[a];
				d.Update();
				if (d.IsCompleted)
				{
					runningTasks.RemoveAt(a);
					a--;
					finishedTasks.Add(d);
					continue;
				}
				// A failed task is retried up to three times. After that the whole update stops
				// with the request's error text, and the remaining tasks stay in their lists.
				if (d.IsFailed && !d.Retry())
				{
					errorMessage = d.Error;
					NotifyError(errorMessage);
					return;
				}
			}
		}
		// At most one waiting task starts per tick, so with the limit of three it takes three
		// ticks to reach full concurrency.
		if (runningTasks.Count < DownloadLimit && waitingTasks.Count > 0)
		{
			NewGameUpdateUtil.DownloadTask f = waitingTasks[0];
			waitingTasks.RemoveAt(0);
			runningTasks.Add(f);
			f.Start();
		}
		// Also reached on the first tick when the file list was empty; StartUnzip switches the
		// state, so this branch runs once.
		if (runningTasks.Count == 0 && waitingTasks.Count == 0)
		{
			UnityEngine.Debug.Log(aa.a.bgp());
			NewGameUpdateUtil.StartUnzip();
		}
	}

	private static void UpdateProgress()
	{
		// Finished tasks count their full declared size, and running tasks count their bytes so
		// far, including any resumed offset.
		long num = 0L;
		foreach (var y in finishedTasks)
		{
			num += y.Size;
		}
		foreach (var z in runningTasks)
		{
			num += z.DownloadedBytes;
		}
		// Example: a totalSize of 100 with 40 bytes finished and 10 running gives 0.5. An empty
		// file list (totalSize 0) counts as complete, giving 1.
		float num2 = totalSize > 0 ? num * 1f / totalSize : 1f;
		// Listeners are called only when the fraction changes.
		if (num2 != progress)
		{
			progress = num2;
			NotifyProgress(num2, (ulong)num);
		}
	}

	public static string GetCacheDirectory(int id = 0)
	{
		// An id above zero selects that game's folder, while 0 or less falls back to the current
		// gameId; for example, gameId 12 gives the folder 12 under the cache root.
		return System.IO.Path.Combine(aa.a.bgq(), (id > 0) ? id.ToString() : gameId.ToString());
	}

	private static string GetLocalPath(FileItem item)
	{
		return System.IO.Path.Combine(GetCacheDirectory(), item.relativePath);
	}

	private static string GetDirectory(string path)
	{
		return System.IO.Path.Combine(new string[]
		{
			System.IO.Path.GetDirectoryName(path)
		});
	}

	private static string GetAppDirectory()
	{
		// Looks first for a file named after the product in the working directory, then uses the
		// folder of the running executable; returns null when neither file exists.
		string productName = UnityEngine.Application.productName;
		string environmentVariable = System.Environment.CurrentDirectory;
		string text = System.IO.Path.Combine(environmentVariable, productName + aa.a.fs());
		if (System.IO.File.Exists(text))
		{
			return environmentVariable;
		}
		text = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
		if (System.IO.File.Exists(text))
		{
			return System.IO.Path.GetDirectoryName(text);
		}
		return null;
	}

	private static void StartUnzip()
	{
		// The state switches to unzip first so that OnTick stops driving downloads; the media copy
		// and the installer launch come next, and extraction comes last.
		SetState(UpdateState.unzip);
		appDirectory = GetAppDirectory();
		unzipState = UnzipState.unziping;
		CopyGameMedia();
		// The installer process is started but not waited for; it runs alongside extraction, and
		// its exit is only logged.
		NewGameUpdateUtil.RunInstaller();
		// True means app data extraction has started and OnAppDataUnzipped will chain UnzipGame;
		// false means the game archive is extracted directly.
		if (!NewGameUpdateUtil.UnzipAppData())
		{
			NewGameUpdateUtil.UnzipGame();
		}
	}

	private static void OnInstallComplete()
	{
		// Records the game as downloaded and adds its settings to gameInfos before the cache
		// folder is removed; a failed delete is ignored.
		PlayerRefUtils.AddDownloadedGameId(gameId);
		PlayerRefUtils.isDataUpdated = true;
		gameInfos.Add(LocalDataUtil.GetGameSetting(lo.GameSettingField.id, gameId));
		Log.Ins.Info(string.Format(aa.a.bgr(), gameId));
		string text = NewGameUpdateUtil.GetCacheDirectory(0);
		try
		{
			if (System.IO.Directory.Exists(text))
			{
				System.IO.Directory.Delete(text, true);
			}
		}
		catch
		{
		}
	}

	private static void RunInstaller()
	{
		// The installer path is the game id plus a suffix inside the cache folder, with every
		// occurrence of one string replaced by another before the path goes on the command line.
		string s = System.IO.Path.Combine(NewGameUpdateUtil.GetCacheDirectory(0), gameId.ToString() + aa.a.tx()).Replace(aa.a.cu(), aa.a.es());
		if (System.IO.File.Exists(s))
		{
			System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo
			{
				FileName = aa.a.ty(),
				UseShellExecute = false,
				CreateNoWindow = true,
				Arguments = aa.a.tz() + s
			};
			System.Diagnostics.Process process = new System.Diagnostics.Process
			{
				EnableRaisingEvents = true,
				StartInfo = startInfo
			};
			process.Exited += NewGameUpdateUtil.OnInstallerExited;
			process.Start();
		}
	}

	private static void OnInstallerExited(object sender, EventArgs e)
	{
		Log.Ins.Info(aa.a.ua());
	}

	private static bool UnzipAppData()
	{
		string text = NewGameUpdateUtil.FindAppDataArchive();
		if (!string.IsNullOrEmpty(text))
		{
			GameSetting v = LocalDataUtil.GetGameSetting(lo.GameSettingField.id, gameId);
			// Extraction is skipped when the target app data folder already exists; otherwise the
			// archive is unpacked into the parent of that folder.
			if (!System.IO.Directory.Exists(v.appData))
			{
				System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(v.appData);
				NewGameUpdateUtil.RunUnzip(text, directoryInfo.Parent.FullName, new EventHandler(NewGameUpdateUtil.OnAppDataUnzipped));
				return true;
			}
		}
		return false;
	}

	private static void UnzipGame()
	{
		string text = NewGameUpdateUtil.FindGameArchive();
		System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(aa.a.iq(), System.Text.RegularExpressions.RegexOptions.Multiline);
		if (!string.IsNullOrEmpty(text))
		{
			GameSetting v = LocalDataUtil.GetGameSetting(lo.GameSettingField.id, gameId);
			// The exe setting is trimmed, cleaned by the regex and has one string swapped for
			// another before CheckUpdate resolves the game folder from it.
			string text2 = regex.Replace(v.exe.Trim(), aa.a.m()).Replace(aa.a.es(), aa.a.cu());
			System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(CheckUpdate.Instance.GetGameDirectory(v.id, text2));
			// Extraction targets the parent of the resolved game folder.
			NewGameUpdateUtil.RunUnzip(text, directoryInfo.Parent.FullName, new EventHandler(NewGameUpdateUtil.OnGameUnzipped));
			return;
		}
		// With no game archive among the finished downloads, the unzip stage ends in error, which
		// the next tick reports.
		Log.Ins.Info(aa.a.uh());
		unzipState = UnzipState.error;
	}

	private static void CopyGameMedia()
	{
		GameSetting v = LocalDataUtil.GetGameSetting(lo.GameSettingField.id, gameId);
		string text = NewGameUpdateUtil.GetCacheDirectory(0);
		// Two media files named by game id and suffix are copied from a cache subfolder into a
		// shared folder, overwriting any existing copies; a missing file or a failed copy is only
		// logged and does not stop the install.
		string text2 = System.IO.Path.Combine(text, aa.a.tj(), v.id.ToString() + aa.a.tk());
		string text3 = System.IO.Path.Combine(text, aa.a.tj(), v.id.ToString() + aa.a.tl());
		string text4 = System.IO.Path.Combine(aa.a.jx(), v.id.ToString() + aa.a.tk());
		string text5 = System.IO.Path.Combine(aa.a.jx(), v.id.ToString() + aa.a.tl());
		string directoryName = System.IO.Path.GetDirectoryName(text4);
		if (!System.IO.Directory.Exists(directoryName))
		{
			System.IO.Directory.CreateDirectory(directoryName);
		}
		if (System.IO.File.Exists(text2))
		{
			Log.Ins.Info(aa.a.tm() + text4);
			try
			{
				System.IO.File.Copy(text2, text4, true);
			}
			catch (System.Exception ex)
			{
				Log.Ins.Info(ex.Message);
			}
		}
		else
		{
			Log.Ins.Info(aa.a.tn() + text4);
		}
		if (System.IO.File.Exists(text3))
		{
			Log.Ins.Info(aa.a.to() + text5);
			try
			{
				System.IO.File.Copy(text3, text5, true);
				return;
			}
			catch (System.Exception ex2)
			{
				Log.Ins.Info(ex2.Message);
				return;
			}
		}
		Log.Ins.Info(aa.a.tp() + text3);
	}

	private static void RunUnzip(string archivePath, string targetDirectory, EventHandler onExited)
	{
		string text = NewGameUpdateUtil.GetAppDirectory();
		// Output and error streams are redirected so that progress and error lines reach the
		// handlers below; the process runs without a window.
		System.Diagnostics.ProcessStartInfo processStartInfo = new System.Diagnostics.ProcessStartInfo
		{
			FileName = System.IO.Path.Combine(text, aa.a.fj()),
			UseShellExecute = false,
			WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
			CreateNoWindow = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			Arguments = string.Format(aa.a.bgs(), archivePath, targetDirectory)
		};
		// Only one extractor runs at a time, because the app data exit handler clears this field
		// before UnzipGame starts the game extraction.
		NewGameUpdateUtil.unzipProcess = new System.Diagnostics.Process();
		NewGameUpdateUtil.unzipProcess.StartInfo = processStartInfo;
		NewGameUpdateUtil.unzipProcess.EnableRaisingEvents = true;
		NewGameUpdateUtil.unzipProcess.OutputDataReceived += NewGameUpdateUtil.OnUnzipOutput;
		NewGameUpdateUtil.unzipProcess.ErrorDataReceived += NewGameUpdateUtil.OnUnzipError;
		NewGameUpdateUtil.unzipProcess.Exited += onExited;
		NewGameUpdateUtil.unzipProcess.Start();
		// Asynchronous reading has to begin after Start; these calls raise the data events.
		NewGameUpdateUtil.unzipProcess.BeginOutputReadLine();
		NewGameUpdateUtil.unzipProcess.BeginErrorReadLine();
		Log.Ins.Info(aa.a.uj() + archivePath);
	}

	private static void OnAppDataUnzipped(object sender, EventArgs e)
	{
		Log.Ins.Info(aa.a.uk() + NewGameUpdateUtil.unzipProcess.ExitCode.ToString());
		// Handlers are detached before disposal; the exit code is only logged and does not decide
		// success here.
		NewGameUpdateUtil.unzipProcess.OutputDataReceived -= NewGameUpdateUtil.OnUnzipOutput;
		NewGameUpdateUtil.unzipProcess.ErrorDataReceived -= NewGameUpdateUtil.OnUnzipError;
		try
		{
			NewGameUpdateUtil.unzipProcess.Dispose();
		}
		catch
		{
		}
		NewGameUpdateUtil.unzipProcess = null;
		NewGameUpdateUtil.UnzipGame();
	}

	private static void OnGameUnzipped(object sender, EventArgs e)
	{
		// Waits for the last error lines to be handled before the error flag is read.
		NewGameUpdateUtil.unzipProcess.WaitForExit();
		Log.Ins.Info(aa.a.ul() + NewGameUpdateUtil.unzipProcess.ExitCode.ToString());
		NewGameUpdateUtil.unzipProcess.OutputDataReceived -= NewGameUpdateUtil.OnUnzipOutput;
		NewGameUpdateUtil.unzipProcess.ErrorDataReceived -= NewGameUpdateUtil.OnUnzipError;
		try
		{
			NewGameUpdateUtil.unzipProcess.Dispose();
		}
		catch
		{
		}
		NewGameUpdateUtil.unzipProcess = null;
		// Any error line from either extraction marks the install as failed; the exit code is not
		// checked.
		if (NewGameUpdateUtil.unzipHasError)
		{
			NewGameUpdateUtil.unzipState = NewGameUpdateUtil.UnzipState.error;
			return;
		}
		NewGameUpdateUtil.unzipState = NewGameUpdateUtil.UnzipState.finish;
	}

	private static void OnUnzipError(object sender, System.Diagnostics.DataReceivedEventArgs e)
	{
		// Null or empty lines are ignored, including the null sent when the stream closes.
		if(string.IsNullOrEmpty(e.Data))
		{
			return;
		}
		NewGameUpdateUtil.unzipHasError = true;
		Log.Ins.Info(e.Data);
	}

	private static void OnUnzipOutput(object sender, System.Diagnostics.DataReceivedEventArgs e)
	{
		if (string.IsNullOrEmpty(e.Data))
		{
			return;
		}
		System.Text.RegularExpressions.Match match = NewGameUpdateUtil.progressRegex.Match(e.Data.Trim());
		if (match.Success)
		{
			NewGameUpdateUtil.unzipProgressChanged = true;
			// The parsed value is treated as a percentage of a fixed total of 100; for example, a
			// matched 42 is reported as 42 of 100.
			NewGameUpdateUtil.unzipProgress = int.Parse(match.Groups[1].Value);
			NewGameUpdateUtil.unzipTotal = 100;
		}
	}

	private static string FindAppDataArchive()
	{
		string text = NewGameUpdateUtil.GetCacheDirectory(0);
		foreach (NewGameUpdateUtil.DownloadTask current in NewGameUpdateUtil.finishedTasks)
		{
			string relativePath = current.Item.relativePath;
			// Only the first finished task with this exact relative path counts; if its file is
			// missing, the search ends with null.
			if (relativePath == aa.a.tu())
			{
				string text2 = System.IO.Path.Combine(text, relativePath);
				if(System.IO.File.Exists(text2))
				{
					return text2;
				}
				return null;
			}
		}
		return null;
	}

	private static string FindGameArchive()
	{
		string text = NewGameUpdateUtil.GetCacheDirectory(0);
		foreach (NewGameUpdateUtil.DownloadTask current in NewGameUpdateUtil.finishedTasks)
		{
			string text2 = current.Item.relativePath;
			// If a matching item's extension differs from that of the expected archive name, the
			// extension is replaced, so the file looked up differs from the one that was
			// downloaded; only the first match is checked.
			if (text2.StartsWith(aa.a.bgt()))
			{
				string extension = System.IO.Path.GetExtension(aa.a.bgt());
				if (!text2.EndsWith(extension))
				{
					extension = System.IO.Path.GetExtension(text2);
					text2 = text2.Substring(0, text2.Length - extension.Length) + aa.a.bgu();
				}
				string text3 = System.IO.Path.Combine(text, text2);
				Log.Ins.Info(text3);
				if(System.IO.File.Exists(text3))
				{
					return text3;
				}
				return null;
			}
		}
		return null;
	}

	private static void NotifyProgress(float value, ulong downloadedBytes)
	{
		// Listener exceptions are swallowed so that an exception in a UI handler cannot stop the
		// tick.
		try
		{
			if(updateProgress != null)
			{
				updateProgress(value, downloadedBytes);
			}
		}
		catch
		{
		}
	}

	private static void NotifyError(string message)
	{
		UnityEngine.Debug.Log(aa.a.bgv() + message);
		// Stopping the timer ends the run: isUpdate becomes false, and no further ticks retry or
		// extract.
		NewGameUpdateUtil.StopTimer();
		try
		{
			if(showError != null)
			{
				showError(message);
			}
		}
		catch
		{
		}
	}

	private static void SetState(UpdateState state)
	{
		updateState = state;
		UnityEngine.Debug.Log(aa.a.bgw() + state.ToString());
		try
		{
			if(updateStateChange != null)
			{
				updateStateChange(state);
			}
		}
		catch
		{
		}
	}

	private static void NotifyUnzipProgress(int current, int total)
	{
		try
		{
			if(updateItemCount != null)
			{
				updateItemCount(current, total);
			}
		}
		catch
		{
		}
	}

	public static string GetDownloadProgress(float progressValue, ulong downloadedBytes)
	{
		// With no files queued, the text from aa.a.m() is returned without formatting.
		if (totalSize == 0L)
		{
			return aa.a.m();
		}
		// At completion only the downloaded amount is shown, in MB above 1048576 bytes and in KB
		// otherwise. Integer division floors first, so 1572864 bytes shows as 1.
		if (progressValue == 1f)
		{
			if (downloadedBytes > 1048576UL)
			{
				return string.Format(aa.a.bgx(), UnityEngine.Mathf.Floor((float)(downloadedBytes / 1024UL / 1024UL)));
			}
			return string.Format(aa.a.bgy(), UnityEngine.Mathf.Floor((float)(downloadedBytes / 1024UL)));
		}
		ulong estimatedTotalBytes = 0UL;
		if (progressValue > 0f && downloadedBytes > 0UL)
		{
			// The total is estimated from the ratio rather than from totalSize; for example,
			// progress 0.25 with 5242880 bytes gives 20971520, shown as 25, 5 and 20 in MB.
			estimatedTotalBytes = (ulong)((float)downloadedBytes / progressValue);
		}
		if (estimatedTotalBytes > 0UL)
		{
			if (estimatedTotalBytes > 1048576UL)
			{
				return string.Format(aa.a.bgz(), UnityEngine.Mathf.Floor(progressValue * 100f), UnityEngine.Mathf.Floor((float)(downloadedBytes / 1024UL / 1024UL)), UnityEngine.Mathf.Floor((float)(estimatedTotalBytes / 1024UL / 1024UL)));
			}
			return string.Format(aa.a.bha(), UnityEngine.Mathf.Floor(progressValue * 100f), UnityEngine.Mathf.Floor((float)(downloadedBytes / 1024UL)), UnityEngine.Mathf.Floor((float)(estimatedTotalBytes / 1024UL)));
		}
		else
		{
			// Zero progress or zero bytes leaves no estimate, so only the percentage is formatted.
			return string.Format(aa.a.bhb(), UnityEngine.Mathf.Floor(progressValue * 100f));
		}
	}

	/// <summary>
	/// Downloads one file item to its cache path, resuming a partial file when possible;
	/// UpdateDownloads polls it on each tick through Update.
	/// </summary>
	private class DownloadTask
	{
		public string Url { get; private set; }

		public FileItem Item { get; private set; }

		private UnityEngine.Networking.UnityWebRequest request = null;

		private UnityEngine.Networking.UnityWebRequestAsyncOperation operation = null;

		/// <summary>
		/// Bytes already on disk when the request started, added to the request's count so that
		/// progress covers the whole file.
		/// </summary>
		private long resumeOffset = 0L;

		/// <summary>
		/// Shared by every retry path; after the third retry they refuse, so a file gets at most
		/// four attempts.
		/// </summary>
		private int retryCount = 0;

		public bool IsFailed { get; private set; }

		public bool IsCompleted { get; private set; }

		public bool Restart()
		{
			if (retryCount >= 3)
			{
				return false;
			}
			try
			{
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
			IsCompleted = false;
			IsFailed = false;
			retryCount++;
			this.Start();
			return true;
		}

		public string Error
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

		public void Update()
		{
			// A task completed in Start without a request, because its file was already full,
			// stays completed here.
			if (request == null)
			{
				return;
			}
			if (IsCompleted)
			{
				return;
			}
			UnityEngine.Networking.UnityWebRequest.Result result = request.result;
			// Nothing changes until the request has finished.
			if (operation.isDone)
			{
				if (result == UnityEngine.Networking.UnityWebRequest.Result.Success)
				{
					IsCompleted = true;
					Log.Ins.Info(aa.a.bgf() + Item.relativePath);
					return;
				}
				IsFailed = true;
				// On a failure with error text, the partial file is deleted, so the retry
				// downloads from the start instead of resuming.
				if (!string.IsNullOrEmpty(request.error))
				{
					Log.Ins.Info(aa.a.bgg() + request.error);
					string fileName = NewGameUpdateUtil.GetLocalPath(Item);
					if (System.IO.File.Exists(fileName))
					{
						try
						{
							System.IO.File.Delete(fileName);
							Log.Ins.Info(aa.a.bgh() + fileName);
						}
						catch
						{
						}
					}
				}
			}
		}

		public DownloadTask(FileItem item, string baseUrl)
		{
			this.Item = item;
			// The URL is built with Path.Combine from the same relative path as the local file.
			this.Url = System.IO.Path.Combine(baseUrl, item.relativePath);
			this.Size = item.size;
		}

		public float Progress
		{
			get
			{
				if (request == null)
				{
					return 0f;
				}
				return this.DownloadedBytes * 1f / (float)this.Size;
			}
		}

		public long DownloadedBytes
		{
			get
			{
				if (request == null)
				{
					return 0L;
				}
				return (long)((ulong)request.downloadedBytes + (ulong)resumeOffset);
			}
		}

		public long Size { get; private set; }

		public void Start()
		{
			// Calling Start again while a request exists does nothing; Retry clears the request
			// first.
			if (request != null)
			{
				return;
			}
			long num = 0L;
			string filePath = NewGameUpdateUtil.GetLocalPath(Item);
			if (System.IO.File.Exists(filePath))
			{
				System.IO.FileInfo fileInfo = new System.IO.FileInfo(filePath);
				// A local file of exactly the declared size counts as done without any request,
				// for example Size 1000 with 1000 bytes on disk.
				if ((long)fileInfo.Length == Size)
				{
					IsCompleted = true;
					return;
				}
				// A shorter, non-empty file is resumed: Size 1000 with 400 bytes on disk sets the
				// offset to 400. A longer or empty file is downloaded again from byte 0 and
				// overwritten.
				if ((long)fileInfo.Length < Size && fileInfo.Length > 0)
				{
					num = (long)fileInfo.Length;
				}
			}
			resumeOffset = num;
			this.request = UnityEngine.Networking.UnityWebRequest.Get(Url);
			if (num > 0)
			{
				// A header carrying the offset is sent with resumed requests only.
				request.SetRequestHeader(aa.a.bgi(), aa.a.bgj() + num.ToString() + aa.a.bfl());
				Log.Ins.Info(string.Format(aa.a.bgk(), Item.relativePath, Size, num));
			}
			// The second argument makes the handler append to the existing file when resuming and
			// overwrite it otherwise.
			request.downloadHandler = new UnityEngine.Networking.DownloadHandlerFile(filePath, num > 0);
			operation = request.SendWebRequest();
			Log.Ins.Info(aa.a.bgl() + Item.relativePath);
		}

		/// <summary>
		/// Cancels by disposing the request and leaves the task's flags as they are.
		/// </summary>
		public void Stop()
		{
			if (request != null)
			{
				request.Dispose();
				request = null;
			}
		}

		public bool Retry()
		{
			// Refuses once three retries have been used, which UpdateDownloads treats as a final
			// failure.
			if (retryCount >= 3)
			{
				return false;
			}
			try
			{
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
			IsCompleted = false;
			IsFailed = false;
			retryCount++;
			this.Start();
			return true;
		}

		public bool Reset()
		{
			if (retryCount >= 3)
			{
				return false;
			}
			try
			{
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
			IsCompleted = false;
			IsFailed = false;
			retryCount++;
			this.Start();
			return true;
		}
	}
}
