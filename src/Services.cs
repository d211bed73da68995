using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.IO;
using Epic.OnlineServices;
using Platform = Epic.OnlineServices.Platform;
using Epic.OnlineServices.Presence;
using Auth = Epic.OnlineServices.Auth;

using UnityEngine;

namespace Quariro.Services
{
    /// <summary>
    /// Wraps the Epic Online Services platform and the save files under
    /// Application.persistentDataPath. The file and quota methods named Async all run
    /// synchronously: their callback is invoked before the method returns. Paths passed in are
    /// relative and are joined to persistentDataPath with "/".
    /// </summary>
    public class Services
    {
        const bool useFileStreams = false;

        /// <summary>
        /// One instance is reused for every tick. WaitForSecondsRealtime ignores Time.timeScale, so
        /// the platform keeps ticking while the game is paused. 0.06 s gives roughly 16 ticks per
        /// second.
        /// </summary>
        private UnityEngine.WaitForSecondsRealtime m_wait = new UnityEngine.WaitForSecondsRealtime(0.06f);

        #region Enums

        public enum LoadResult
        {
            Fail,
            Success,
            DoesNotExist
        }

        public enum SaveResult
        {
            Fail,
            Success,
            OutOfQuota,
            OutOfStorage,
            SaveSystemNotReady,
            SaveInProcess,
        }

        #endregion

        #region Events

        public event Action SuspendEvent;
        public event Action ResumeEvent;

        public event Action<User> UserSignInEvent;
        public event Action<User> UserSignOutEvent;
        public event Action<User> ActiveUserChangedEvent;
        public event Action ControllerPairingChangedEvent;

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes the platform services.
        /// </summary>
        /// <param name="owner">The MonoBehaviour in which to run all update coroutines.</param>
        /// <param name="onComplete">Callback for initialization success or failure.</param>
        public void Initialize(MonoBehaviour owner, Action onComplete)
        {
            InternalInitialize(owner, onComplete);
        }

        /// <summary>
        /// Returns whether or not the platform has been successfully initialized.
        /// </summary>
        /// <returns>The result of initialization.</returns>
        public bool IsInitialized()
        {
            bool isInitialized = false;
            InternalIsInitialized(ref isInitialized);
            return isInitialized;
        }

        /// <summary>
        /// Checks if the game can be shut down
        /// </summary>
        /// <returns>Success of whether game can be shut down</returns>
        public bool CanQuit()
        {
            bool canQuit = false;
            InternalCanQuit(ref canQuit);
            return canQuit;
        }

        /// <summary>
        /// Shuts down the game cleanly
        /// </summary>
        public void Quit()
        {
            InternalQuit();
        }

        /// <summary>
        /// Checks if the game can change its graphic settings purely by screen resolution
        /// </summary>
        /// <returns></returns>
        public bool CanChangeGraphicsSettings()
        {
            bool canChangeGraphicsSettings = false;
            InternalCanChangeGraphicsSettings(ref canChangeGraphicsSettings);
            return canChangeGraphicsSettings;
        }

        /// <summary>
        /// Gets the number of save slots
        /// </summary>
        /// <returns>Number of save slots</returns>
        public int GetNumberOfSaveSlots()
        {
            // This starting value is always overwritten by InternalGetNumberOfSaveSlots. Change it
            // there.
            int numSlots = 3;
            InternalGetNumberOfSaveSlots(ref numSlots);
            return numSlots;
        }

        /// <summary>
        /// Returns the allowable number of saves per slot.
        /// </summary>
        /// <returns></returns>
        public int GetNumberOfSavesPerSlot()
        {
            // This starting value is always overwritten by InternalGetNumberOfSavesPerSlot. Change
            // it there.
            int numSaves = 100;
            InternalGetNumberOfSavesPerSlot(ref numSaves);
            return numSaves;
        }


        /// <summary>
        /// Returns true if the game supports more than one local player.
        /// </summary>
        public bool SupportsMultipleUsers()
        {
            bool hasMultiuserSupport = false;
            InternalSupportsMultipleUsers(ref hasMultiuserSupport);
            return hasMultiuserSupport;
        }

        /// <summary>
        /// Returns true if the signin process in the game should be handled through a platform modal.
        /// </summary>
        public bool UsesExternalOAuthForSignIn()
        {
            bool usesOAuth = false;
            InternalUsesExternalOAuthForSignIn(ref usesOAuth);
            return usesOAuth;
        }

        /// <summary>
        /// Gets the current active user. May return null if this platform is changing the
        /// active user.
        /// </summary>
        /// <returns>The active user.</returns>
        public User GetActiveUser()
        {
            User activeUser = null;
            InternalGetActiveUser(ref activeUser);
            return activeUser;
        }

        /// <summary>
        /// Gets the launching user, which may be null if there is no launching user.
        /// </summary>
        /// <returns>The user who is currently playing the game.</returns>
        public User GetLaunchUser()
        {
            User newLaunchUser = null;
            InternalGetLaunchUser(ref newLaunchUser);
            return newLaunchUser;
        }

        /// <summary>
        /// Gets a particular user by their local ID.
        /// </summary>
        /// <param name="userID">The user ID to get.</param>
        /// <returns>The user object with the specified ID.</returns>
        public User GetUser(int userID)
        {
            User user = null;
            InternalGetUserByID(userID, ref user);
            return user;
        }

        /// <summary>
        /// Gets all the currently signed in cross platform users.
        /// </summary>
        /// <returns>The list of users.</returns>
        public List<User> GetAllUsers()
        {
            List<User> users = new List<User>();
            InternalGetAllUsers(ref users);
            return users;
        }

