/// <summary>
/// Single-callback contract, OnScriptReload, for objects that react to a script reload.
/// </summary>
public interface IScriptReloadListener {
    void OnScriptReload();
}
