using System.Runtime.CompilerServices;

// The tests reach the internal save and load paths (sequence tags) the program uses.
[assembly: InternalsVisibleTo("PurifierApi.Tests")]
