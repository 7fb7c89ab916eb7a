/*
 * Runs the main window after login. It loads the user's cases, lets the examiner create a case and
 * start a recorded session, register evidence files, then close the session and write an HTML
 * report. Each file is hashed and timestamped, or given a deferred timestamp. It is then chained
 * onto the previous local chained hash and either uploaded or, when offline, written into a
 * workspace manifest. A connectivity failure at start or mid-session switches to offline mode, and
 * a closed offline session is queued in a pending sync index that is replayed at startup or on
 * demand. Statuses are kept as a key plus arguments so a language change can re-render them.
 * Command availability follows SessionActive, IsRecording, IsBusy and SessionClosed, so
 * StartSession must succeed before files can be added or the session closed.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lorsania.Client.Localization;
using Lorsania.Client.Models;
using Lorsania.Client.Services;
using Lorsania.Shared;

namespace Lorsania.Client.ViewModels;

public partial class MainWindowViewModel : ObservableObject
{
	/// <summary>
	/// Raised by Logout only after the stored session, the error reporter token and context, and
	/// the language subscription have been cleared.
	/// </summary>
	public event Action? LoggedOut;

	[RelayCommand]
	private void Logout()
	{
		_sessionStore.Clear();
		ErrorReporter.SetToken(null);
		ErrorReporter.SetContext();
		// This view model is dropped at logout, so the app-wide language event lets go of it.
		Loc.Instance.LanguageChanged -= _onLanguageChanged;
		LoggedOut?.Invoke();
	}

	public ThemeSwitcherViewModel Theme => ThemeSwitcherViewModel.Instance;

	/// <summary>
	/// Started in StartSession and stopped in CloseSession; its UnexpectedlyStopped event is wired
	/// in the constructor.
	/// </summary>
	private readonly ScreenRecorderService _recorder = new ScreenRecorderService();
	private readonly HashService _hasher = new();
	private readonly TimestampService _timestamper = new(ApiConfig.TsaUrl);
	private readonly ApiService _api = new();
	private readonly SessionStore _sessionStore = new();
	private readonly CaseCacheStore _caseCache = new();
	/// <summary>
	/// Lists closed offline sessions awaiting upload; PendingSyncCount is reloaded from it after
	/// every add or sync rather than counted in memory.
	/// </summary>
	private readonly PendingSyncIndexStore _pendingSyncIndex = new();
	private readonly Guid _userId;
	private readonly Guid _organizationId;
	/// <summary>
	/// Set by the view through SetStorageProvider. While null, AddArtifact returns at once, and a
	/// connection failure at start ends with St_NoWorkspace because no folder can be picked.
	/// </summary>
	private IStorageProvider? _storageProvider;
	private DispatcherTimer? _timer;
	private DateTime _recordingStart;
	/// <summary>
	/// Assigned only after the server or an offline manifest has accepted the session; later
	/// methods dereference it with ! and rely on that order.
	/// </summary>
	private Guid? _sessionId;
	private DateTime _sessionCreatedUtc;
	private string? _videoPath;

	/// <summary>
	/// Created only when a connectivity failure moves the session offline, so it is non-null
	/// whenever IsOfflineSession is true.
	/// </summary>
	private OfflineManifestStore? _offlineManifest;
	/// <summary>
	/// Running chain value, seeded with the session id string at start and replaced by each
	/// registered file's chained hash. Example: session S, first file hash h1 gives c1 =
	/// ComputeNext(S, h1), the second gives ComputeNext(c1, h2), and the video at close chains
	/// after the last file.
	/// </summary>
	private string _previousLocalChainedHash = string.Empty;

	[ObservableProperty] private string _userDisplay = string.Empty;
	public ObservableCollection<CaseSummary> Cases { get; } = new();
	public ObservableCollection<ArtifactEntry> Artifacts { get; } = new();

	/// <summary>
	/// Changing any of these flags re-evaluates the Can* properties and raises CanExecuteChanged,
	/// so bound buttons enable and disable without extra code.
	/// </summary>
	[ObservableProperty]
	[NotifyCanExecuteChangedFor(nameof(StartSessionCommand))]
	[NotifyPropertyChangedFor(nameof(CanStartSession))]
	private CaseSummary? _selectedCase;

	[ObservableProperty] private bool _showNewCaseForm;
	[ObservableProperty] private string _newCaseName = string.Empty;
	[ObservableProperty] private string _newCaseDescription = string.Empty;
	[ObservableProperty] private string? _newCaseError;

	[ObservableProperty]
	[NotifyCanExecuteChangedFor(nameof(StartSessionCommand))]
	[NotifyPropertyChangedFor(nameof(CanStartSession))]
	private string _examinerName = string.Empty;

	[ObservableProperty]
	[NotifyCanExecuteChangedFor(nameof(StartSessionCommand))]
	[NotifyCanExecuteChangedFor(nameof(AddArtifactCommand))]
	[NotifyCanExecuteChangedFor(nameof(CloseSessionCommand))]
	[NotifyPropertyChangedFor(nameof(CanStartSession))]
	[NotifyPropertyChangedFor(nameof(CanAddArtifact))]
	[NotifyPropertyChangedFor(nameof(CanCloseSession))]
	private bool _isRecording;

	[ObservableProperty]
	[NotifyCanExecuteChangedFor(nameof(StartSessionCommand))]
	[NotifyCanExecuteChangedFor(nameof(AddArtifactCommand))]
	[NotifyCanExecuteChangedFor(nameof(CloseSessionCommand))]
	[NotifyPropertyChangedFor(nameof(CanStartSession))]
	[NotifyPropertyChangedFor(nameof(CanAddArtifact))]
	[NotifyPropertyChangedFor(nameof(CanCloseSession))]
	private bool _sessionActive;

	/// <summary>
	/// Starts in step with _statusKey, so a language change before any other status can still
	/// re-translate it.
	/// </summary>
	[ObservableProperty] private string _statusText = Loc.T("St_Idle");
	[ObservableProperty] private string _statusColor = "#1B4332";
	[ObservableProperty] private string _recordingTime = "00:00:00";

	[ObservableProperty]
	[NotifyCanExecuteChangedFor(nameof(StartSessionCommand))]
	[NotifyCanExecuteChangedFor(nameof(AddArtifactCommand))]
	[NotifyCanExecuteChangedFor(nameof(CloseSessionCommand))]
	[NotifyPropertyChangedFor(nameof(CanStartSession))]
	[NotifyPropertyChangedFor(nameof(CanAddArtifact))]
	[NotifyPropertyChangedFor(nameof(CanCloseSession))]
	[NotifyCanExecuteChangedFor(nameof(SyncPendingSessionsCommand))]
	private bool _isBusy;

	/// <summary>
	/// Reset to false at each start and set to true once a manifest is created, either at start or
	/// mid-session.
	/// </summary>
	[ObservableProperty] private bool _isOfflineSession;
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(HasPendingSync))]
	[NotifyPropertyChangedFor(nameof(PendingSyncText))]
	[NotifyCanExecuteChangedFor(nameof(SyncPendingSessionsCommand))]
	private int _pendingSyncCount;

	/// <summary>
	/// Nothing in this class sets it back to false, so after a successful close StartSession stays
	/// disabled for this instance.
	/// </summary>
	[ObservableProperty]
	[NotifyCanExecuteChangedFor(nameof(StartSessionCommand))]
	[NotifyPropertyChangedFor(nameof(CanStartSession))]
	private bool _sessionClosed;

	[ObservableProperty] private string? _sessionIdDisplay;
	[ObservableProperty] private string? _videoHashDisplay;

	[ObservableProperty]
	[NotifyCanExecuteChangedFor(nameof(OpenReportCommand))]
	private string? _reportPath;

	/// <summary>
	/// Set by OnRecordingLost and reset at start; while true, CloseSession does not register the
	/// video.
	/// </summary>
	private bool _videoLost;
	/// <summary>
	/// Guards a retried close so the video is hashed, timestamped and added only once.
	/// </summary>
	private bool _videoRegistered;
	/// <summary>
	/// Started in the background at session start and awaited only when the report is built; it
	/// yields null if describing the tool failed.
	/// </summary>
	private Task<RecorderToolInfo>? _recorderInfoTask;
	/// <summary>
	/// Null means StatusText holds literal text from SetStatus, which a language change leaves
	/// untouched.
	/// </summary>
	private string? _statusKey = "St_Idle";
	private object[] _statusArgs = Array.Empty<object>();
	/// <summary>
	/// Stored in a field so Logout can unsubscribe the very delegate instance that was added.
	/// </summary>
	private readonly Action _onLanguageChanged;

	public MainWindowViewModel(LoginResponse session)
	{
		// The token goes to the API and the error reporter before any request is made; the flush
		// of pending error reports runs without being awaited.
		_api.SetAccessToken(session.AccessToken);
		ErrorReporter.SetToken(session.AccessToken);
		_ = ErrorReporter.FlushPendingAsync(session.AccessToken);

		_userId = session.User.Id;
		_organizationId = session.User.OrganizationId;
		UserDisplay = $"{session.User.FullName} <{session.User.Email}>";
		ExaminerName = session.User.FullName;

		// Read synchronously so the pending-sync badge is right before the startup sync finishes.
		PendingSyncCount = _pendingSyncIndex.Load().Count;

		// The recorder can raise this off the UI thread, so the handler is posted to the
		// dispatcher before observable properties change.
		_recorder.UnexpectedlyStopped += message =>
		{
			Dispatcher.UIThread.Post(() => OnRecordingLost(message));
		};

		// Re-translates the last keyed status with its saved arguments and refreshes
		// PendingSyncText, which depends on the current language.
		_onLanguageChanged = () =>
			Dispatcher.UIThread.Post(() =>
			{
				if (_statusKey != null)
					StatusText = Loc.T(_statusKey, _statusArgs);
				OnPropertyChanged(nameof(PendingSyncText));
			});
		Loc.Instance.LanguageChanged += _onLanguageChanged;

		// Both run without being awaited; the constructor returns while cases load and pending
		// sessions sync.
		_ = LoadCasesAsync();
		_ = TrySyncPendingOnStartupAsync();
	}

	public void SetStorageProvider(IStorageProvider provider)
	{
		_storageProvider = provider;
	}

	/// <summary>
	/// Keeps only cases whose responsible user is the logged-in user. On a connectivity failure the
	/// same filter is applied to the cache, and any other error is reported while the current list
	/// is left as it is.
	/// </summary>
	private async Task LoadCasesAsync()
	{
		try
		{
			var cases = await _api.GetCasesAsync();
			var mine = cases.Where(c => c.ResponsibleUserId == _userId).ToList();
			Cases.Clear();
			foreach (var c in mine)
				Cases.Add(c);

			// The cache mirrors exactly the filtered list, which the offline branch reads back
			// later.
			_caseCache.Save(Cases);
		}
		catch (Exception ex) when (ConnectivityFailureClassifier.IsConnectivityFailure(ex))
		{
			var cachedMine = _caseCache.TryLoad().Where(c => c.ResponsibleUserId == _userId).ToList();
			Cases.Clear();
			foreach (var c in cachedMine)
				Cases.Add(c);

			SetStatusT(Cases.Count > 0 ? "St_OfflineCases" : "St_OfflineNoCases", "#0C4089");
		}
		catch (Exception ex)
		{
			ErrorReporter.Report("load-cases", ex);
			SetStatusT("St_CasesLoadFailed", "#7F1D1D", ex.Message);
		}
	}

	[RelayCommand]
	private void ToggleNewCaseForm()
	{
		// Fields and error are cleared on every toggle, whether the form is opening or closing.
		NewCaseError = null;
		NewCaseName = string.Empty;
		NewCaseDescription = string.Empty;
		ShowNewCaseForm = !ShowNewCaseForm;
	}

	[RelayCommand]
	private async Task CreateCase()
	{
		// Whitespace-only names are rejected here, while a whitespace-only description becomes
		// null below.
		if (string.IsNullOrWhiteSpace(NewCaseName))
		{
			NewCaseError = Loc.T("Main_CaseNameRequired");
			return;
		}

		var name = NewCaseName.Trim();
		string? description = string.IsNullOrWhiteSpace(NewCaseDescription) ? null : NewCaseDescription.Trim();

		try
		{
			var newCase = await _api.CreateCaseAsync(name, description);
			Cases.Add(newCase);
			_caseCache.Save(Cases);
			SelectedCase = newCase;
			ShowNewCaseForm = false;
		}
		catch (Exception ex) when (ConnectivityFailureClassifier.IsConnectivityFailure(ex))
		{
			// No hay conexión: caso creado en memoria para trabajar offline.
			var now = DateTime.UtcNow;
			// Gets a new local id plus the current organization and user, so the responsible-user
			// filter in LoadCasesAsync keeps it when read back from the cache.
			var offlineCase = new CaseSummary(
				Guid.NewGuid(), _organizationId, _userId,
				name, description, now,
				null, null, null, null, null, null,
				now, UserDisplay, UserDisplay, Guid.NewGuid(), null,
				true, true, false, default(RetentionMode), default(TimestampProvider));
			Cases.Add(offlineCase);
			_caseCache.Save(Cases);
			SelectedCase = offlineCase;
			ShowNewCaseForm = false;
			SetStatusT("St_CaseCreatedOffline", "#0C4089");
		}
		catch (Exception ex)
		{
			ErrorReporter.Report("create-case", ex);
			NewCaseError = ErrorText.Short(ex.Message);
		}
	}

	public bool HasPendingSync => PendingSyncCount > 0;
	public LanguageSwitcherViewModel Language => LanguageSwitcherViewModel.Instance;

	private void OnRecordingLost(string message)
	{
		// A late stop signal after close, or with no session, is ignored.
		if (!SessionActive || SessionClosed) return;

		// Marks the video as unusable so CloseSession skips registering it; clearing IsRecording
		// also disables AddArtifact.
		_videoLost = true;
		_timer?.Stop();
		IsRecording = false;
		SetStatusT("St_RecordingLost", "#7F1D1D", message);
	}

	/// <summary>
	/// Requires no active or closed session, not busy, a selected case and a non-blank examiner
	/// name.
	/// </summary>
	public bool CanStartSession => !SessionActive && !IsBusy && !SessionClosed && SelectedCase is not null
		&& !string.IsNullOrWhiteSpace(ExaminerName);

	public bool CanAddArtifact => SessionActive && IsRecording && !IsBusy;

	public bool CanCloseSession => SessionActive && !IsBusy && !SessionClosed;

	public bool HasArtifacts => Artifacts.Count > 0;

	[RelayCommand(CanExecute = nameof(CanStartSession))]
	private async Task StartSession()
	{
		IsBusy = true;
		SetStatusT("St_CreatingSession", "#78350F");
		// The id and creation time are made on the client, so the server call and an offline
		// manifest carry the same values.
		var sessionId = Guid.NewGuid();
		var createdUtc = DateTime.UtcNow;
		try
		{
			IsOfflineSession = false;
			try
			{
				await _api.CreateSessionAsync(sessionId, SelectedCase!.Id, ExaminerName.Trim(), createdUtc: createdUtc);
			}
			catch (Exception ex) when (ConnectivityFailureClassifier.IsConnectivityFailure(ex))
			{
				// If the user cancels the folder picker, it returns before the recorder starts and
				// the session stays inactive; finally still clears IsBusy.
				var workspace = await PromptForOfflineWorkspaceAsync();
				if (workspace is null)
				{
					SetStatusT("St_NoWorkspace", "#7F1D1D");
					return;
				}
				_offlineManifest = OfflineManifestStore.Create(
					workspace,
					new OfflineCaseInfo(SelectedCase!.Id, SelectedCase.Name, null, SelectedCase.CreatedUtc),
					new OfflineSessionInfo(sessionId, SelectedCase.Id, ExaminerName.Trim(), null, createdUtc));
				IsOfflineSession = true;
			}

			_sessionId = sessionId;
			ErrorReporter.SetContext(SelectedCase?.Id, sessionId);
			_sessionCreatedUtc = createdUtc;
			SessionIdDisplay = sessionId.ToString();
			_videoPath = BuildVideoOutputPath();
			// Seeds the local chain so the first file chains from the session id.
			_previousLocalChainedHash = sessionId.ToString();
			_videoLost = false;
			await _recorder.StartAsync(_videoPath);
			IsRecording = true;
			SessionActive = true;
			// Runs on the thread pool and turns any exception into null so that report building
			// can go on.
			_recorderInfoTask = Task.Run(async () =>
			{
				try { return await _recorder.DescribeToolAsync(); } catch { return null; }
			});
			_recordingStart = DateTime.Now;
			_timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
			// Shows elapsed time with the hours component; for example 3725 seconds shows
			// 01:02:05, and a day count past 24 hours is not shown.
			_timer.Tick += (_, _) => RecordingTime = (DateTime.Now - _recordingStart).ToString(@"hh\:mm\:ss");
			_timer.Start();
			SetStatusT(IsOfflineSession ? "St_SessionActiveOffline" : "St_SessionActive",
				IsOfflineSession ? "#0C4089" : "#7F1D1D");
		}
		catch (Exception ex)
		{
			ErrorReporter.Report("start-session", ex);
			SetStatusT("St_SessionStartFailed", "#7F1D1D", ex.Message);
			// If the recorder fails to start, both flags are cleared so StartSession is enabled
			// again.
			SessionActive = false;
			IsRecording = false;
		}
		finally
		{
			IsBusy = false;
		}
	}

	/// <summary>
	/// Returns null when there is no storage provider or the picker is cancelled, otherwise the
	/// local path of the first chosen folder.
	/// </summary>
	private async Task<string?> PromptForOfflineWorkspaceAsync()
	{
		if (_storageProvider is null) return null;

		var folders = await _storageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
		{
			Title = Loc.T("St_PickFolderTitle"),
			AllowMultiple = false,
		});

		if (folders.Count == 0) return null;
		return folders[0].Path.LocalPath;
	}

	/// <summary>
	/// Used mid-session; the manifest reuses the existing session id and creation time. A false
	/// return makes callers rethrow the original connectivity exception.
	/// </summary>
	private async Task<bool> TransitionToOfflineAsync()
	{
		var workspace = await PromptForOfflineWorkspaceAsync();
		if (workspace is null) return false;

		_offlineManifest = OfflineManifestStore.Create(
			workspace,
			new OfflineCaseInfo(SelectedCase!.Id, SelectedCase.Name, null, SelectedCase.CreatedUtc),
			new OfflineSessionInfo(_sessionId!.Value, SelectedCase.Id, ExaminerName.Trim(), null, _sessionCreatedUtc));
		IsOfflineSession = true;
		SetStatusT("St_ConnectionLost", "#0C4089");
		return true;
	}

	/// <summary>
	/// For Safelayer cases or on a connectivity failure, returns the current UTC time with empty
	/// strings and an empty token, flagged as deferred; other errors propagate.
	/// </summary>
	private async Task<(TimestampResult Ts, bool WasDeferred)> GetTimestampOrDeferredAsync(string hash)
	{
		// Los casos con proveedor SAFELAYER trabajan offline: no se pide sello a la TSA.
		if (SelectedCase?.TimestampProvider == TimestampProvider.Safelayer)
			return (new TimestampResult(DateTime.UtcNow, string.Empty, string.Empty, string.Empty, Array.Empty<byte>()), true);

		try
		{
			var ts = await _timestamper.GetTimestampAsync(hash);
			return (ts, false);
		}
		catch (Exception ex) when (ConnectivityFailureClassifier.IsConnectivityFailure(ex))
		{
			return (new TimestampResult(DateTime.UtcNow, string.Empty, string.Empty, string.Empty, Array.Empty<byte>()), true);
		}
	}

	[RelayCommand(CanExecute = nameof(CanAddArtifact))]
	private async Task AddArtifact()
	{
		if (_storageProvider is null) return;

		var files = await _storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
		{
			Title = Loc.T("St_PickArtifactTitle"),
			AllowMultiple = false,
		});

		if (files.Count == 0) return;

		var artifactPath = files[0].Path.LocalPath;
		var fileName = Path.GetFileName(artifactPath);
		// Failed attempts are inserted too, so they use up an index: after two successes and one
		// failure, the next file gets index 4.
		var index = Artifacts.Count + 1;
		var artifactId = Guid.NewGuid();
		var source = SourceFileMetadataReader.TryRead(artifactPath);

		IsBusy = true;
		SetStatusT("St_Hashing", "#78350F", index, fileName);

		try
		{
			var hash = await _hasher.ComputeSha256Async(artifactPath);
			SetStatusT("St_Timestamping", "#78350F", index, fileName);

			var (ts, wasDeferred) = await GetTimestampOrDeferredAsync(hash);

			// Cadena local: se encadena antes de saber si hay red para que el
			// manifiesto offline y el backend compartan el mismo estado.
			var previousChain = _previousLocalChainedHash;
			// Computed before upload, but the running value is only advanced once the upload or
			// manifest write succeeds, so a failed file leaves the chain unchanged.
			var localChain = LocalChainHashService.ComputeNext(previousChain, hash);

			if (!IsOfflineSession)
			{
				try
				{
					SetStatusT("St_Uploading", "#78350F", index, fileName);
					await _api.UploadArtifactAsync(_sessionId!.Value, artifactId, index,
						artifactPath, hash, ts, wasDeferred, false, source, localChain, previousChain);
				}
				catch (Exception ex) when (ConnectivityFailureClassifier.IsConnectivityFailure(ex))
				{
					// When a folder is picked, execution falls through to the offline branch below
					// with IsOfflineSession now true, so this same file is written to the
					// manifest.
					if (!await TransitionToOfflineAsync()) throw;
				}
			}

			if (IsOfflineSession)
			{
				// The file is copied into the workspace, unlike the session video, which is
				// referenced at its recording path.
				var localPath = _offlineManifest!.CopyArtifactIntoWorkspace(artifactId, artifactPath, source);
				_offlineManifest.AddArtifact(new OfflineArtifactEntry
				{
					Id = artifactId,
					Index = index,
					FileName = fileName,
					LocalBlobPath = localPath,
					Hash = hash,
					TimestampUtc = ts.TimestampUtc,
					TokenFingerprint = ts.TokenFingerprint,
					PolicyId = ts.PolicyId,
					TsaUrl = ts.TsaUrl,
					TimestampWasDeferred = wasDeferred,
					IsSessionVideo = false,
					LocalChainedHash = localChain,
					PreviousLocalChainedHash = previousChain,
					RawTokenBase64 = Convert.ToBase64String(ts.RawToken),
					Synced = false,
					SourceCreatedUtc = source?.CreatedUtc,
					SourceModifiedUtc = source?.ModifiedUtc,
					SourceAccessedUtc = source?.AccessedUtc,
					SourcePath = source?.Path,
				});
			}

			_previousLocalChainedHash = localChain;

			var status = IsOfflineSession ? Loc.T("Art_SavedLocally") : Loc.T("Art_Uploaded");
			// Inserted at position 0 so the newest entry shows first.
			Artifacts.Insert(0, new ArtifactEntry(index, fileName, artifactPath, hash, ts.TimestampUtc,
				ts.TokenFingerprint, ts.PolicyId, ts.TsaUrl, ts.RawToken, status, IsOfflineSession));
			OnPropertyChanged(nameof(HasArtifacts));
			SetStatusT("St_ArtifactRegistered", IsOfflineSession ? "#0C4089" : "#1B4332", index);
		}
		catch (Exception ex)
		{
			// Error entries carry an empty hash and DateTime.MinValue and are still counted by
			// later indexes.
			Artifacts.Insert(0, new ArtifactEntry(index, fileName, artifactPath,
				string.Empty, DateTime.MinValue, string.Empty, string.Empty, string.Empty,
				Array.Empty<byte>(), Loc.T("Art_Error", ErrorText.Short(ex.Message))));
			OnPropertyChanged(nameof(HasArtifacts));
			ErrorReporter.Report("add-artifact", ex);
			SetStatusT("St_ArtifactError", "#7F1D1D", fileName, ex.Message);
		}
		finally
		{
			IsBusy = false;
		}
	}

	[RelayCommand(CanExecute = nameof(CanCloseSession))]
	private async Task CloseSession()
	{
		IsBusy = true;
		// Stopping the timer first freezes the displayed duration even if the stop below fails.
		_timer?.Stop();
		SetStatusT("St_StopRecording", "#78350F");

		try
		{
			await _recorder.StopAsync();
			IsRecording = false;

			// The video is registered only if recording was never lost and the file exists with at
			// least one byte, and only once: a close retried after a failure keeps the first one.
			var hasVideo = !_videoLost
				&& _videoPath is not null
				&& File.Exists(_videoPath)
				&& new FileInfo(_videoPath).Length > 0;

			if (hasVideo && !_videoRegistered)
			{
				await RegisterSessionVideoAsync();
				_videoRegistered = true;
			}

			// Offline closes are marked in the manifest and queued in the pending index, and the
			// count is reloaded from that index.
			if (IsOfflineSession)
			{
				_offlineManifest!.MarkClosed(DateTime.UtcNow);
				_pendingSyncIndex.Add(new PendingSyncEntry
				{
					WorkspacePath = _offlineManifest.WorkspacePath,
					CaseName = SelectedCase!.Name,
					SessionId = _sessionId!.Value,
					ClosedUtc = DateTime.UtcNow,
				});
				PendingSyncCount = _pendingSyncIndex.Load().Count;
				SessionClosed = true;
				SetStatusT("St_ClosedOffline", "#0C4089", Artifacts.Count, _offlineManifest.WorkspacePath);
				// With no video, this status replaces the offline-closed message just set.
				if (!hasVideo) SetStatusT("St_ClosedNoVideo", "#7F1D1D", Artifacts.Count);
			}
			else
			{
				SetStatusT("St_Closing", "#78350F");
				// SessionClosed is set only after the server accepts the close, so on failure the
				// command stays enabled and a retry skips the video already registered.
				await _api.CloseSessionAsync(_sessionId!.Value);
				SessionClosed = true;
				SetStatusT(hasVideo ? "St_Closed" : "St_ClosedNoVideo", hasVideo ? "#1B4332" : "#7F1D1D", Artifacts.Count);
			}

			// The tool-info task catches its own errors, so awaiting it here does not throw; a
			// report is written even without video.
			SaveReport(hasVideo, _recorderInfoTask is null ? null : await _recorderInfoTask);
		}
		catch (Exception ex)
		{
			ErrorReporter.Report("close-session", ex);
			SetStatusT("St_CloseFailed", "#7F1D1D", ex.Message);
			// After a failure IsRecording mirrors whether the recorder is still running.
			IsRecording = _recorder.IsRunning;
		}
		finally
		{
			IsBusy = false;
		}
	}

	/// <summary>
	/// Follows the same hash, timestamp, chain, then upload-or-manifest order as AddArtifact, with
	/// IsSessionVideo set and no source metadata; errors propagate to CloseSession.
	/// </summary>
	private async Task RegisterSessionVideoAsync()
	{
		SetStatusT("St_HashVideo", "#78350F");
		var videoHash = await _hasher.ComputeSha256Async(_videoPath!);
		VideoHashDisplay = videoHash;

		SetStatusT("St_TimestampVideo", "#78350F");
		var (ts, wasDeferred) = await GetTimestampOrDeferredAsync(videoHash);

		var videoIndex = Artifacts.Count + 1;
		var videoFileName = Path.GetFileName(_videoPath!);
		var videoArtifactId = Guid.NewGuid();

		var previousChain = _previousLocalChainedHash;
		var localChain = LocalChainHashService.ComputeNext(previousChain, videoHash);

		if (!IsOfflineSession)
		{
			try
			{
				SetStatusT("St_UploadVideo", "#78350F");
				await _api.UploadArtifactAsync(_sessionId!.Value, videoArtifactId, videoIndex,
					_videoPath!, videoHash, ts, wasDeferred, true, null,
					localChain, previousChain);
			}
			catch (Exception ex) when (ConnectivityFailureClassifier.IsConnectivityFailure(ex))
			{
				if (!await TransitionToOfflineAsync()) throw;
			}
		}

		if (IsOfflineSession)
		{
			_offlineManifest!.AddArtifact(new OfflineArtifactEntry
			{
				Id = videoArtifactId,
				Index = videoIndex,
				FileName = videoFileName,
				LocalBlobPath = _videoPath!,
				Hash = videoHash,
				TimestampUtc = ts.TimestampUtc,
				TokenFingerprint = ts.TokenFingerprint,
				PolicyId = ts.PolicyId,
				TsaUrl = ts.TsaUrl,
				TimestampWasDeferred = wasDeferred,
				IsSessionVideo = true,
				LocalChainedHash = localChain,
				PreviousLocalChainedHash = previousChain,
				RawTokenBase64 = Convert.ToBase64String(ts.RawToken),
				Synced = false,
			});
		}

		_previousLocalChainedHash = localChain;

		var videoStatus = IsOfflineSession ? Loc.T("Art_SavedLocallyVideo") : Loc.T("Art_UploadedVideo");
		Artifacts.Insert(0, new ArtifactEntry(videoIndex, videoFileName, _videoPath!,
			videoHash, ts.TimestampUtc, ts.TokenFingerprint, ts.PolicyId, ts.TsaUrl, ts.RawToken, videoStatus, IsOfflineSession));
		OnPropertyChanged(nameof(HasArtifacts));
	}

	/// <summary>
	/// Reads SelectedCase, _sessionId and either the manifest or _videoPath, so it runs only after
	/// a session has started; a failure is reported without undoing the close.
	/// </summary>
	private void SaveReport(bool hasVideo = true, RecorderToolInfo? recorder = null)
	{
		try
		{
			var html = PrintableReportService.BuildHtml(
				SelectedCase!, _sessionId!.Value, ExaminerName.Trim(), _sessionCreatedUtc, DateTime.UtcNow,
				IsOfflineSession, Artifacts, hasVideo, recorder);

			// Offline reports go to the workspace, and online ones sit beside the video in the
			// application base directory.
			var baseDir = IsOfflineSession
				? _offlineManifest!.WorkspacePath
				: Path.GetDirectoryName(_videoPath!)!;

			var reportFile = Path.Combine(baseDir, $"informe_{_sessionId}.html");
			File.WriteAllText(reportFile, html);
			ReportPath = reportFile;
		}
		catch (Exception ex)
		{
			ErrorReporter.Report("report", ex);
			SetStatusT("St_ReportFailed", "#78350F", ex.Message);
		}
	}

	[RelayCommand(CanExecute = nameof(CanOpenReport))]
	private void OpenReport()
	{
		if (ReportPath is null) return;
		// UseShellExecute opens the HTML file with the system's associated application.
		Process.Start(new ProcessStartInfo(ReportPath) { UseShellExecute = true });
	}

	private bool CanOpenReport => ReportPath is not null;

	/// <summary>
	/// Replays every pending entry without a progress callback, then reloads the count; the
	/// auto-synced status appears only if nothing remains queued.
	/// </summary>
	private async Task TrySyncPendingOnStartupAsync()
	{
		var entries = _pendingSyncIndex.Load();
		if (entries.Count == 0) return;

		var syncService = new OfflineSyncService(_api);
		foreach (var entry in entries)
		{
			await syncService.SyncAsync(entry);
		}

		PendingSyncCount = _pendingSyncIndex.Load().Count;
		if (PendingSyncCount == 0)
			SetStatusT("St_AutoSynced", "#1B4332");
	}

	private bool CanSyncPending => PendingSyncCount > 0 && !IsBusy;

	[RelayCommand(CanExecute = nameof(CanSyncPending))]
	private async Task SyncPendingSessions()
	{
		IsBusy = true;
		try
		{
			var entries = _pendingSyncIndex.Load();
			var syncService = new OfflineSyncService(_api);
			var succeeded = 0;
			foreach (var entry in entries)
			{
				SetStatusT("St_Syncing", "#78350F", entry.CaseName);
				// Progress messages come as literal text, so they clear the status key and are not
				// re-translated.
				var result = await syncService.SyncAsync(entry, msg => SetStatus(msg, "#78350F"));
				if (result.Success) succeeded++;
				else SetStatusT("St_SyncFailed", "#7F1D1D", entry.CaseName, result.Error ?? "");
			}

			PendingSyncCount = _pendingSyncIndex.Load().Count;
			// Success is announced only when every entry succeeded and there was at least one;
			// otherwise the last per-entry failure message stays.
			if (succeeded == entries.Count && entries.Count > 0)
				SetStatusT("St_Synced", "#1B4332", succeeded);
		}
		finally
		{
			IsBusy = false;
		}
	}

	private void SetStatus(string text, string color)
	{
		_statusKey = null;
		StatusText = text;
		StatusColor = color;
	}

	/// <summary>
	/// Arguments are shortened before being stored, so a later re-translation uses the same
	/// shortened values.
	/// </summary>
	private void SetStatusT(string key, string color, params object[] args)
	{
		args = ErrorText.ShortArgs(args);
		_statusKey = key;
		_statusArgs = args;
		StatusText = Loc.T(key, args);
		StatusColor = color;
	}

	public string PendingSyncText => Loc.T("Main_SyncPending", PendingSyncCount);

	/// <summary>
	/// The file name uses local time to the second and sits in the application base directory.
	/// </summary>
	private static string BuildVideoOutputPath()
	{
		var baseDir = AppContext.BaseDirectory;
		var sessionName = $"sesion_{DateTime.Now:yyyyMMdd_HHmmss}.mp4";
		return Path.Combine(baseDir, sessionName);
	}
}
