namespace JallaDex
{
    public enum TakeAmountMode
    {
        AllOrNothing,
        AcceptPartAmount
    }
}
