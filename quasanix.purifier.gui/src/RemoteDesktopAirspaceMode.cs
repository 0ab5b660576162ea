/// <summary>
/// How the airspace decorators behave in a remote desktop session (PurifierGlobals.RemoteSessionAirspaceMode):
/// redirected and visible, or one of the other modes the decorators test for.
/// </summary>
public enum RemoteDesktopAirspaceMode
{
    REDIRECTED_VISIBLE,
    None,
    Mixed,
    ScanView,
    Never,
    PREVENT_CLIENT_REDIRECTION
}
