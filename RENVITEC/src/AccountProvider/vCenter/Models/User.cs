/*
 * Models a vCenter user for the in-memory identity store. It exposes the base identity fields
 * under serialized names and adds domain, description and password-hash data. Equality and hashing
 * rely on Id alone.
 */
using System.Runtime.Serialization;
using AccountProvider;
using AccountProvider.Models;

namespace AccountProvider.vCenter.Models
{

	internal class User : AccountProvider.Models.User
	{
		[DataMember(Name = "id")]
		public string Id
		{
			get { return base.Id; }
		}

		[DataMember(Name = "userName")]
		public virtual string UserName
		{
			get { return base.Name; }
		}

		[DataMember(Name = "domainUserName")]
		public string DomainUserName
		{
			// Appends the domain when it is set: UserName "admin" with DomainName "CORP" gives
			// "admin@CORP", and an empty domain gives "admin".
			get { return !string.IsNullOrEmpty(DomainName) ? UserName+'@'+DomainName : UserName; }
		}

		#region stubs for IdentityUser<Guid>

		public virtual bool EmailConfirmed { get; set; }

		[DataMember(Name = "passwordHash")]
		public virtual string PasswordHash { get; set; }

		public string NormalizedUserName { get; set; }

		public bool IsAuthenticated { get; set; }

		#endregion

		[DataMember(Name = "description")]
		public string Description { get; set; }

		[DataMember(Name = "domainName")]
		public string DomainName { get; set; }

		public User(string externalId, string name, string originName) : base(externalId, name, originName)
		{
		}

		/// <summary>
		/// Copies every property declared in this class; Id, name and origin go through the base
		/// constructor.
		/// </summary>
		protected User(User user) : this(user.Id, user.UserName, user.OriginSystem)
		{
			EmailConfirmed = user.EmailConfirmed;
			PasswordHash = user.PasswordHash;
			NormalizedUserName = user.NormalizedUserName;
			IsAuthenticated = user.IsAuthenticated;
			DomainName = user.DomainName;
			Description = user.Description;
		}

		public override bool Equals(object obj)
		{
			var equalUser = obj as User;
			if (equalUser == null)
			{
				return false;
			}

			// Only Id counts, so the store's role dictionary treats two instances with the same Id
			// as one key.
			return equalUser.Id == Id;
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}
	}
}