        /// <summary>
        /// Gets the user associated with a physical controller.
        /// </summary>
        /// <param name="controllerID">The controller ID from which to deduce the user.</param>
        /// <returns>The user who is paired with a ccontroller (if any).</returns>
        public User GetUserFromControllerID(ulong controllerID)
        {
            User user = null;
            InternalGetUserFromControllerID(controllerID, ref user);
            return user;
        }

        /// <summary>
        /// Returns true if the game should pop up the respective platform user controller binding interface.
        /// </summary>
        /// <returns>True if user-controller binding is required.</returns>
        public bool RequiredControllerUserBinding()
        {
            bool bindingRequired = false;
            InternalRequiredControllerUserBinding(ref bindingRequired);
            return bindingRequired;
        }

        /// <summary>
        /// Returns true if the game should let the user choose a guest or not when using ShowUserSignInModal
        /// </summary>
        /// <returns>True if the option to guest should exist</returns>
        public bool SupportsNonJoystickControllers()
        {
            bool supportsNonJoystickControllers = false;
            InternalSupportsNonJoystickControllers(ref supportsNonJoystickControllers);
            return supportsNonJoystickControllers;
        }

        /// <summary>
        /// Shows a user-signin modal if one is available on the platform.
        /// </summary>
        /// <param name="allowGuests">If true, let the user continue without being signed in.</param>
        /// <param name="onComplete">Callback for completion including whether or not the user has signed in.</param>
        public void ShowUserSignInModal(bool allowGuests, Action<bool, User> onComplete)
        {
            InternalShowUserSignInModal(allowGuests, onComplete);
        }

        /// <summary>
        /// Changes the active user to the one requested.
        /// </summary>
        /// <param name="user">The requested user.</param>
        /// <param name="onSetupComplete">Callback with the result of setting the user's active status.</param>
        public void SetActiveUser(User user, Action<bool> onSetupComplete)
        {
            InternalSetActiveUser(user, onSetupComplete);
        }

        /// <summary>
        /// Gets an achievement. Beware: Ordering may change for achievements based on what platform you are
        /// currently using.
        /// </summary>
        /// <param name="user">The user associated with these achievements.</param>
        /// <param name="achievementID">Unique and max 32 character string identification of these achievements</param>
        /// <param name="onAchievementReceived">Callback for when an Achievement has been retrieved. May return null in
        /// the event of an error.</param>
        public void GetAchievementAsync(User user, string achievementID, Action<Achievement> onAchievementReceived)
        {
            InternalGetAchievementAsync(user, achievementID, onAchievementReceived);
        }

        /// <summary>
        /// Checks the status of the total storage quota (in bytes) for the active user.
        /// </summary>
        /// <param name="onQuotaCheckComplete">Callback containing the number for the storage quota.</param>
        public void GetTotalStorageQuotaInBytes(Action<ulong> onQuotaCheckComplete)
        {
            InternalGetTotalQuotaInBytes(onQuotaCheckComplete);
        }

        /// <summary>
        /// Checks the status of the used storage quota (in bytes) for the active user.
        /// </summary>
        /// <param name="onQuotaCheckComplete">Callback containing the number for the storage quota.</param>
        public void GetUsedStorageQuotaInBytes(Action<ulong> onQuotaCheckComplete)
        {
            InternalGetUsedQuotaInBytes(onQuotaCheckComplete);
        }

        /// <summary>
        /// Checks the status of the remaining storage quota (in bytes) for the active user.
        /// </summary>
        /// <param name="onQuotaCheckComplete">Callback containing the number for the storage quota.</param>
        public void GetRemainingStorageQuotaInBytes(Action<ulong> onQuotaCheckComplete)
        {
            InternalGetRemainingQuotaInBytes(onQuotaCheckComplete);
        }

        /// <summary>
        /// Checks to see if a file exists.
        /// </summary>
        /// <param name="path"> The path to the file to check to see if it exists.</param>
        /// <param name="onExistsCheckComplete">Callback containing result of the existing check.</param>
        public void FileExistsAsync(string path, Action<bool> onExistsCheckComplete)
        {
            InternalFileExistsAsync(path, onExistsCheckComplete);
        }

        /// <summary>
        /// Checks to see if a directory exists.
        /// </summary>
        /// <param name="path"> The path to the directory to check to see if it exists.</param>
        /// <param name="onExistsCheckComplete">Callback containing result of the existing check.</param>
        public void DirectoryExistsAsync(string path, Action<bool> onExistsCheckComplete)
        {
            InternalDirectoryExistsAsync(path, onExistsCheckComplete);
        }

        /// <summary>
        /// Checks all files in a folder to see if they exist
        /// </summary>
        /// <param name="path">The path to the directory to check all the files in.</param>
        /// <param name="onGetDirectoriesComplete">Callback containing result of the file names.</param>
        public void GetDirectories(string path, Action<string[]> onGetDirectoriesComplete)
        {
            InternalGetDirectories(path, onGetDirectoriesComplete);
        }

        /// <summary>
        /// Checks all files in a folder to see if they exist
        /// </summary>
        /// <param name="path">The path to the directory to check all the files in.</param>
        /// <param name="onGetFilesComplete">Callback containing result of the file names.</param>
        public void GetFiles(string path, Action<string[]> onGetFilesComplete)
        {
            InternalGetFiles(path, onGetFilesComplete);
        }

        /// <summary>
        /// Loads a file.
        /// </summary>
        /// <param name="path">The path to the file to load.</param>
        /// <param name="onLoadComplete">Callback containing the return of the information from the file. May return error data in the event of an error.</param>
        public void LoadFileAsync(string path, Action<LoadResult, string> onLoadComplete)
        {
            InternalLoadFileAsync(path, onLoadComplete);
        }

