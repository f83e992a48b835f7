/*
 * Keeps user records in a single list and finds, adds, replaces and removes them by Id, using
 * ordinal string comparison.
 */
using AccountProvider.vCenter.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace AccountProvider.vCenter
{
	internal class UserManager
	{
		private volatile List<User> _users = new List<User>();

		public UserManager()
		{
		}

		public void AddUserData(User user)
		{
			// A duplicate Id is refused with an exception that names the user.
			if (_users.Any(p => p.Id.Equals(user.Id)))
				throw new ArgumentException($"User already added. [UserName = '{user.UserName}', Id = '{user.Id}']");
			_users.Add(user);
		}

		public List<User> GetUsersData()
		{
			// Hands out the list itself, not a copy, so callers see and can change the stored
			// users.
			return _users;
		}

		public User GetUserDataByUserId(string userUid)
		{
			return _users.Where(user => user.Id.Equals(userUid))?.FirstOrDefault();
		}

		public void RemoveUserData(string userUid)
		{
			// Only the first entry with the Id is removed; a missing Id gives -1, and nothing
			// happens.
			var index = _users.FindIndex(p => p.Id.Equals(userUid));
			if (index >= 0 && index < _users.Count)
				_users.RemoveAt(index);
		}

		public void UpdateUserData(User user)
		{
			var index = _users.FindIndex(p => p.Id.Equals(user.Id));
			if (index >= 0 && index < _users.Count)
				_users[index] = user;
		}
	}
}
