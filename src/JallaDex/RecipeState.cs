namespace JallaDex
{
    /// <summary>
    /// Research, then Design, then Final; saved as a number inside recipe JSON.
    /// </summary>
    public enum RecipeState
    {
        Research,
        Design,
        Final
    }
}
