/*
 * Generic controller base that resolves its typed data service from the injected repository. The
 * lookup happens lazily on first use of Service and is cached for the controller instance. When no
 * service of that type is found, the lookup throws UnauthorizedAccessException. The repository is
 * the same for every user.
 */
using System;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;

using DraroVia.Common.Data.Json.Deserializer;
using DraroVia.Common.Data.Model;
using DraroVia.Common.DTO;
using DraroVia.Common.InterfaceProvider.Rest.DataServices;


namespace DraroVia.Common.InterfaceProvider.Rest.Controllers
{
    /// <summary>
    /// Provides common data-model routines for accessing object models
    /// </summary>
    public abstract class ModelController<TModelService> : RestController  where TModelService : IDataService
    {
        private TModelService _modelUserService;
        private readonly IDataServiceRepository _userServicesRepository;


        protected ModelController(IPlatform platform, IDataServiceRepository repository, ModelObject root) : base(platform, root)
        {
            this._userServicesRepository = repository;
        }
        
        protected TModelService Service
        {
            get
            {
                return this.GetService();
            }
        }

        /// <summary>
        /// Gets the repository for this instance
        /// </summary>
        protected IDataServiceRepository Repository => GetRepository(this.CurrentUserId);

        private TModelService GetService()
        {
            if (_modelUserService != null)
                return _modelUserService;

            // The repository returns object. The dynamic cast converts it to TModelService at
            // runtime. A null repository leaves the field null, which leads to the exception
            // below.
            _modelUserService = (dynamic)this.Repository?.GetService(typeof(TModelService));

            // The message names the user's Uid, or else the raw JWT token, or else "undefined".
            // Reading CurrentUser here can trigger a token lookup through the authorization
            // service.
            if (_modelUserService == null)
                throw new UnauthorizedAccessException("Operation not allowed for user [ID:'" +
                                                      (this.CurrentUser?.Uid ?? GetJwtToken() ?? "undefined") + "']");

            return _modelUserService;
        }

        /// <summary>
        /// Retrieves the data service repository for this instance
        /// </summary>
        /// <param name="userId">a hint to retrieve the service that belongs to this user</param>
        /// <returns>A repository containing the user service instance</returns>
        protected IDataServiceRepository GetRepository(string userId)
        {
            // userId does not affect the result; every caller gets the repository passed to the
            // constructor.
            return this._userServicesRepository;
        }

        [NonAction]
        public IActionResult NotImplementedRequest(string route)
        {
            // Returns a bare 501 with no ErrorModel body, unlike
            // ApiController.NotImplementedRequest().
            return StatusCode(501);
        }

        [NonAction]
        protected IActionResult OkOrNotFound<T>(T result, object notFoundValue = null) where T : class
        {
            // A null result gives 404 with notFoundValue as the body; any other result gives 200
            // with the result.
            if ( result == null )
            {
                return NotFound(notFoundValue);
            }

            return Ok(result);
        }
    }
}
