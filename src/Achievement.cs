using System;
using UnityEngine;

namespace Quariro.Services
{
	/// <summary>
	/// Cross platform class for managing achievements.
	/// </summary>
	public class Achievement
	{
		/// <summary>
		/// Function to get a user who is associated with this achievement.
		/// Depending on the target platform, results may vary.
		/// </summary>		
		/// <returns>
		/// The user object.
		/// </returns>
		public User GetUser()
		{
			// Returns the user given to the constructor, which is null for DefaultAchievement.
			User user = null;
			InternalGetUser(ref user);
			return user;
		}

		/// <summary>
		/// Returns the progress with regards to this achievement.
		/// </summary>
		/// <returns>
		/// The progress towards this achievement.
		/// </returns>
		public int GetProgress()
		{
			int progress = 0;
			// Always 0 here, whatever was passed to an earlier SetProgress call, because progress
			// is never stored.
			InternalGetProgress(ref progress);
			return progress;
		}

		/// <summary>
		/// Set the progress of the achievement. This method should only be used for
		/// achievements which continuously unlock.
		/// </summary>
		/// <param name="progress"></param>
		/// <param name="onComplete"></param>
		public void SetProgress(int progress, Action<bool> onComplete)
		{
			InternalSetProgress(progress, onComplete);
		}

		/// <summary>
		/// Gets the description of this accomplishment when it is not yet unlocked.
		/// </summary>
		/// <returns>
		/// The description of this accomplishment when it is not yet unlocked.
		/// </returns>
		public string GetLockedDescription()
		{
			string lockedDescription = null;
			InternalGetLockedDescription(ref lockedDescription);
			return lockedDescription;
		}

		/// <summary>
		/// Gets the description of this accomplishment once it has been unlocked.
		/// </summary>
		/// <returns>
		/// The description of this accomplishment once it has been unlocked.
		/// </returns>
		public string GetUnlockedDescription()
		{
			string unlockedDescription = null;
			InternalGetUnlockedDescription(ref unlockedDescription);
			return unlockedDescription;
		}

		/// <summary>
		/// Returns whether this achievement is a secret.
		/// </summary>
		/// <returns>
		/// Whether this achievement is a secret.
		/// </returns>
		public bool IsSecret()
		{
			bool isSecret = false;
			InternalIsSecret(ref isSecret);
			return isSecret;
		}

		/// <summary>
		/// Internal implementation version of GetUser.
		/// </summary>
		/// <param name="user"> 
		/// The associated <see cref="User"/>.
		/// </param>
		/// <remarks>See <see cref="GetUser"/>.</remarks>
		private void InternalGetUser(ref User user)
		{
			user = m_user;
		}

		/// <summary>
		/// Internal implementation version of GetProgress.
		/// </summary>
		/// <param name="progress">The progress towards this achievement.</param>
		/// <remarks>See <see cref="GetProgress"/>.</remarks>
		private void InternalGetProgress(ref int progress)
		{
			progress = 0;
		}

		/// <summary>
		/// Internal implementation version of SetProgress.
		/// </summary>
		/// <param name="progress">The progress towards this achievement.</param>
		/// <param name="onComplete">
		/// A callback which will be made upon SetProgress completion (or attempted completion).
		/// </param>
		/// <remarks>See <see cref="SetProgress"/>.</remarks>
		private void InternalSetProgress(int progress, Action<bool> onComplete)
		{
			// Runs synchronously with true before SetProgress returns, without storing progress. A
			// null onComplete throws NullReferenceException.
			onComplete(true);
		}

		/// <summary>
		/// Internal implementation of GetLockedDescription.
		/// </summary>
		/// <param name="lockedDescription">The locked/hidden description for this achievement.</param>
		/// <remarks>See <see cref="GetLockedDescription"/>.</remarks>
		private void InternalGetLockedDescription(ref string lockedDescription)
		{
			// The same fixed text is returned for every achievement, whatever its ID.
			lockedDescription = DESCRIPTION_LOCKED;
		}

		/// <summary>
		/// Internal implementation of GetUnlockedDescription.
		/// </summary>
		/// <param name="unlockedDescription">The unlocked description for this achievement.</param>
		/// <remarks>See <see cref="GetUnlockedDescription"/>.</remarks>
		private void InternalGetUnlockedDescription(ref string unlockedDescription)
		{
			// The same fixed text is returned for every achievement, whatever its ID.
			unlockedDescription = DESCRIPTION_UNLOCKED;
		}

		/// <summary>
		/// Internal implementation of IsSecret.
		/// </summary>
		/// <param name="isSecret">True if the achievement is hidden, false otherwise.</param>
		/// <remarks>See <see cref="IsSecret"/>.</remarks>
		private void InternalIsSecret(ref bool isSecret)
		{
			// Every achievement reports as not secret.
			isSecret = false;
		}

		/// <summary>
		/// Create a cross platform achievement for the local user <paramref name="user"/>.
		/// </summary>
		/// <param name="user">The local user for which to retrieve achievements.</param>
		internal Achievement(User user)
		{
			// user may be null. DefaultAchievement is built that way, so callers of GetUser must
			// allow for null.
			m_user = user;
		}

		// Locked Description.
		const string DESCRIPTION_LOCKED = "lockeddescription";
		// Unlocked Description.
		const string DESCRIPTION_UNLOCKED = "unlockeddescription";

		// Return an achievement indicating failure of other functions.
		internal static readonly Achievement DefaultAchievement = new Achievement(null);

		// User associated with this achievement.
		private User m_user;
	}	
}
