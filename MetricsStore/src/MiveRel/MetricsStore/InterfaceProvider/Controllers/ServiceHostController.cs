/*
 * Serves the api/v1/serviceHost endpoints for reading and changing the log level and for
 * refreshing cached culture data. Log settings go to an IServiceHostService taken from the data
 * service repository. The private helpers turn service results into HTTP status codes: a null
 * settings object becomes 204, and a false result from a set becomes 400.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using DraroVia.Common.Data.Model.Platform;
using DraroVia.Common.InterfaceProvider.Rest.Controllers;
using DraroVia.Common.InterfaceProvider.Rest.DataServices;
using MiveRel.MetricsStore.InterfaceProvider.DataServices;
using LogSettingsModel = MiveRel.MetricsStore.InterfaceProvider.Models.LogSettings;

namespace MiveRel.MetricsStore.InterfaceProvider.Controllers
{
    [Route("api/v1/serviceHost")]
    public class ServiceHostController : ApiController
    {
        private readonly IServiceHostService _service;

        public ServiceHostController(IDataServiceRepository repository)
        {
            // When the repository has no IServiceHostService registered, construction fails, and
            // so does every request routed to this controller.
            _service = repository.GetService<IServiceHostService>();
            if (_service is null)
            {
                throw new System.InvalidOperationException($"Requested service '{nameof(IServiceHostService)}' not found.");
            }
        }

        [HttpGet("logSettings")]
        [ProducesResponseType(typeof(LogSettingsModel), 200)]
        [ProducesResponseType(typeof(string), 204)]
        [Authorize()]
        public IActionResult GetLogSettings()
        {
            LogSettingsModel settings = _service.GetLogSettings();
            return OkOrNoContent(settings);
        }

        [HttpPut("logSettings")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(ErrorModel), 400)]
        [ProducesResponseType(typeof(ErrorModel), 404)]
        [Authorize()]
        public IActionResult SetLogSettings([FromBody] LogSettingsModel logSettings)
        {
            var result = _service.SetLogSettings(logSettings);
            // A true result gives 200 with no body. A false result gives 400 whose body is the
            // submitted settings, not an error description.
            return OkOrBadRequest(result, logSettings);
        }

        [HttpPost("resetCultureInfo")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(ErrorModel), 400)]
        [ProducesResponseType(typeof(ErrorModel), 404)]
        [AuthorizeLocalhost()]
        public IActionResult ResetCultureInfo()
        {
            // Discards cached culture-related information so that it is loaded again on next use.
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
            return Ok();
        }

        [NonAction]
        private IActionResult OkOrNoContent<T>(T obj) where T : class
        {
            if (obj == null)
                return NoContent();
            return Ok(obj);
        }

        [NonAction]
        private IActionResult OkOrBadRequest<T>(bool condition, T badRequestObj)
        {
            if (condition)
                return Ok();
            return BadRequest(badRequestObj);
        }
    }
}
