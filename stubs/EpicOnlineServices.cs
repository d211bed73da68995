// Stand-in for the C# layer of the Epic Online Services SDK (namespace Epic.OnlineServices), which no
// package registry serves. It holds only what Quariro.Services calls, reaches no server, and signs in
// whoever brings a non-empty exchange code. A game links the real SDK instead.
using System;
using System.Collections.Generic;

namespace Epic.OnlineServices
{
	public enum Result
	{
		Success,
		NoChange,
		AlreadyConfigured,
		InvalidCredentials
	}

	public sealed class EpicAccountId
	{
		internal EpicAccountId(string token)
		{
			m_token = token;
		}

		private readonly string m_token;
	}
}

namespace Epic.OnlineServices.Platform
{
	using Epic.OnlineServices.Auth;

	public sealed class InitializeOptions
	{
		public string ProductName { get; set; }
		public string ProductVersion { get; set; }
	}

	public sealed class ClientCredentials
	{
		public string ClientId { get; set; }
		public string ClientSecret { get; set; }
	}

	public sealed class Options
	{
		public string DeploymentId { get; set; }
		public string SandboxId { get; set; }
		public uint TickBudgetInMilliseconds { get; set; }
		public string ProductId { get; set; }
		public ClientCredentials ClientCredentials { get; set; }
	}

	public sealed class PlatformInterface
	{
		private static bool s_initialized;

		private readonly AuthInterface m_auth = new AuthInterface();

		/// <summary>
		/// Success the first time in a process, AlreadyConfigured after.
		/// </summary>
		public static Result Initialize(InitializeOptions options)
		{
			if (s_initialized)
			{
				return Result.AlreadyConfigured;
			}
			s_initialized = true;
			return Result.Success;
		}

		public static PlatformInterface Create(Options options)
		{
			return new PlatformInterface();
		}

		public static void Shutdown()
		{
		}

		/// <summary>
		/// Delivers the callbacks of the requests made since the last tick.
		/// </summary>
		public void Tick()
		{
			m_auth.DeliverCallbacks();
		}

		public void Release()
		{
		}

		/// <summary>
		/// NoChange: the game is taken as started by the launcher.
		/// </summary>
		public Result CheckForLauncherAndRestart()
		{
			return Result.NoChange;
		}

		public AuthInterface GetAuthInterface()
		{
			return m_auth;
		}
	}
}

namespace Epic.OnlineServices.Auth
{
	public enum LoginCredentialType
	{
		// 0 stays for a type that was never set.
		ExchangeCode = 1
	}

	[Flags]
	public enum AuthScopeFlags
	{
		BasicProfile = 1
	}

	public sealed class Credentials
	{
		public LoginCredentialType Type { get; set; }
		public string Token { get; set; }
	}

	public sealed class LoginOptions
	{
		public Credentials Credentials { get; set; }
		public AuthScopeFlags ScopeFlags { get; set; }
	}

	public sealed class LoginCallbackInfo
	{
		internal LoginCallbackInfo(Result resultCode, EpicAccountId localUserId)
		{
			ResultCode = resultCode;
			LocalUserId = localUserId;
		}

		public Result ResultCode { get; }
		public EpicAccountId LocalUserId { get; }
	}

	public sealed class AuthInterface
	{
		private readonly List<Action> m_pending = new List<Action>();

		/// <summary>
		/// An exchange code with a non-empty token signs in, with an account ID made from the token;
		/// anything else is refused. The callback comes on the platform's next Tick.
		/// </summary>
		public void Login(LoginOptions options, object clientData, Action<LoginCallbackInfo> completionDelegate)
		{
			Credentials credentials = options.Credentials;
			LoginCallbackInfo info = credentials.Type == LoginCredentialType.ExchangeCode && !string.IsNullOrEmpty(credentials.Token)
				? new LoginCallbackInfo(Result.Success, new EpicAccountId(credentials.Token))
				: new LoginCallbackInfo(Result.InvalidCredentials, null);
			m_pending.Add(() => completionDelegate(info));
		}

		internal void DeliverCallbacks()
		{
			Action[] due = m_pending.ToArray();
			m_pending.Clear();
			foreach (Action callback in due)
			{
				callback();
			}
		}
	}
}

namespace Epic.OnlineServices.Presence
{
	// Services.cs names this namespace in a using directive and calls nothing in it.
	public sealed class PresenceInterface
	{
	}
}
