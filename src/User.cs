using System;
using System.Collections.Generic;
using Epic.OnlineServices;
using UnityEngine;

namespace Quariro.Services
{
	/// <summary>
	/// Represents a cross-platform user
	/// </summary>
	public class User
	{
		public enum PhotoSize
		{
			Small,
			Medium,
			Large,
			XLarge,
		}

		/// <summary>
		/// localID is the account ID from a successful login.
		/// </summary>
		internal User(EpicAccountId localID)
		{
			m_epicLocalUserID = localID;
		}

		/// <summary>
		/// Checks to see if the user is signed in.
		/// </summary>
		/// <returns>True, if signed in, false otherwise.</returns>
		public bool IsSignedIn()
		{
			bool signedIn = false;
			InternalIsSignedIn(ref signedIn);
			return signedIn;
		}

		/// <summary>
		/// Gets logged in user's local id.
		/// </summary>
		/// <returns>Returns the local user ID of this user.</returns>
		public int GetLocalID()
		{
			// Always overwritten with ID_LOCAL (0), which InternalSetActiveUser treats as a guest.
			int id = -1;
			InternalGetID(ref id);
			return id;
		}

		/// <summary>
		/// Gets logged in user's Unique id.
		/// </summary>
		/// <returns>Returns a string containing the unique identifier of this user.</returns>
		public string GetUID()
		{
			string uid = string.Empty;
			InternalGetUID(ref uid);
			return uid;
		}

		/// <summary>
		/// Gets the list of controllerIDs associated with this user.
		/// </summary>
		/// <returns> Returns a list of controllerIDs associated with this user.</returns>
		public List<ulong> GetControllerIDsFromUser()
        {
			List<ulong> controllerIDs = new List<ulong>();
			// The list is always returned empty.
			InternalGetControllerIDsFromUser(controllerIDs);
			return controllerIDs;
		}

		/// <summary>
		/// Gets the username for the user.
		/// </summary>
		/// <returns>Returns the user's display name on this system.</returns>
		public string GetDisplayName()
        {
			string userName = null;
			InternalGetDisplayName(ref userName);
			return userName;
		}

		/// <summary>
		/// Gets the user's photo according to the provided size.
		/// </summary>
		/// <param name="photoCallback">A callback giving the user's photo if the query was completed sucessfully
		/// or null otherwise.</param>
		/// <param name="size"> the desired image size to retrieve.</param>
		/// <returns>true if the query was successfully submitted, or false otherwise.</returns>
		public bool GetPhoto(Action<Texture2D> photoCallback, PhotoSize size)
        {
			InternalGetPhoto(photoCallback, size);
			// Always returns false, even though photoCallback has already been invoked
			// synchronously with null.
			return false;
		}

		/// <summary>
		/// Compares the user against an instance of a user to determine if they are the same user.
		/// </summary>
		/// <param name="user">The user to compare against this one.</param>
		/// <returns>True if the users are the same user, false if otherwise.</returns>
		public bool CompareUser(User user)
		{
			bool isSame = false;
			InternalCompareUser(user, ref isSame);
			return isSame;
		}

		/// <summary>
		/// Internal implementation version.
		/// </summary>
		/// <param name="signedIn">If the user is signed in or not.</param>
		/// <remarks>See <see cref="IsSignedIn"/>.</remarks>
		private void InternalIsSignedIn(ref bool signedIn)
		{
			// Every User reports as signed in, whatever the state of the login.
			signedIn = true;
		}

		/// <summary>
		/// Internal implementation version.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <remarks>See <see cref="GetLocalID"/>.</remarks>
		private void InternalGetID(ref int id)
		{
			// Every User gets the same local ID, so local IDs never tell users apart.
			id = ID_LOCAL;
		}

		/// <summary>
		/// Internal implementation version.
		/// </summary>
		/// <param name="uid">The uid.</param>
		/// <remarks>See <see cref="GetUID"/>.</remarks>
		private void InternalGetUID(ref string uid)
		{
			// All users share one UID and one display name, so neither distinguishes them.
			uid = ID_UNIQUE;
		}

		/// <summary>
		/// Internal implementation version.
		/// </summary>
		/// <param name="controllerIDs">The list of controller IDs associated with the user.</param>
		/// <remarks>See <see cref="GetControllerIDsFromUser"/>.</remarks>
		private void InternalGetControllerIDsFromUser(List<ulong> controllerIDs)
		{
		}

		/// <summary>
		/// Internal implementation version.
		/// </summary>
		/// <param name="userName">The userName for this user.</param>
		/// <remarks>See <see cref="GetDisplayName"/>.</remarks>
		private void InternalGetDisplayName(ref string userName)
		{
			userName = ID_NAME;
		}

		/// <summary>
		/// Internal implementation version.
		/// </summary>
		/// <param name="photoCallback">A callback giving the user's photo if the query was completed sucessfully
		/// or null otherwise.</param>
		/// <param name="size"> the desired image size to retrieve.</param>
		/// <remarks>See <see cref="GetPhoto"/>.</remarks>
		private void InternalGetPhoto(Action<Texture2D> photoCallback, PhotoSize size)
		{
			photoCallback(null);
		}

		/// <summary>
		/// Internal implementation version.
		/// </summary>
		/// <param name="other">The other user to check equality against.</param>
		/// <param name="isSame">True if the users are the same user, false if they are not.</param>
		/// <remarks>See <see cref="CompareUser"/>.</remarks>
		private void InternalCompareUser(User other, ref bool isSame)
		{
			// Reports a match for any argument, including null.
			isSame = true;
		}

		// Local ID for the user.
		internal const int ID_LOCAL = 0;

		// Unique ID for the user.
		internal const string ID_UNIQUE = "user";

		// User name for the user.
		internal const string ID_NAME = "username";
		
		private EpicAccountId m_epicLocalUserID;
	}
}
