/*
 * Authenticates vCenter single-sign-on sessions by posting the session URL and ID to a configured
 * plugin endpoint and reading back a validation result. For a validated user name, it finds or
 * creates a matching local user in an in-memory ASP.NET Identity store that the provider builds
 * for itself. It then wraps the outcome in a UserAuthenticationContext. Creating a user raises
 * UserAdded; the other events fire only through the protected On methods. Lookups by name and
 * origin read from the same store.
 */
using AccountProvider.vCenter.Common;
using AccountProvider.vCenter.Models;
using DraroVia.Common.Log;
using DraroVia.Utils;
using DraroVia.Utils.Communication;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Net.Mime;
using System.Threading.Tasks;
using IUserIdentity = UserManagement.DTO.IUserIdentity;
using User = AccountProvider.Models.User;
using AccountProvider.Models;

namespace AccountProvider.vCenter
{
	public class VCenterAccountProvider : IAccountProvider, IAccountProvider<User>
	{
		/// <summary>
		/// Raised after a new local user is stored, from the find-or-create path.
		/// </summary>
		public event Action<UserAddedEventArgs> UserAdded;

		public event Action<UserChangedArgs<IUserIdentity>> UserChanged;

		public event Action<UserRemovedEventArgs> UserRemoved;

		/// <summary>
		/// Names under which the session URL and session ID are sent to the plugin.
		/// </summary>
		private const string ApiGateway = "vmware-api-gateway-url";

		private const string ApiSessionId = "vmware-api-session-id";

		private const string API_VALIDATE_SESSION = "/api/v1/validateSession";

		private NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();

		private IConfigurationRoot _configProvider;

		private SignInManager<AccountProvider.vCenter.Models.User> _signInManager;

		/// <summary>
		/// Guards the find-or-create step, so concurrent authentications of one user cannot both
		/// see no user and both create one.
		/// </summary>
		private object _userLock = new object();

		public string OriginName
		{
			get { return AccountProviderDescriptor.OriginSystem; }
		}

		/// <summary>
		/// The sign-in manager is built before the configuration is stored, since it does not read
		/// configuration.
		/// </summary>
		public VCenterAccountProvider(IConfigurationRoot configProvider)
		{
			_signInManager = CreateSignInManager();
			_configProvider = configProvider;
		}

		/// <summary>
		/// This call is blocking.
		/// </summary>
		public UserAuthenticationContext Authenticate(IAuthenticationData authenticationData)
		{
			// Returns a failed context without any network call when the SSO data or its login
			// data is missing.
			if (authenticationData.SSOData?.LoginData == null)
			{
				return new UserAuthenticationContext("Empty login data.");
			}

			var vcenterData = new VCenterAuthData(authenticationData.SSOData.LoginData);

			// VCenter Api plugin endpoint
			var ApiEndpoint = _configProvider?.GetSection("Integration")?.GetSection("VCenter")?.GetSection("PluginEndpoint")?.Value;

			// The endpoint comes from Integration:VCenter:PluginEndpoint; without it,
			// authentication fails before any request is made.
			if (string.IsNullOrEmpty(ApiEndpoint))
			{
				_logger.Warn("VCenter Endpoint is null or empty, check appsettings");
				return new UserAuthenticationContext("VCenter Endpoint is null or empty, check appsettings");
			}

			VCenterSessionValidationResult? validationResponse;
			try
			{
				// The session ID is masked as *** in the log; only whether it is set is visible.
				_logger.Info($"Validate vCenter session [request:'{ApiEndpoint}{API_VALIDATE_SESSION}', " +
								$"apiEndpoint:'{vcenterData?.SessionUrl ?? "not set"}', apiSession:'{(string.IsNullOrEmpty(vcenterData?.SessionId) ? "not set" : "***")}']");
				// Blocks until the plugin replies. A RestApiException and any other exception each
				// end in a distinct failed context.
				validationResponse = DraroVia.Utils.Communication.RestClient.POST<VCenterSessionValidationResult>(ApiEndpoint, API_VALIDATE_SESSION,
					new NameValueCollection
					{
                    {ApiGateway, vcenterData?.SessionUrl },
                    {ApiSessionId, vcenterData?.SessionId }
					});
			}
			catch (RestApiException ex)
			{
				_logger.Warn($"No valid configuration returned from vCenter plugin [Request:'{ApiEndpoint}{API_VALIDATE_SESSION}']. Error ('{ex.Message}')");
				return new UserAuthenticationContext("No valid configuration returned from plugin SSO validation.");
			}
			catch (Exception ex)
			{
				_logger.Warn($"Failed to validate vCenter session [Request:'{ApiEndpoint}{API_VALIDATE_SESSION}']. Error ('{ex.Message}')");
				return new UserAuthenticationContext("SSO validation failed.");
			}

			_logger.Info($"VCenter session validation completed. [Status: '{validationResponse.Status}', User: '{validationResponse.User ?? ""}', " +
							$"Description: '{validationResponse.Description}', ExpirationTime: '{validationResponse.TokenExpirationTimeUTC}']");

			lock (_userLock)
			{
				// An empty user name fails outright. A non-Ok status with a user name still finds
				// or creates the local user and returns a failed context that carries it: Expired
				// for "CORP\admin" leaves admin@CORP in the store.
				if (validationResponse.Status != ESessionValidationStatus.Ok || string.IsNullOrEmpty(validationResponse.User))
				{
					if (string.IsNullOrEmpty(validationResponse.User))
					{
						return new UserAuthenticationContext("SSO validation failed.");
					}

					var user = ReflectOrCreateVCenterUser(validationResponse);
					return new UserAuthenticationContext(false, user, "SSO validation failed.");
				}

				var vCenterUser = ReflectOrCreateVCenterUser(validationResponse);
				// Null means that creating the local user failed inside the identity store.
				if (vCenterUser == null)
				{
					return new UserAuthenticationContext("Convert user data error.");
				}

				return new UserAuthenticationContext(vCenterUser);
			}
		}