        /// <summary>
        /// Saves a file.
        /// </summary>
        /// <param name="path">The path at which to save the data.</param>
        /// <param name="contents">The type of Save to be performed.</param>
        /// <param name="onSaveComplete">Callback to be called upon completion of the save.</param>
        public void SaveFileAsync(string path, string contents, Action<SaveResult> onSaveComplete)
        {
            InternalSaveFileAsync(path, contents, onSaveComplete);
        }

        /// <summary>
        /// Saves a file.
        /// </summary>
        /// <param name="path">The path at which to save the data.</param>
        /// <param name="contents">The type of Save to be performed.</param>
        /// <param name="onSaveComplete">Callback to be called upon completion of the save.</param>
        public void SaveFileAsync(string path, byte[] contents, Action<SaveResult> onSaveComplete)
        {
            InternalSaveFileAsync(path, contents, onSaveComplete);
        }

        /// <summary>
        /// Saves a file.
        /// </summary>
        /// <param name="paths">The path at which to save the data.</param>
        /// <param name="contents">The type of Save to be performed.</param>
        /// <param name="onSaveComplete">Callback to be called upon completion of the save.</param>
        public void SaveFilesAsync(string[] paths, string[] contents, Action<SaveResult> onSaveComplete)
        {
            InternalSaveFilesAsync(paths, contents, onSaveComplete);
        }

        /// <summary>
        /// Saves a file.
        /// </summary>
        /// <param name="paths">The path at which to save the data.</param>
        /// <param name="contents">The type of Save to be performed.</param>
        /// <param name="onSaveComplete">Callback to be called upon completion of the save.</param>
        public void SaveFilesAsync(string[] paths, byte[][] contents, Action<SaveResult> onSaveComplete)
        {
            InternalSaveFilesAsync(paths, contents, onSaveComplete);
        }

        /// <summary>
        /// Deletes a file associated with a save slot.
        /// </summary>
        /// <param name="path">The path to delete.</param>
        /// <param name="onDeleteComplete">Callback to be called upon completion of the delete.</param>
        public void DeleteFileAsync(string path, Action<bool> onDeleteComplete)
        {
            InternalDeleteFileAsync(path, onDeleteComplete);
        }

        /// <summary>
        /// Deletes multiple files associated with a save slot.
        /// </summary>
        /// <param name="paths">Paths to delete.</param>
        /// <param name="onDeleteComplete">Callback to be called upon completion of the delete.</param>
        public void DeleteFilesAsync(string[] paths, Action<bool> onDeleteComplete)
        {
            InternalDeleteFilesAsync(paths, onDeleteComplete);
        }

        /// <summary>
        /// Deletes a folder associated with the game (on all platforms).
        /// </summary>
        /// <param name="path">The path to delete.</param>
        /// <param name="onDeleteComplete">Callback to be called upon completion of the delete.</param>
        public void DeleteDirectoryAsync(string path, Action<bool> onDeleteComplete)
        {
            InternalDeleteDirectoryAsync(path, onDeleteComplete);
        }

        #endregion

		/// <summary>
		/// static readonly rather than const because Application.version is only known at run time.
		/// It is read once, when the type is first initialized.
		/// </summary>
		private static readonly string EPIC_PRODUCTVERSION = Application.version;
		
		// The following values are used for the Epic Online Services initalize call.
		const string EPIC_PRODUCTNAME = "Ooblets";
		const string EPIC_PRODUCTID = "<product-id>";
		const string EPIC_CLIENTID = "<client-id>";
		const string EPIC_CLIENTSECRET = "<client-secret>";
		/// <summary>
		/// The launcher passes these as "-NAME=value" arguments. InternalShowUserSignInModal reads
		/// the text after the '='.
		/// </summary>
		const string EPIC_ARGS_AUTHPASSWORD = "-AUTH_PASSWORD=";
		const string EPIC_ARGS_AUTHTYPE = "-AUTH_TYPE=";
		const string EPIC_ARGS_AUTHTYPEVALUE = "exchangecode";
		const float EPIC_TICKRATE = 0.1f;

		/// <summary>
		/// Null before Initialize and again after InternalQuit. IsInitialized and the tick loop
		/// both test this field.
		/// </summary>
		private Platform.PlatformInterface m_platform;
		/// <summary>
		/// Set only by the login callback. It stays null until a login completes and is reset to
		/// null when a login fails.
		/// </summary>
		private User m_user;

		/// <summary>
		/// Performs polling update logic appropriate for Epic Online Services.
		/// </summary>
		/// <returns></returns>
		private IEnumerator InternalUpdate()
		{
			// The loop ends by itself once InternalQuit sets m_platform to null. Unity also stops
			// it if the owner is destroyed or disabled, and after that no SDK callbacks are
			// delivered.
			while (null != m_platform)
			{
				// The SDK only invokes its callbacks from inside Tick, so the login callback runs
				// here on the main thread.
				m_platform.Tick();

				yield return m_wait;
			}
		}

		/// <summary>
		/// Every call, including evaluation of its arguments, is removed unless SERVICES_LOGGING is
		/// defined.
		/// </summary>
		[Conditional(SERVICES_LOGGING_DEFINE)]
		public static void Log(string message, UnityEngine.Object context)
		{
			UnityEngine.Debug.Log(message, context);
		}
		
		private static long GetDirectorySize(string path)
		{
			// path is taken as relative to persistentDataPath.
			path = Application.persistentDataPath + "/" + path;
			return GetDirectorySize(new DirectoryInfo(path));
		}

