// Stand-in placeholders for Microsoft.DwayneNeed's Shell, User32 and Win32 namespaces, which the
// desktop program only names in usings.
namespace Microsoft.DwayneNeed.Shell { public static class ShellItemHelper { } }
namespace Microsoft.DwayneNeed.User32 { public enum WindowStyleFlags { None } }
namespace Microsoft.DwayneNeed.Win32 { public static class HandleMacros { } }
