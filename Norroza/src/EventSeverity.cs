namespace Norroza
{
    /// <summary>
    /// Contains the severity associated with an Event.
    /// </summary>
    public enum EventSeverity
    {
        /// <summary>
        /// The values from Critical onward are powers of two, 4 and 8, not the next integers in
        /// sequence.
        /// </summary>
        Information = 0,
        
        Warning = 1,
        
        Error = 2,
        
        Critical = 4,
        
        Failure = 8
    }
}