		/// <summary>
		/// Sums file lengths in bytes recursively. For example, two files of 100 and 300 bytes plus
		/// a subfolder holding 50 bytes gives 450. A missing folder throws
		/// DirectoryNotFoundException.
		/// </summary>
		private static long GetDirectorySize(DirectoryInfo directoryInfo)
		{
			long size = 0;
			// Add file sizes.
			FileInfo[] fis = directoryInfo.GetFiles();
			foreach (FileInfo fi in fis)
			{
				size += fi.Length;
			}
			// Add subdirectory sizes.
			DirectoryInfo[] dis = directoryInfo.GetDirectories();
			foreach (DirectoryInfo di in dis)
			{
				size += GetDirectorySize(di);
			}
			return size;
		}
		
		/// <summary>
		/// Internal implementation version of Initialize.
		/// </summary>
		/// <param name="owner">The MonoBehaviour in which to run all update coroutines.</param>
		/// <param name="onComplete">Callback for initialization success or failure.</param>
		/// <remarks>See <see cref="Initialize"/>.</remarks>
		private void InternalInitialize(MonoBehaviour owner, Action onComplete)
		{
			UnityEngine.Debug.Log("Initializing Epic Platform");
			Platform.InitializeOptions initOpts = new Platform.InitializeOptions();
			initOpts.ProductName = EPIC_PRODUCTNAME;
			initOpts.ProductVersion = EPIC_PRODUCTVERSION;

			Platform.ClientCredentials credentials = new Platform.ClientCredentials()
			{
				ClientId = EPIC_CLIENTID,
				ClientSecret = EPIC_CLIENTSECRET
			};

			Platform.Options platformOpts = new Platform.Options()
			{
				DeploymentId = "<deployment-id>",
				SandboxId = "<sandbox-id>",
				TickBudgetInMilliseconds = 1,
				ProductId = EPIC_PRODUCTID,
				ClientCredentials = credentials
			};

			// The SDK can be initialized only once per process. A repeat call reports
			// AlreadyConfigured, and creating the platform can still go ahead.
			Result result = Platform.PlatformInterface.Initialize(initOpts);
			if (result != Result.Success && result != Result.AlreadyConfigured)
			{
				// Failure is signalled only by this exception. onComplete is invoked on the
				// success path and nowhere else.
				throw new ApplicationException("Epic Online Services did not initialize correctly.");
			}

			m_platform = Platform.PlatformInterface.Create(platformOpts);
			if (null == m_platform)
			{
				throw new ApplicationException("Epic Online Services Platform could not be created.");
			}

			// Any result other than NoChange makes the game quit here, and onComplete is never
			// called.
			result = m_platform.CheckForLauncherAndRestart();
			if (result != Result.NoChange)
			{
				InternalQuit();
				return;
			}

			// Ticking starts only after every check has passed. The owner must stay active, or
			// ticks and SDK callbacks stop.
			owner.StartCoroutine(InternalUpdate());

			// Invoked synchronously and carries no result. Errors arrive as exceptions instead.
			onComplete();
		}
		
		public const string SERVICES_LOGGING_DEFINE = "SERVICES_LOGGING";
		
		/// <summary>
		/// Public method for logging that is specially marked as having a condition based on our conditional compilation
		/// define. if this define is not present, the statement will be completely removed, including everything
		/// collected for the argument on the caller's end. this can lead to some significant performance improvements
		/// if you're being particular about calling log.
		/// </summary>
		/// <param name="message">An object that you'd like to log to the pertinent systems.</param>
		[Conditional(SERVICES_LOGGING_DEFINE)]
		public static void Log(object message)
		{
			UnityEngine.Debug.Log(message.ToString());
		}

		/// <summary>
		/// Internal implementation version of IsInitialized.
		/// </summary>
		/// <param name="isInitialized">The result of initialization.</param>
		/// <remarks>See <see cref="IsInitialized"/>.</remarks>
		private void InternalIsInitialized(ref bool isInitialized)
		{
			// Counts as initialized from Create until InternalQuit releases the platform.
			isInitialized = null != m_platform;
		}

		/// <summary>
		/// Internal implementation version of CanQuit.
		/// </summary>
		/// <param name="canQuit">True if quit succeeded, false otherwise.</param>
		/// <remarks>See <see cref="CanQuit"/>.</remarks>
		private void InternalCanQuit(ref bool canQuit)
		{
			canQuit = true;
		}

		/// <summary>
		/// Internal implementation version of Quit.
		/// </summary>
		/// <remarks>See <see cref="Quit"/>.</remarks>
		private void InternalQuit()
		{
			// The instance is released before the SDK is shut down. After Shutdown the SDK cannot
			// be initialized again in this process.
			// A second Quit, or one after the launcher-restart path, finds it already released.
			if (null != m_platform)
			{
				m_platform.Release();

				Platform.PlatformInterface.Shutdown();
				// Clearing the field also ends the InternalUpdate loop at its next resume.
				m_platform = null;
			}

			// Application.Quit has no effect in the Unity editor.
			Application.Quit();
		}
		
		/// <summary>
		/// Internal implementation version of CanChangeGraphicsSettings.
		/// </summary>
		/// <param name="canChange">True if the game can change resolutions, false otherwise.</param>
		/// <remarks>See <see cref="CanChangeGraphicsSettings"/>.</remarks>
		private void InternalCanChangeGraphicsSettings(ref bool canChange)
		{
			canChange = true;
		}

		private void InternalGetNumberOfSaveSlots(ref int numSlots)
		{
			numSlots = 3;
		}

		/// <summary>
		/// Internal implementation of GetNumberOfSavesPerSlot.
		/// </summary>
		/// <param name="numSaves"></param>
		/// <remarks>See <see cref="GetNumberOfSavesPerSlot"/>.</remarks>
		private void InternalGetNumberOfSavesPerSlot(ref int numSaves)
		{
			numSaves = 100;
		}

