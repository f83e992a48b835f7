// Namespaces that the platform files import without using any of their types.
namespace DraroVia.Common.Exceptions { }
namespace DraroVia.Common.Extensions { }
