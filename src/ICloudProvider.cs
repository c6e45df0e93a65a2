/// <summary>
/// Cloud backend contract: Init takes callbacks, and values are set, read and removed by string
/// key.
/// </summary>
public interface ICloudProvider {

    void OnEnable();
    void OnDisable();

    void Init( CloudProviderCallbacks callbacks );

    void ShowDebugInfo();

    void SetValue( string key, string value );
    string GetValue( string key );
    void Remove( string key );

}
