/*
 * HTTP endpoints under api/v1/account that hand sign-in, token renewal, sign-out and the
 * current-user lookup to ISignInManager and shape the replies. Login and renew accept anonymous
 * callers; logout and whoami need an authenticated request and read the bearer token from the
 * Authorization header. A failed login or renewal answers 401 with an error object. A success
 * returns the access token, the refresh token if there is one, and, on login only, the session
 * uid.
 */
using LanroLia.Common.SignInManagement;
using LanroLia.Common.SignInManagement.Dto;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace LanroLia.Platform.InterfaceProvider.RENVITECManagement.Controllers
{
    public class RenewData
    {
        public string RefreshToken { get; set; }
    }

    /// <summary>
    /// Sign-in, token renewal, sign-out and the signed-in user, through the console's <see cref="ISignInManager"/>.
    /// </summary>
    [Route("api/v1/account")]
    public class AccountController : ControllerBase
    {
        private readonly ISignInManager _signInManager;

        public AccountController(ISignInManager signInManager)
        {
            _signInManager = signInManager;
        }

        [HttpPost("login")]
        [AllowAnonymous]
        public IActionResult Login([FromBody] LoginParams loginParams)
        {
            var context = _signInManager.Login(loginParams);
            // A login needs both a successful authentication and an issued access token; a missing
            // context part counts as a failure.
            if (context.AuthenticationContext?.Successfully != true || context.AuthTokens?.AccessToken == null)
                return Unauthorized(new { error = context.AuthenticationContext?.ErrorMessage });

            return Ok(Tokens(context.AuthTokens, context.SessionUid));
        }

        [HttpPost("renew")]
        [AllowAnonymous]
        public async Task<IActionResult> Renew([FromBody] RenewData renewData)
        {
            var tokens = await _signInManager.RenewJwtAsync(renewData?.RefreshToken);
            if (tokens?.AccessToken == null)
                return Unauthorized(new { error = "Refresh token is not valid." });

            return Ok(Tokens(tokens, null));
        }

        [HttpPost("logout")]
        [Authorize]
        public async Task<IActionResult> Logout()
        {
            await _signInManager.LogoutAsync(BearerToken);
            return Ok();
        }

        [HttpGet("whoami")]
        [Authorize]
        public IActionResult WhoAmI()
        {
            var user = _signInManager.GetUserByToken(BearerToken);
            if (user == null)
                return Unauthorized();

            return Ok(new { user.Id, user.Name, user.OriginSystem, user.Role, user.HostName, user.SessionId });
        }

        /// <summary>
        /// Takes the text after the last space, so "Bearer abc" yields "abc"; an empty header
        /// yields an empty string.
        /// </summary>
        private string BearerToken => Request.Headers.Authorization.ToString().Split(' ').Last();

        private static object Tokens(AuthTokens tokens, string sessionUid)
        {
            // When there is no refresh token, null is sent in its place.
            return new { accessToken = tokens.AccessToken.Value, refreshToken = tokens.RefreshToken?.Value, sessionUid };
        }
    }
}
