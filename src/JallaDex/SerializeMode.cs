namespace JallaDex
{
    /// <summary>
    /// What Node.Serialize does with the node's saved prefs: read them, write them, or delete them.
    /// </summary>
    public enum SerializeMode
    {
        Load,
        Save,
        Clear
    }
}
