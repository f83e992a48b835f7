/*
 * Action filter that lets a request through when it comes from a local IP address or carries an
 * authenticated identity. Any other request gets 401 Unauthorized.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

using MetricsStore.Utils.Rest;

namespace MiveRel.MetricsStore.InterfaceProvider
{
    public class AuthorizeLocalhostAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            if (context.HttpContext.IsLocalIp())
            {
                return;
            }

            if (!context.HttpContext.User.Identity.IsAuthenticated)
            {
                // Setting Result short-circuits the pipeline, so the action never runs.
                context.Result = new UnauthorizedResult();
            }
        }
    }
}
