namespace JallaDex
{
    /// <summary>
    /// AllOrNothing takes nothing unless the whole amount is there; AcceptPartAmount takes what there is.
    /// </summary>
    public enum TakeAmountMode
    {
        AllOrNothing,
        AcceptPartAmount
    }
}
