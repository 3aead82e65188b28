using System.Runtime.CompilerServices;

// The launcher's tests reach its internal button types and settings.
[assembly: InternalsVisibleTo("ElraLia.Estimate.Launcher.Tests")]