		/// <summary>
		/// Looks up the reformatted name and creates a user only when none exists; null comes only
		/// from a failed creation.
		/// </summary>
		private User? ReflectOrCreateVCenterUser(VCenterSessionValidationResult validationResponse)
		{
			var username = ReformatUsername(validationResponse.User);

			// Find user reflection in User Manager service
			User? userReflection = GetUserByName(username);
			if (userReflection == null)
			{
				userReflection = CreateVCenterReflectedUser(username);
			}

			return userReflection;
		}

		/// <summary>
		/// Converts VCenter username formatted DOMAIN\Username to username@domain format
		/// </summary>
		private string ReformatUsername(string username)
		{
			// Splits on a single backslash: "CORP\admin" gives "admin@CORP", "admin" stays
			// "admin", and "A\B\c" gives "c@A", dropping the middle parts.
			var usernameComponents = username.Split("\\").ToList();
			var resultName = usernameComponents.LastOrDefault();
			if (usernameComponents.Count > 1)
			{
				resultName += '@' + usernameComponents.FirstOrDefault(); // ad@domain
			}
			return resultName;
		}

		private User CreateVCenterReflectedUser(string username)
		{
			// The password is a fresh random Guid string that this class neither keeps nor
			// returns.
			var creationContext = new UserCreationContext()
			{
				Username = username,
				OriginSystem = AccountProviderDescriptor.OriginSystem,
				Password = Guid.NewGuid().ToString()
			};

			return AddUserToInternalStore(creationContext);
		}

		public User? GetUser(IUserIdentity user)
		{
			return GetUser(user.Name, user.OriginSystem);
		}

		public User? GetUser(string userName, string originSystem)
		{
			// Users from any other origin system are refused with ArgumentException rather than a
			// null result.
			if (originSystem != AccountProviderDescriptor.OriginSystem)
			{
				throw new ArgumentException($"Invalid user identity. Expected user from '{AccountProviderDescriptor.OriginSystem}' " +
												$"account system, but current user identity use '{originSystem}' user.");
			}

			return GetUser(userName);
		}

		public User? GetUser(string username)
		{
			return GetUserByName(username);
		}

		internal AccountProvider.vCenter.Models.User? GetUserByName(string username)
		{
			// Matches Name exactly and case-sensitively, unlike the store's case-insensitive
			// FindByNameAsync.
			return _signInManager.UserManager.Users.FirstOrDefault(p => p.Name == username);
		}

