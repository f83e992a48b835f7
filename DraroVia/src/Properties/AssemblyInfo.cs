using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("MetricsStore.Security.Test")]
