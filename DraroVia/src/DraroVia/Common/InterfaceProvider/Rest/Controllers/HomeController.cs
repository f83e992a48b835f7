/*
 * Minimal controller whose Index action always answers 200 OK with no body, whatever url holds.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using DraroVia.Common.InterfaceProvider.Rest.Services;

namespace DraroVia.Common.InterfaceProvider.Rest.Controllers
{
    public class HomeController : ApiController
    {
        public IActionResult Index(string url)
        {
            return this.Ok();
        }
    }
}
