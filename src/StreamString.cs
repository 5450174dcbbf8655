namespace FM220_SDK_service
{
    /// <summary>
    /// The text stream over a named pipe that PipeClnt holds; nothing here reads or writes it yet.
    /// </summary>
    public class StreamString
    {
    }
}
