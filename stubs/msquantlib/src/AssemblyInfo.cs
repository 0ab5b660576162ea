// Stand-in for the native quantitation library: only the SWIG wrapper assembly calls into it.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("quasanix.msquantlib")]