		public IEnumerable<User> GetUsers()
		{
			// Returns the store's live queryable, not a snapshot.
			return _signInManager.UserManager.Users;
		}

		private SignInManager<AccountProvider.vCenter.Models.User> CreateSignInManager()
		{
			// A private service collection gives each provider instance its own RuntimeUserStore
			// and user list, separate from the host's services.
			var services = new ServiceCollection();
			var builder = services.AddIdentityCore<AccountProvider.vCenter.Models.User>();

			builder.AddDefaultTokenProviders();

			// The second registration relaxes the password rules down to a length of 1. The
			// lowercase Guid strings used as passwords have no uppercase letter and would fail the
			// default uppercase rule.
			services.AddIdentityCore<AccountProvider.vCenter.Models.User>(o =>
			{
				o.Password.RequireDigit = false;
				o.Password.RequireLowercase = false;
				o.Password.RequireUppercase = false;
				o.Password.RequireNonAlphanumeric = false;
				o.Password.RequiredLength = 1;
			});
			services.AddAuthenticationCore();
			services.AddDataProtection();

			builder.AddUserStore<RuntimeUserStore>();
			builder.AddSignInManager<SignInManager<AccountProvider.vCenter.Models.User>>();

			return services.BuildServiceProvider().GetService<SignInManager<AccountProvider.vCenter.Models.User>>();
		}


		private User? AddUserToInternalStore(UserCreationContext creationContext)
		{
			// Waits synchronously for the async creation, blocking the caller.
			return AddUserToInternalStoreAsync(creationContext).GetAwaiter().GetResult();
		}

		public bool RemoveUser(IUserIdentity user)
		{
			throw new NotImplementedException();
		}

		private async Task<User?> AddUserToInternalStoreAsync(AccountProvider.Models.UserCreationContext creationContext)
		{
			_logger.Info("Begin user creation... [Username = '" + creationContext.Username + "']");
			// The external Id is derived by GuidHelper from the user name plus a fixed suffix.
			var externalId = GuidHelper.GetGuid(creationContext.Username + "internal").ToString();

			//Create User object for identity store
			var user = new AccountProvider.vCenter.Models.User(externalId, creationContext.Username, creationContext.OriginSystem)
			{
				Email = creationContext.Email,
				FullName = creationContext.FullName
			};

			//Add user to system identity store and set password.
			IdentityResult result = await _signInManager.UserManager.CreateAsync(user, creationContext.Password);

			// On failure, only the first error is logged, null is returned, and no UserAdded event
			// is raised.
			if (!result.Succeeded)
			{
				var errorDescription = result.Errors.FirstOrDefault()?.Description;
				_logger?.Error("Failed to register user '" + user.Name + "'. Error: " + errorDescription);
				return null;
			}

			_logger.Info($"User creation success... [Username = '{user.Name}', Id = '{user.Id}']");
			RaiseUserAddedEvent(user);
			return user;
		}

		public User CreateUser(UserCreationContext creationContext)
		{
			throw new NotImplementedException();
		}

		public void ChangePassword(IUserIdentity user, string oldPassword, string newPassword)
		{
			throw new NotImplementedException();
		}

		public void ChangePassword(IUserIdentity user, string newPassword)
		{
			throw new NotImplementedException();
		}

		public void ChangeUsername(IUserIdentity user, string newName, string password)
		{
			throw new NotImplementedException();
		}

		public void ChangeEmail(IUserIdentity user, string newEmail)
		{
			throw new NotImplementedException();
		}

		public void ChangeFullName(IUserIdentity user, string newFullName)
		{
			throw new NotImplementedException();
		}

		private void RaiseUserAddedEvent(AccountProvider.vCenter.Models.User user)
		{
			// The event carries the new user; the second argument is null.
			var args = new UserAddedEventArgs(user, null);
			UserAdded?.Invoke(args);
		}

		protected virtual void OnUserChanged(UserChangedArgs<IUserIdentity> obj)
		{
			UserChanged?.Invoke(obj);
		}

		protected virtual void OnUserRemoved(UserRemovedEventArgs obj)
		{
			UserRemoved?.Invoke(obj);
		}

	}
}
