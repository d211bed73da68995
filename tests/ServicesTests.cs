using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// The stand-ins' statics (the data folder, the SDK's state, the console) are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quariro.Services.Tests
{
	/// <summary>
	/// Each test joins Services as the example does: its own data folder, an owner and Initialize.
	/// </summary>
	public class ServicesTests : IDisposable
	{
		/// <summary>
		/// The hyphen-free GUID ("N") gives each test its own folder, so one test's files never
		/// reach another's quota or listings.
		/// </summary>
		private readonly string m_data = Path.Combine(Path.GetTempPath(), "quariro-services-tests-" + Guid.NewGuid().ToString("N"));
		private readonly MonoBehaviour m_owner = new MonoBehaviour();
		private readonly Services m_services = new Services();

		public ServicesTests()
		{
			// persistentDataPath is a static shared by every Services, so each test sets it before
			// Initialize and before any save.
			Application.persistentDataPath = m_data;
			m_services.Initialize(m_owner, () => { });
		}

		public void Dispose()
		{
			// The getter creates the folder whenever it is read, but a test that never reads it
			// leaves none, and Directory.Delete would throw on a missing folder.
			if (Directory.Exists(m_data))
			{
				Directory.Delete(m_data, true);
			}
		}

		[Fact]
		public void Initialize_StartsTheTickLoop_AndASecondInitializeGoesAhead()
		{
			Assert.True(m_services.IsInitialized());
			// RunFrame returns how many routines are still waiting, so 1 means Initialize left
			// exactly one routine on the owner, the tick loop, and it survives a frame.
			Assert.Equal(1, m_owner.RunFrame());

			// The SDK is already initialized in this process, so this one gets AlreadyConfigured.
			Services second = new Services();
			bool completed = false;
			// The stub's PlatformInterface.Initialize gives AlreadyConfigured after its first call
			// in a process; the test expects Services to go on and call back before returning.
			second.Initialize(new MonoBehaviour(), () => completed = true);
			Assert.True(completed);
			Assert.True(second.IsInitialized());
		}

		[Fact]
		public void SignIn_WithTheLaunchersExchangeCode_GivesTheUserOnALaterTick()
		{
			(int exitCode, string output) = RunExample("-AUTH_TYPE=exchangecode", "-AUTH_PASSWORD=abc123");

			Assert.Equal(0, exitCode);
			Match signedIn = Regex.Match(output, @"Signed in after (\d+) frames: UID user, display name username, local ID 0");
			Assert.True(signedIn.Success, output);
			// The stub's Login queues its callback until the next Tick, so the example must run at
			// least one frame before it can print this line.
			Assert.True(int.Parse(signedIn.Groups[1].Value) > 0, "the login called back before any frame ran");
			Assert.Contains("Loaded saves/slot0.txt: Success, \"level 3, 120 coins\"", output);
		}

		[Fact]
		public void SignIn_IsRefusedForAnEmptyCode_AndThrowsForAnotherAuthType()
		{
			(int exitCode, string output) = RunExample("-AUTH_TYPE=exchangecode", "-AUTH_PASSWORD=");
			// Exit code 1 is the example's refused branch: the stub refuses an empty token with
			// InvalidCredentials.
			Assert.Equal(1, exitCode);
			Assert.Contains("Sign-in refused by the platform", output);

			// The test host's command line holds no -AUTH_TYPE.
			bool called = false;
			// The exception comes from the call itself, before any callback can run.
			Assert.Throws<ArgumentException>(() => m_services.ShowUserSignInModal(false, (success, user) => called = true));
			Assert.False(called);
		}

		[Fact]
		public void Users_NoneBeforeSignIn_AndALoginsUserAnswersForItself()
		{
			Assert.Null(m_services.GetActiveUser());
			Assert.Null(m_services.GetLaunchUser());
			Assert.Null(m_services.GetUser(0));
			Assert.Null(m_services.GetUserFromControllerID(7));
			// Before sign-in the list holds one null entry rather than being empty.
			Assert.Equal(new List<User> { null }, m_services.GetAllUsers());

			// As the login callback makes it.
			User user = new User(null);
			Assert.True(user.IsSignedIn());
			Assert.Equal(0, user.GetLocalID());
			Assert.Equal("user", user.GetUID());
			Assert.Equal("username", user.GetDisplayName());
			Assert.Empty(user.GetControllerIDsFromUser());
			Texture2D photo = new Texture2D();
			// The photo starts non-null, so the Null check shows the callback did run, with null,
			// even though GetPhoto returns false.
			Assert.False(user.GetPhoto(p => photo = p, User.PhotoSize.Large));
			Assert.Null(photo);
			// Two separately built users compare as the same user.
			Assert.True(user.CompareUser(new User(null)));
			bool? activated = null;
			m_services.SetActiveUser(user, result => activated = result);
			Assert.True(activated);
		}

		[Fact]
		public void Achievement_IsTheSharedDefault()
		{
			Achievement achievement = null;
			// Even with a null user the callback gets an achievement, and it arrives before the
			// call returns.
			m_services.GetAchievementAsync(null, "first_harvest", a => achievement = a);

			Assert.NotNull(achievement);
			Assert.Null(achievement.GetUser());
			bool? set = null;
			// The test expects a true result from SetProgress while GetProgress afterwards still
			// gives 0.
			achievement.SetProgress(50, result => set = result);
			Assert.True(set);
			Assert.Equal(0, achievement.GetProgress());
			Assert.Equal("lockeddescription", achievement.GetLockedDescription());
			Assert.Equal("unlockeddescription", achievement.GetUnlockedDescription());
			Assert.False(achievement.IsSecret());
		}

		[Fact]
		public void Capabilities_AreThoseOfTheEpicPlatform()
		{
			Assert.True(m_services.CanQuit());
			Assert.True(m_services.CanChangeGraphicsSettings());
			Assert.Equal(3, m_services.GetNumberOfSaveSlots());
			Assert.Equal(100, m_services.GetNumberOfSavesPerSlot());
			Assert.False(m_services.SupportsMultipleUsers());
			Assert.True(m_services.UsesExternalOAuthForSignIn());
			Assert.False(m_services.RequiredControllerUserBinding());
			Assert.True(m_services.SupportsNonJoystickControllers());
		}

		[Fact]
		public void Quit_EndsInitializationAndTheTickLoop_AndAsksTheEngineToQuit()
		{
			int quits = 0;
			Action count = () => quits++;
			// quitting is a static event, so the handler is removed in finally to keep it from
			// counting Quit calls made by later tests.
			Application.quitting += count;
			try
			{
				m_services.Quit();
			}
			finally
			{
				Application.quitting -= count;
			}

			Assert.False(m_services.IsInitialized());
			Assert.Equal(1, quits);
			// The loop ends when it is next resumed, one tick's wait later.
			Stopwatch clock = Stopwatch.StartNew();
			// The 2000 ms bound makes a loop that never ends fail the test instead of hanging it.
			while (m_owner.RunFrame() > 0)
			{
				Assert.True(clock.ElapsedMilliseconds < 2000, "the tick loop is still running");
				Thread.Sleep(5);
			}
		}

		[Fact]
		public void StorageQuota_UsedIsTheSizeOfTheDataFolder_AndRemainingIsWithinTotal()
		{
			Save("a.txt", new string('a', 100));
			Save("sub/b.txt", new string('b', 300));

			// The start values differ from the expected ones, so a callback that never runs fails
			// the checks: remaining 2 above total 1 is out of range.
			ulong used = 0, total = 1, remaining = 2;
			m_services.GetUsedStorageQuotaInBytes(bytes => used = bytes);
			m_services.GetTotalStorageQuotaInBytes(bytes => total = bytes);
			m_services.GetRemainingStorageQuotaInBytes(bytes => remaining = bytes);
			// 100 + 300 one-byte characters give 400, with the file in the subfolder counted.
			Assert.Equal(400UL, used);
			Assert.InRange(remaining, 0UL, total);
		}

		[Fact]
		public void Save_WritesTextAndBytes_MakingFoldersAsNeeded()
		{
			Assert.Equal(Services.SaveResult.Success, Save("slot1/deep/a.txt", "text"));
			Services.SaveResult result = Services.SaveResult.Fail;
			m_services.SaveFileAsync("slot1/b.dat", new byte[] { 1, 2 }, r => result = r);
			Assert.Equal(Services.SaveResult.Success, result);
			// Paths and contents are paired by index: "slot2/d.txt" gets "d".
			m_services.SaveFilesAsync(new[] { "slot2/c.txt", "slot2/d.txt" }, new[] { "c", "d" }, r => result = r);
			Assert.Equal(Services.SaveResult.Success, result);
			m_services.SaveFilesAsync(new[] { "slot3/e.dat" }, new[] { new byte[] { 3 } }, r => result = r);
			Assert.Equal(Services.SaveResult.Success, result);

			Assert.Equal("text", File.ReadAllText(m_data + "/slot1/deep/a.txt"));
			Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(m_data + "/slot1/b.dat"));
			Assert.Equal("d", File.ReadAllText(m_data + "/slot2/d.txt"));
			Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(m_data + "/slot3/e.dat"));
		}

		[Fact]
		public void SaveFiles_StopsAtTheFirstFailure_AndKeepsWhatItWroteBefore()
		{
			Services.SaveResult result = Services.SaveResult.Success;
			// "a.txt/b.txt" fails: its folder would be the file just written.
			m_services.SaveFilesAsync(new[] { "a.txt", "a.txt/b.txt", "c.txt" }, new[] { "a", "b", "c" }, r => result = r);

			// The first file stays written, and c.txt, which comes after the failing path, is
			// never written.
			Assert.Equal(Services.SaveResult.Fail, result);
			Assert.Equal("a", File.ReadAllText(m_data + "/a.txt"));
			Assert.False(File.Exists(m_data + "/c.txt"));
		}

		[Fact]
		public void Load_GivesTheText_OrDoesNotExist()
		{
			Save("saves/slot.txt", "level 2");
			Services.LoadResult result = Services.LoadResult.Fail;
			string contents = null;

			m_services.LoadFileAsync("saves/slot.txt", (r, c) => (result, contents) = (r, c));
			Assert.Equal((Services.LoadResult.Success, "level 2"), (result, contents));
			m_services.LoadFileAsync("saves/missing.txt", (r, c) => (result, contents) = (r, c));
			// A missing file gives DoesNotExist and an empty string, not null.
			Assert.Equal((Services.LoadResult.DoesNotExist, ""), (result, contents));
		}

		[Fact]
		public void LookingAtSaves_GivesPathsRelativeToTheDataFolder_AndNothingForAMissingFolder()
		{
			Save("saves/slot1/a.txt", "a");
			Save("saves/b.txt", "b");
			// Each flag starts opposite to its expected value, so a callback that never ran shows
			// up as a failure.
			bool fileExists = false, notAFile = true, directoryExists = false, notADirectory = true;
			m_services.FileExistsAsync("saves/b.txt", e => fileExists = e);
			m_services.FileExistsAsync("saves/slot1", e => notAFile = e);
			m_services.DirectoryExistsAsync("saves/slot1", e => directoryExists = e);
			m_services.DirectoryExistsAsync("saves/b.txt", e => notADirectory = e);
			Assert.Equal((true, false, true, false), (fileExists, notAFile, directoryExists, notADirectory));

			string[] files = null, directories = null, noFiles = null, noDirectories = null;
			m_services.GetFiles("saves", f => files = f);
			m_services.GetDirectories("saves", d => directories = d);
			m_services.GetFiles("missing", f => noFiles = f);
			m_services.GetDirectories("missing", d => noDirectories = d);
			// Only direct children are listed: saves/slot1/a.txt is not in files, and paths come
			// back relative with forward slashes.
			Assert.Equal(new[] { "saves/b.txt" }, files);
			Assert.Equal(new[] { "saves/slot1" }, directories);
			Assert.Empty(noFiles);
			Assert.Empty(noDirectories);
		}

		[Fact]
		public void Delete_RemovesFilesAndFolders_AndDeleteFilesTriesEveryPath()
		{
			Save("saves/a.txt", "a");
			Save("saves/b.txt", "b");
			Save("saves/c.txt", "c");
			bool deleted = false;
			m_services.DeleteFileAsync("saves/a.txt", d => deleted = d);
			Assert.True(deleted);
			Assert.False(File.Exists(m_data + "/saves/a.txt"));

			// The missing folder fails; the paths after it are still deleted.
			m_services.DeleteFilesAsync(new[] { "saves/b.txt", "missing/x.txt", "saves/c.txt" }, d => deleted = d);
			// One failing path makes the whole result false, yet the Empty check shows b.txt and
			// c.txt were both deleted.
			Assert.False(deleted);
			Assert.Empty(Directory.GetFiles(m_data + "/saves"));

			m_services.DeleteDirectoryAsync("saves", d => deleted = d);
			Assert.True(deleted);
			Assert.False(Directory.Exists(m_data + "/saves"));
			m_services.DeleteDirectoryAsync("saves", d => deleted = d);
			// Deleting a folder that is already gone gives false.
			Assert.False(deleted);
		}

		[Fact]
		public void Log_WritesToTheEnginesLog_WhenServicesLoggingIsDefined()
		{
			StringWriter log = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(log);
			try
			{
				Services.Log("plain");
				Services.Log("with context", new Texture2D());
			}
			finally
			{
				Console.SetOut(console);
			}
			// Both overloads are expected to reach Console.Out, and the context overload writes
			// only the message.
			Assert.Equal("plain" + Environment.NewLine + "with context" + Environment.NewLine, log.ToString());
		}

		private Services.SaveResult Save(string path, string contents)
		{
			// Starting at Fail makes a callback that never ran read as a failed save.
			Services.SaveResult result = Services.SaveResult.Fail;
			m_services.SaveFileAsync(path, contents, r => result = r);
			return result;
		}

		/// <summary>
		/// Runs the built example, which signs in with the command line it is given.
		/// </summary>
		private static (int exitCode, string output) RunExample(params string[] args)
		{
			// Only standard output is captured; the assertions look at what the example prints
			// there.
			ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
			// The example's built dll is expected beside the test assembly, in
			// AppContext.BaseDirectory.
			start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Quariro.Services.Example.dll"));
			foreach (string arg in args)
			{
				start.ArgumentList.Add(arg);
			}
			using Process example = Process.Start(start);
			// The read starts before the wait, so the child cannot block on a full output pipe
			// while the test waits for it to exit.
			Task<string> output = example.StandardOutput.ReadToEndAsync();
			// After 60 seconds the example is killed and the test fails instead of waiting on.
			if (!example.WaitForExit(60000))
			{
				example.Kill();
				Assert.Fail("the example did not finish");
			}
			// Result waits until the output stream closes, which happens once the process has
			// exited.
			return (example.ExitCode, output.Result);
		}
	}
}
