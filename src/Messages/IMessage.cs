namespace Messages
{
    /// <summary>
    /// Marks a type that can travel through an EventStream. Its ToString is the text written to
    /// the stream's log.
    /// </summary>
    public interface IMessage
    {
    }
}