		/// <summary>
		/// Internal implementation version of SupportsMultipleUsers.
		/// </summary>
		/// <param name="hasMultiuserSupport">True if the game supports more than one local player, false otherwise.</param>
		/// <remarks>See <see cref="SupportsMultipleUsers"/>.</remarks>
		private void InternalSupportsMultipleUsers(ref bool hasMultiuserSupport)
		{
			hasMultiuserSupport = false;
		}

		/// <summary>
		/// Internal implementation version of UsesExternalOAuthForSignIn.
		/// </summary>
		/// <param name="usesOAuth">True if the signin process in the game should be handled through a platform modal, false otherwise.</param>
		/// <remarks>See <see cref="UsesExternalOAuthForSignIn"/>.</remarks>
		private void InternalUsesExternalOAuthForSignIn(ref bool usesOAuth)
		{
			usesOAuth = true;
		}

		/// <summary>
		/// Internal implementation version of GetActiveUser.
		/// </summary>
		/// <param name="user">The current active user. May return null if this platform is changing the
		/// active user.</param>
		/// <remarks>See <see cref="GetActiveUser"/>.</remarks>
		private void InternalGetActiveUser(ref User user)
		{
			user = m_user;
		}

		/// <summary>
		/// Internal implementation version of GetLaunchUser.
		/// </summary>
		/// <param name="user">The user who is currently playing the game.</param>
		/// <remarks>See <see cref="GetLaunchUser"/>.</remarks>
		private void InternalGetLaunchUser(ref User user)
		{
			user = null;
		}

		/// <summary>
		/// Internal implementation version of GetUser.
		/// </summary>
		/// <param name="userID">The user ID to get.</param>
		/// <param name="user">The user object with the specified ID.</param>
		/// <remarks>See <see cref="GetUser(int)"/>.</remarks>
		private void InternalGetUserByID(int userID, ref User user)
		{
			user = null;

			// Every User reports local ID 0, so only userID 0 returns a user, and only after a
			// successful login.
			if (m_user != null && userID == m_user.GetLocalID())
			{
				user = m_user;
			}
		}

		/// <summary>
		/// Internal implementation version of GetAllUsers.
		/// </summary>
		/// <param name="users">The users who have been signed in.</param>
		/// <remarks>See <see cref="GetAllUsers"/>.</remarks>
		private void InternalGetAllUsers(ref List<User> users)
		{
			users.Clear();
			// m_user is added even when it is null. The list therefore always holds exactly one
			// entry, which may be null.
			users.Add(m_user);
		}

		/// <summary>
		/// Internal implementation version of ShowUserSignInModal.
		/// </summary>
		/// <param name="allowGuests">If true, let the user continue without being signed in.</param>
		/// <param name="onComplete">Callback for completion including whether or not the user has signed in.</param>
		/// <remarks>See <see cref="ShowUserSignInModal"/>.</remarks>
		private void InternalShowUserSignInModal(bool allowGuests, Action<bool, User> onComplete)
		{
			// Index 0 is the executable path. All arguments are scanned, and a later matching
			// argument overrides an earlier one.
			string[] cmdArgs = System.Environment.GetCommandLineArgs();
			string authPassword = string.Empty;
			string authType = string.Empty;

			for (int i = 0; i < cmdArgs.Length; ++i)
			{
				if (cmdArgs[i].StartsWith(EPIC_ARGS_AUTHTYPE))
				{
					// Takes the text between the first and second '='. For example,
					// "-AUTH_TYPE=exchangecode" yields "exchangecode".
					authType = cmdArgs[i].Split('=')[1];
				}

				if (cmdArgs[i].StartsWith(EPIC_ARGS_AUTHPASSWORD))
				{
					authPassword = cmdArgs[i].Split('=')[1];
				}
			}

			// Only the auth type has to match exactly. A matching type with an empty password
			// still goes on to the login request.
			if ((string.IsNullOrEmpty(authPassword) && string.IsNullOrEmpty(authType)) ||
				authType != EPIC_ARGS_AUTHTYPEVALUE)
			{
				// Thrown synchronously, so onComplete is not called and allowGuests has no effect
				// on this path.
				throw new ArgumentException("Expected auth type of exchangecode, received " + authType + ".");
			}

			Auth.AuthInterface auth = m_platform.GetAuthInterface();
			if (auth == null)
			{
				throw new Exception("Failed to get auth interface");
			}

			// The exchange code is a token handed over by the launcher on the command line.
			Auth.Credentials credentials = new Auth.Credentials()
			{
				Type = Auth.LoginCredentialType.ExchangeCode,
				Token = authPassword
			};

			Auth.LoginOptions loginOptions = new Auth.LoginOptions();
			loginOptions.Credentials = credentials;
			loginOptions.ScopeFlags = Auth.AuthScopeFlags.BasicProfile;

			// Only the credential type is logged, never the token.
			UnityEngine.Debug.Log(string.Format("Logging in with credentials: type: {0}", credentials.Type));

			// The callback fires during a later m_platform.Tick. InternalUpdate must already be
			// running, or onComplete is never called.
			auth.Login(loginOptions, null, callbackInfo =>
			{
				UnityEngine.Debug.Log("Received login code of " + callbackInfo.ResultCode);

				if (callbackInfo.ResultCode == Result.Success)
				{
					// The new User wraps the account ID returned by the login.
					m_user = new User(callbackInfo.LocalUserId);	
				}
				else
				{
					// A failed login drops any user from an earlier login.
					m_user = null;
				}
				
				onComplete(callbackInfo.ResultCode == Result.Success, m_user);
			});
		}

