namespace JallaDex
{
    public enum SerializeMode
    {
        Load,
        Save,
        Clear
    }
}
