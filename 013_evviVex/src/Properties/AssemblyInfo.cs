using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ixriTo.Tests")]
