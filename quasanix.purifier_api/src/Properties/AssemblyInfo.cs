using System.Reflection;
using System.Runtime.CompilerServices;

// The desktop program's CheckPurifierAPIVersion (009) requires the API at 2.8.3.242 or later, up to 2.8.99.
[assembly: AssemblyVersion("2.8.3.242")]

// The tests reach the internal save and load paths (sequence tags) the program uses.
[assembly: InternalsVisibleTo("PurifierApi.Tests")]