		/// <summary>
		/// Internal implementation version of GetUserFromControllerID.
		/// </summary>
		/// <param name="controllerID">The controller ID from which to deduce the user.</param>
		/// <param name="user">The user associated with the controller.</param>
		/// <remarks>See <see cref="GetUserFromControllerID"/>.</remarks>
		private void InternalGetUserFromControllerID(ulong controllerID, ref User user)
		{
			// controllerID is ignored. Every controller maps to the current user, which may be
			// null.
			user = m_user;
		}

		/// <summary>
		/// Internal implementation version of RequiredControllerUserBinding.
		/// </summary>
		/// <param name="bindingRequired">True if the game should pop up the respective platform user
		/// controller binding interface, false otherwise.</param>
		/// <remarks>See <see cref="RequiredControllerUserBinding"/>.</remarks>
		private void InternalRequiredControllerUserBinding(ref bool bindingRequired)
		{
			bindingRequired = false;
		}

		/// <summary>
		/// Internal implementation version of SupportsNonJoystickControllers.
		/// </summary>
		/// <param name="supportsNonJoystickControllers">True if the game should let the user choose a
		/// guest or not when using ShowUserSignInModal, false otherwise.</param>
		/// <remarks>See <see cref="SupportsNonJoystickControllers"/>.</remarks>
		private void InternalSupportsNonJoystickControllers(ref bool supportsNonJoystickControllers)
		{
			supportsNonJoystickControllers = true;
		}

		/// <summary>
		/// Internal implementation version of SetActiveUser.
		/// </summary>
		/// <param name="user">The requested user.</param>
		/// <param name="onSetupComplete">Callback with the result of setting the user's active status.</param>
		/// <remarks>See <see cref="SetActiveUser"/>.</remarks>
		private void InternalSetActiveUser(User user, Action<bool> onSetupComplete)
		{
			// Guests return 0 for their ID.
			if (user.GetLocalID() == 0)
			{
				// Every User reports local ID 0, so any non-null user gets true here. A null user
				// throws NullReferenceException. m_user is not changed either way.
				onSetupComplete(true);
				return;
			}
			
			// Reached only for a nonzero local ID.
			onSetupComplete(false);
		}

		/// <summary>
		/// Internal implementation of GetAchievementAsync.
		/// </summary>
		/// <param name="user">The user associated with the achievement.</param>
		/// <param name="achievementID">The identifier of the achievement.</param>
		/// <param name="onAchievmentReceived">Callback for when an Achievement has been retrieved.</param>
		/// <remarks>See <see cref="GetAchievementAsync"/>.</remarks>
		private void InternalGetAchievementAsync(User user, string achievementID, Action<Achievement> onAchievmentReceived)
		{
			// Every user and achievement ID receive the same shared instance, and its GetUser
			// returns null.
			onAchievmentReceived(Achievement.DefaultAchievement);
		}

		/// <summary>
		/// Internal implementation version of GetTotalStorageQuotaInBytes.
		/// </summary>
		/// <param name="onQuotaCheckComplete">Callback for storage quota.</param>
		/// <remarks>See <see cref="GetTotalStorageQuotaInBytes"/>.</remarks>
		private void InternalGetTotalQuotaInBytes(Action<ulong> onQuotaCheckComplete)
		{
			// The drive is matched by the root of persistentDataPath. For example, "C:\..." has
			// root "C:\" and matches the drive named "C:\". On Unix-like systems the root is "/",
			// which matches the root filesystem.
			DriveInfo[] allDrives = DriveInfo.GetDrives();

			foreach (DriveInfo d in allDrives)
			{
				if (d.Name == Path.GetPathRoot(Path.GetFullPath(Application.persistentDataPath)))
				{
					onQuotaCheckComplete((ulong) d.TotalSize);
					return;
				}
			}

			// 0 when no drive matches.
			onQuotaCheckComplete(0);
		}

		/// <summary>
		/// Internal implementation version of GetUsedStorageQuotaInBytes.
		/// </summary>
		/// <param name="onQuotaCheckComplete">Callback for storage quota.</param>
		/// <remarks>See <see cref="GetUsedStorageQuotaInBytes"/>.</remarks>
		private void InternalGetUsedQuotaInBytes(Action<ulong> onQuotaCheckComplete)
		{
			// Exceptions from the directory walk propagate to the caller, and the callback is not
			// invoked.
			onQuotaCheckComplete((ulong) GetDirectorySize(string.Empty));
		}

		/// <summary>
		/// Internal implementation version of GetRemainingStorageQuotaInBytes.
		/// </summary>
		/// <param name="onQuotaCheckComplete">Callback for storage quota.</param>
		/// <remarks>See <see cref="GetRemainingStorageQuotaInBytes"/>.</remarks>
		private void InternalGetRemainingQuotaInBytes(Action<ulong> onQuotaCheckComplete)
		{
			// Same lookup as InternalGetTotalQuotaInBytes, reporting the drive's free space.
			DriveInfo[] allDrives = DriveInfo.GetDrives();

			foreach (DriveInfo d in allDrives)
			{
				if (d.Name == Path.GetPathRoot(Path.GetFullPath(Application.persistentDataPath)))
				{
					onQuotaCheckComplete((ulong) d.AvailableFreeSpace);
					return;
				}
			}

			onQuotaCheckComplete(0);
		}

		/// <summary>
		/// Internal implementation version of FileExistsAsync.
		/// </summary>
		/// <param name="path">the file path to check to see if it exists.</param>
		/// <param name="onExistsCheckComplete">callback based on the results of the file display check.</param>
		/// <remarks>See <see cref="FileExistsAsync"/>.</remarks>
		private void InternalFileExistsAsync(string path, Action<bool> onExistsCheckComplete)
		{
			// Build the full path.
			path = Application.persistentDataPath + "/" + path;

			// File.Exists returns false rather than throwing for a directory, a malformed path or
			// a denied path.
			onExistsCheckComplete(File.Exists(path));
		}

