// Namespaces that the REST provider files import without using any of their types.
namespace DraroVia.Common.InterfaceProvider.Rest.Services { }
namespace DraroVia.Common.Data.Json.Deserializer { }
namespace DraroVia.Common.Misc { }
namespace DraroVia.Common.Services.Authenticate { }
namespace DraroVia.Common.Authentication.Exceptions { }
namespace DraroVia.Common.Authentication.Configuration { }
namespace DraroVia.Common.DTO.Configuration { }
