// Stand-in for the Unity engine (namespace UnityEngine), which no package registry serves. It holds only
// what Quariro.Services, its example and its tests use, and the engine's frame loop, which the engine
// runs by itself in a game: here MonoBehaviour.RunFrame runs one frame, and the example and the tests
// call it in a loop. A game links the real engine instead.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
	}

	public class Texture2D : Object
	{
	}

	public class MonoBehaviour : Object
	{
		/// <summary>
		/// Routines that have yielded, each with the time (Environment.TickCount64) from which it may
		/// go on.
		/// </summary>
		private readonly List<(IEnumerator routine, long resumeAt)> m_routines = new List<(IEnumerator, long)>();

		/// <summary>
		/// Runs the routine at once up to its first yield; RunFrame resumes it from there.
		/// </summary>
		public void StartCoroutine(IEnumerator routine)
		{
			Resume(routine);
		}

		/// <summary>
		/// The engine's part: runs one frame, in which every routine whose wait is over goes on to its
		/// next yield. Returns how many routines are still running.
		/// </summary>
		public int RunFrame()
		{
			long now = Environment.TickCount64;
			List<(IEnumerator routine, long resumeAt)> due = m_routines.FindAll(r => r.resumeAt <= now);
			m_routines.RemoveAll(r => r.resumeAt <= now);
			foreach ((IEnumerator routine, long resumeAt) r in due)
			{
				Resume(r.routine);
			}
			return m_routines.Count;
		}

		private void Resume(IEnumerator routine)
		{
			if (!routine.MoveNext())
			{
				// The routine has ended and is dropped.
				return;
			}
			// Anything else that is yielded waits for the next frame. A wait counts from when it is
			// yielded, so one instance can be yielded again and again.
			long resumeAt = Environment.TickCount64;
			if (routine.Current is WaitForSecondsRealtime wait)
			{
				resumeAt += (long)(wait.Seconds * 1000);
			}
			m_routines.Add((routine, resumeAt));
		}
	}

	public class WaitForSecondsRealtime
	{
		public WaitForSecondsRealtime(float seconds)
		{
			Seconds = seconds;
		}

		internal float Seconds { get; }
	}

	public static class Application
	{
		private static string s_persistentDataPath = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Quariro.Services");

		/// <summary>
		/// The game's data folder, made when it is read, as the engine makes it. Settable here, so that
		/// the example and the tests use a folder of their own.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(s_persistentDataPath);
				return s_persistentDataPath;
			}
			set { s_persistentDataPath = value; }
		}

		/// <summary>
		/// The game's version: that of the program that runs.
		/// </summary>
		public static string version => Assembly.GetEntryAssembly()?.GetName().Version?.ToString();

		/// <summary>
		/// Raised when the game asks to quit.
		/// </summary>
		public static event Action quitting;

		/// <summary>
		/// Records that the game asked to quit, by raising quitting. The process goes on.
		/// </summary>
		public static void Quit()
		{
			quitting?.Invoke();
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.Out.WriteLine(message);
		}

		public static void Log(object message, Object context)
		{
			Log(message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine(message);
		}
	}
}
