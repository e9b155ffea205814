using System.Runtime.CompilerServices;

// The client service's start creates the internal services of this assembly.
[assembly: InternalsVisibleTo("Zentelix.EsClient.Start")]
[assembly: InternalsVisibleTo("Core.Tests")]
