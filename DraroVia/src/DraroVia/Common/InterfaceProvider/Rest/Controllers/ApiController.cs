/*
 * Base class for the REST controllers. It reads the bearer token from the Authorization header and
 * caches it for the life of the controller instance. Before each action it turns invalid model
 * binding into a 400 response carrying an ErrorModel. It also builds JSON error results through
 * ErrorCodeMapper, and falls back to a plain status-code result when the mapper returns nothing.
 * Derived controllers use GetJwtToken for user lookup, and use the error helpers for non-success
 * replies.
 */
using System;
using System.Linq;
using System.Security.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Primitives;
using DraroVia.Common.Data.Model.Platform;
using DraroVia.Common.InterfaceProvider.Rest.Services;
using DraroVia.Common.Log;
using NLog;
using DraroVia.Common.Command;



namespace DraroVia.Common.InterfaceProvider.Rest.Controllers
{
    [ProducesResponseType(typeof(ErrorModel), 400)]
    [ProducesResponseType(typeof(ErrorModel), 401)]
    [ProducesResponseType(typeof(ErrorModel), 403)]
    [ProducesResponseType(typeof(ErrorModel), 404)]
    [ProducesResponseType(typeof(ErrorModel), 500)]
    public abstract class ApiController : Controller
    {
        private const string SubstrStartTrimException = ", line";

        private readonly Logger _logger = PlatformLogManager.GetDefaultLogger();

        public virtual bool SupportStubData => false;

        #region JWT

        /// <summary>
        /// Only a token that is found gets cached, so while no bearer header is present every call
        /// to GetJwtToken reads the headers again.
        /// </summary>
        private string _currentUserToken;

        #endregion

        #region Properties/Getter


        public String CurrentRoute => this.Request.Path.Value;

        /// <summary>
        /// Builds a URL from every route value except the last one in enumeration order, i.e. the
        /// current route with its final segment value dropped.
        /// </summary>
        public String ParentRoute => this.Url.RouteUrl(this.RouteData.Values?.Take(this.RouteData.Values.Count - 1));

        #endregion

        #region Helpers

        protected string GetJwtToken()
        {
            if (_currentUserToken != null)
                return _currentUserToken;

            if (this.HttpContext != null)
            {
                var requestHeaders = this.Request?.Headers;

                if (requestHeaders != null)
                {
                    StringValues authorizationValues;
                    if ( requestHeaders.TryGetValue("Authorization", out authorizationValues) )
                    {
                        if ( authorizationValues.Count>0 )
                        {
                            string str = authorizationValues[0].Trim();
                            // The prefix test is case-insensitive and runs on the trimmed value.
                            // The cut removes the length of "bearer " from the untrimmed header,
                            // so "Bearer abc" yields "abc".
                            if ( str.ToLower().StartsWith("bearer") )
                            {
                               _currentUserToken = authorizationValues[0].Substring("bearer ".Length);
                            }
                        }
                    }
                }
            }

            return _currentUserToken;
        }



        public override void OnActionExecuting(ActionExecutingContext context)
        {
            base.OnActionExecuting(context);

            // Setting context.Result here makes MVC skip the action and send this 400 instead.
            if ( context.ModelState.IsValid==false)
            {
                string[] errors = context.ModelState.Values
                    .Where(v => v.Errors.Count > 0)
                    .SelectMany(v => v.Errors)
                    .Select(e =>
                    {
                        if ( !String.IsNullOrEmpty(e.ErrorMessage) )
                        { 
                            return e.ErrorMessage;
                        }
                        else
                        {
                            if ( !string.IsNullOrEmpty(e.Exception.StackTrace))
                            {
                                string text = e.Exception.ToString();
                                int lineIndex = text.IndexOf(SubstrStartTrimException);
                                return lineIndex >= 0 ? text.Remove(lineIndex) : text;
                            }
                            else
                            {
                                return e.Exception.Message;
                            }
                        }
                    })
                    .ToArray();

                this._logger.WarnContext("BadRequest. Input model was invalid")
                    .BindAsJson("errors", errors).Log();


                // All messages are joined with single spaces into one ErrorModel that carries code
                // CODE_103_Invalid_params.
                context.Result = this.BadRequest(new ErrorModel()
                    {
                        ErrorCode = ErrorModel.ErrorCodeEnum.CODE_103_Invalid_params,
                        Message = string.Join(" ",errors) 
                    }
                );
            }

        }


        [NonAction]
        public IActionResult NotImplementedRequest()
        {
            return StatusCodeWithError(501,"Not implemented");
        }

        #endregion Helpers

        #region decorations for result codes

        [NonAction]
        public virtual ObjectResult Unauthorized(InvalidCredentialException ex)
        {
            return StatusCodeWithError(401,ex?.Message);
        }

        [NonAction]
        public ObjectResult StatusCodeWithError(int statusCode, string errorMsg)
        {
            // When ErrorCodeMapper returns null, the method skips the JSON ErrorModel result and
            // returns the base StatusCode result, with the raw message as its body.
            var errObj = ErrorCodeMapper.ToDefaultError(statusCode, errorMsg);

            if ( errObj!=null )
            {
                var resultModel = new ObjectResult(errObj)
                {
                    StatusCode = statusCode,
                };

                // Restricts output formatting to JSON, whatever the request's Accept header says.
                resultModel.ContentTypes.Add("application/json");
                
                return resultModel;
            }           

            return base.StatusCode(statusCode,errorMsg);
        }
        #endregion
    }
}
