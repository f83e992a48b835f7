/*
 * Exposes two POST endpoints under api/v1/metrics that pass request bodies to the IMetricService
 * supplied by the base controller. The root route stores a batch of Telegraf metrics, and the
 * query route reads stored metrics back. Neither action checks or changes the body itself, so
 * results and errors come from the service.
 */
using Microsoft.AspNetCore.Mvc;
using NLog;
using DraroVia.Common;
using DraroVia.Common.InterfaceProvider.Rest.Controllers;
using DraroVia.Common.Log;
using MiveRel.MetricsStore.InterfaceProvider.DataServices;
using MiveRel.MetricsStore.InterfaceProvider.Models;
using MiveRel.MetricsStore.Performance.Client.DTO.Rest;
using DraroVia.Common.InterfaceProvider.Rest.DataServices;
using System;
using System.ComponentModel.DataAnnotations;
using DraroVia.Common.Data.Model;

namespace MiveRel.MetricsStore.InterfaceProvider.Controllers
{
    [Route("api/v1/metrics")]
    public class MetricsController : ModelController<IMetricService>
    {
        private readonly Logger _logger = PlatformLogManager.GetDefaultLogger();

        public MetricsController(IPlatform platform, IDataServiceRepository repository) : base(platform, repository, new ServiceRoot())
        {
        }


        // Sends metrics which was gotten from Telegraf to TSDB
        [HttpPost]
        [Produces("application/json")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(string), 400)]
        [ProducesResponseType(typeof(string), 500)]
        public IActionResult SaveMetrics([FromBody][Required] SaveTelegrafMetricsRequest saveMetricsRequest)
        {
            // Returns 200 with an empty body once the call returns. Any exception the service
            // throws is not caught here and reaches the framework.
            Service.SaveMetrics(saveMetricsRequest);

            return Ok();
        }


        [HttpPost("query")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(string), 400)]
        [ProducesResponseType(typeof(string), 500)]
        public IActionResult GetMetrics([FromBody][Required] GetTelegrafMetricsRequest getMetricsRequest)
        {
            try
            {
                var rv = Service.GetMetrics(getMetricsRequest);

                return OkOrNotFound(rv);
            }
            catch (Exception ex)
            {
                // Logs the requested resource group for context, then rethrows with throw; so the
                // original stack trace is kept. For example, a non-localhost host raises
                // InvalidOperationException in MetricService and ends up here.
                _logger.Error(ex, $"Error getting {getMetricsRequest.ResourceGroup} metrics!");
                throw;
            }
        }
    }
}