		/// <summary>
		/// Internal implementation version of DirectoryExistsAsync.
		/// </summary>
		/// <param name="path">the directory path to check to see if it exists.</param>
		/// <param name="onExistsCheckComplete">callback based on the results of the directory display check.</param>
		/// <remarks>See <see cref="DirectoryExistsAsync"/>.</remarks>
		private void InternalDirectoryExistsAsync(string path, Action<bool> onExistsCheckComplete)
		{
			// Build the full path.
			path = Application.persistentDataPath + "/" + path;

			// Directory.Exists returns false rather than throwing for a file or an inaccessible
			// path.
			onExistsCheckComplete(Directory.Exists(path));
		}

		/// <summary>
		/// Internal Implementation of GetDirectories
		/// </summary>
		/// <param name="path">the path to check what directories are in it</param>
		/// <param name="onGetDirectoriesComplete">callback based on the results of the directories display check.</param>
		/// <remarks>See <see cref="GetDirectories"/>.</remarks>
		private void InternalGetDirectories(string path, Action<string[]> onGetDirectoriesComplete)
		{
			// Build the full path.
			path = Application.persistentDataPath + "/" + path;
			
			if (Directory.Exists(path))
			{
				// Returns full paths of direct subfolders only. The loop below turns them into
				// paths relative to persistentDataPath.
				string[] directories = Directory.GetDirectories(path);
				for (int i = 0; i < directories.Length; i++)
				{
					// Ensure everything is consistent with forward slashes only and no drive info or leading slash
					directories[i] = directories[i].Replace("\\", "/");
					// Slashes are normalized first so that the prefix can match. For example, with
					// persistentDataPath "C:/Data" and path "saves", "C:/Data/saves\slot1" becomes
					// "C:/Data/saves/slot1", then "/saves/slot1", then "saves/slot1".
					directories[i] = directories[i].Replace(Application.persistentDataPath, "");
					if (directories[i].StartsWith("/"))
					{
						directories[i] = directories[i].Substring(1);
					}
				}
				onGetDirectoriesComplete(directories);
			}
			else
			{
				// A missing folder yields an empty array, never null or an exception.
				onGetDirectoriesComplete(new string[0]);
			}
		}

		/// <summary>
		/// Internal Implementation of GetFiles
		/// </summary>
		/// <param name="path">the path to check what files are in it</param>
		/// <param name="onGetFilesComplete">callback based on the results of the files display check.</param>
		/// <remarks>See <see cref="GetFiles"/>.</remarks>
		private void InternalGetFiles(string path, Action<string[]> onGetFilesComplete)
		{
			// Build the full path.
			path = Application.persistentDataPath + "/" + path;
			
			if (Directory.Exists(path))
			{
				// Top-level files only. Subfolders are not searched.
				string[] files = Directory.GetFiles(path);
				for (int i = 0; i < files.Length; i++)
				{
					// Ensure everything is consistent with forward slashes only and no drive info or leading slash
					files[i] = files[i].Replace("\\", "/");
					files[i] = files[i].Replace(Application.persistentDataPath, "");
					if (files[i].StartsWith("/"))
					{
						files[i] = files[i].Substring(1);
					}
				}
				onGetFilesComplete(files);
			}
			else
            {
				onGetFilesComplete(new string[0]);
			}
		}

		/// <summary>
		/// Internal implementation version of LoadFileAsync.
		/// </summary>
		/// <param name="path">The path to the file to load.</param>
		/// <param name="onLoadComplete">Callback containing the return of the information from the file. May return error data in the event
		/// of an error.</param>
		/// <remarks>See <see cref="LoadFileAsync"/>.</remarks>
		private void InternalLoadFileAsync(string path, Action<LoadResult, string> onLoadComplete)
		{
			// The existence check completes before this call returns. Inside the lambda, path is
			// still relative, because the check prefixed its own copy of the argument.
			InternalFileExistsAsync(path, (success) => 
			{
				if (success)
				{
					// Build the full path.
					path = Application.persistentDataPath + "/" + path;
	
					// On a read error the callback receives Fail with an empty string.
					string result = string.Empty;
					try
					{
						result = File.ReadAllText(path);
	                }
					catch (Exception e)
					{
						UnityEngine.Debug.Log(e);
						onLoadComplete(LoadResult.Fail, result);
						return;
					}
					onLoadComplete(LoadResult.Success, result);
					return;
				}
				// A missing file gives DoesNotExist with an empty string. A file removed between
				// the check and the read gives Fail instead.
				onLoadComplete(LoadResult.DoesNotExist, "");
			});
		}

