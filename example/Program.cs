// Plays the game's and the engine's part around Quariro.Services, on the stand-ins in stubs/: starts the
// platform, signs in with the launcher's exchange code from this process's own command line, saves a
// file, loads it back and quits. Run it as
//   dotnet run --project example -- -AUTH_TYPE=exchangecode -AUTH_PASSWORD=abc123
using System;
using System.IO;
using System.Threading;
using Quariro.Services;
using UnityEngine;

Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "quariro-services-example");
Application.quitting += () => Console.WriteLine("The engine was asked to quit.");

MonoBehaviour owner = new MonoBehaviour();
Services services = new Services();
services.Initialize(owner, () => Console.WriteLine("Platform initialized: " + services.IsInitialized()));

bool finished = false;
bool signedIn = false;
User user = null;
try
{
	services.ShowUserSignInModal(false, (success, signedInUser) =>
	{
		finished = true;
		signedIn = success;
		user = signedInUser;
	});
}
catch (ArgumentException e)
{
	Console.WriteLine("Sign-in not started: " + e.Message);
	services.Quit();
	return 2;
}

// The engine's frames: the platform ticks in the owner's coroutine and delivers the login there.
int frames = 0;
while (!finished)
{
	owner.RunFrame();
	frames++;
	Thread.Sleep(10);
}

if (!signedIn)
{
	Console.WriteLine("Sign-in refused by the platform after " + frames + " frames.");
	services.Quit();
	return 1;
}
Console.WriteLine("Signed in after " + frames + " frames: UID " + user.GetUID() + ", display name "
	+ user.GetDisplayName() + ", local ID " + user.GetLocalID());

const string path = "saves/slot0.txt";
services.SaveFileAsync(path, "level 3, 120 coins", result => Console.WriteLine("Saved " + path + ": " + result));
services.LoadFileAsync(path, (result, contents) => Console.WriteLine("Loaded " + path + ": " + result + ", \"" + contents + "\""));

services.Quit();
Console.WriteLine("Quit; initialized: " + services.IsInitialized());
return 0;