		/// <summary>
		/// Internal implementation version of SaveFileAsync.
		/// </summary>
		/// <param name="path">The path at which to save the data.</param>
		/// <param name="contents">The type of Save to be performed.</param>
		/// <param name="onSaveComplete">Callback to be called upon completion of the save.</param>
		/// <remarks>See <see cref="SaveFileAsync"/>.</remarks>
		private void InternalSaveFileAsync(string path, string contents, Action<SaveResult> onSaveComplete)
		{
			// Build the full path.
			path = Application.persistentDataPath + "/" + path;

			try
			{
				// CreateDirectory creates every missing level of the parent path.
				if (!Directory.Exists(Path.GetDirectoryName(path)))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(path));
				}
				// Overwrites any existing file in place.
				File.WriteAllText(path, contents);
			}
			catch (Exception)
            {
				// Only Fail and Success are ever reported by this class. The other SaveResult
				// values are never produced here.
				onSaveComplete(SaveResult.Fail);
				return;
			}
			onSaveComplete(SaveResult.Success);
		}

		/// <summary>
		/// Internal implementation version of SaveFileAsync.
		/// </summary>
		/// <param name="path">The path at which to save the data.</param>
		/// <param name="contents">The type of Save to be performed.</param>
		/// <param name="onSaveComplete">Callback to be called upon completion of the save.</param>
		/// <remarks>See <see cref="SaveFileAsync"/>.</remarks>
		private void InternalSaveFileAsync(string path, byte[] contents, Action<SaveResult> onSaveComplete)
		{
			// Logs an error on every byte save, then continues with the write.
			UnityEngine.Debug.LogError("why is ooblets writing bytes?");
			// Build the full path.
			path = Application.persistentDataPath + "/" + path;

			try
			{
				if (!Directory.Exists(Path.GetDirectoryName(path)))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(path));
				}
				File.WriteAllBytes(path, contents);
			}
			catch (Exception)
            {
				onSaveComplete(SaveResult.Fail);
				return;
			}
			onSaveComplete(SaveResult.Success);
		}
		
		/// <summary>
		/// Internal implementation version of SaveFilesAsync.
		/// </summary>
		/// <param name="paths">The paths at which to save the data.</param>
		/// <param name="contents">The types of saves to perform.</param>
		/// <param name="onSaveComplete">Callback to be called upon completion of the save.</param>
		/// <remarks>See <see cref="SaveFilesAsync"/>.</remarks>
		private void InternalSaveFilesAsync(string[] paths, string[] contents, Action<SaveResult> onSaveComplete)
		{
			// Files are written in order and writing stops at the first failure. Earlier files
			// stay written and later ones are not attempted. If contents is shorter than paths, the
			// missing index throws inside the try and is reported as Fail. A null paths array
			// throws outside the try.
			for (int i = 0; i < paths.Length; i++)
			{
				// Build the full path.
				string fullPath = Application.persistentDataPath + "/" + paths[i];

				try
				{
					if (!Directory.Exists(Path.GetDirectoryName(fullPath)))
					{
						Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
					}
					File.WriteAllText(fullPath, contents[i]);
	            }
	            catch (Exception)
				{
					onSaveComplete(SaveResult.Fail);
					return;
				}
			}
			onSaveComplete(SaveResult.Success);
		}

		/// <summary>
		/// Internal implementation version of SaveFilesAsync.
		/// </summary>
		/// <param name="paths">The paths at which to save the data.</param>
		/// <param name="contents">The types of saves to perform.</param>
		/// <param name="onSaveComplete">Callback to be called upon completion of the save.</param>
		/// <remarks>See <see cref="SaveFilesAsync"/>.</remarks>
		private void InternalSaveFilesAsync(string[] paths, byte[][] contents, Action<SaveResult> onSaveComplete)
		{
			UnityEngine.Debug.LogError("why is ooblets writing bytes");
			// Same ordering and failure rules as the string overload.
			for (int i = 0; i < paths.Length; i++)
			{
				// Build the full path.
				string fullPath = Application.persistentDataPath + "/" + paths[i];

				try
				{
					if (!Directory.Exists(Path.GetDirectoryName(fullPath)))
					{
						Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
					}
					File.WriteAllBytes(fullPath, contents[i]);
	            }
	            catch (Exception)
				{
					onSaveComplete(SaveResult.Fail);
					return;
				}
			}
			onSaveComplete(SaveResult.Success);
		}

		/// <summary>
		/// Internal implementation version of DeleteFileAsync.
		/// </summary>
		/// <param name="path">The path to delete.</param>
		/// <param name="onDeleteComplete">Callback to be called upon completion of the delete.</param>
		/// <remarks>See <see cref="DeleteFileAsync"/>.</remarks>
		private void InternalDeleteFileAsync(string path, Action<bool> onDeleteComplete)
		{
			// Build the full path.
			path = Application.persistentDataPath + "/" + path;

			try
			{
				// File.Delete does not throw for a missing file, so deleting one reports true. A
				// missing parent folder throws and reports false.
				File.Delete(path);
            }
            catch (Exception)
            {
				onDeleteComplete(false);
				return;
			}

			onDeleteComplete(true);
		}

		/// <summary>
		/// Internal implementation version of DeleteFilesAsync.
		/// </summary>
		/// <param name="paths">The paths to delete.</param>
		/// <param name="onDeleteComplete">Callback to be called upon completion of the delete.</param>
		/// <remarks>See <see cref="DeleteFilesAsync"/>.</remarks>
		private void InternalDeleteFilesAsync(string[] paths, Action<bool> onDeleteComplete)
		{
			// Each delete's callback runs before InternalDeleteFileAsync returns, so success is
			// final once the loop ends. Every path is attempted even after a failure, and an empty
			// array reports true.
			bool success = true;
			foreach(string path in paths)
			{
				InternalDeleteFileAsync(path, (result) =>
				{
					if (result == false)
					{
							success = false;
					}
				});
			}
			onDeleteComplete(success);
		}

		/// <summary>
		/// Internal implementation of DeleteDirectoryAsync
		/// </summary>
		/// <param name="path">The path for the directory to delete the files in, should be a shared directory, not privileged one.</param>
		/// <param name="onDeleteComplete">Callback for when completion is confirmed.</param>
		/// <remarks>See <see cref="DeleteDirectoryAsync"/>.</remarks>
		private void InternalDeleteDirectoryAsync(string path, Action<bool> onDeleteComplete)
		{
			// Build the full path.
			path = Application.persistentDataPath + "/" + path;

			try
            {
				// Deletes all contents recursively. A missing folder throws and reports false. An
				// empty path resolves to persistentDataPath itself and deletes the whole data
				// folder.
				Directory.Delete(path, true);
            }
            catch (Exception)
            {
				onDeleteComplete(false);
				return;
            }

			onDeleteComplete(true);
		}
    }
}
