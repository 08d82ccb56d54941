namespace Rendario.Logging
{
    /// <summary>
    /// Writes the engine's trace lines; a caller sees them by adding a
    /// <see cref="System.Diagnostics.TraceListener"/>.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Hands the message to <see cref="System.Diagnostics.Trace.WriteLine(string)"/>.
        /// </summary>
        /// <param name="message">The line to trace.</param>
        public static void Trace(string message)
        {
            System.Diagnostics.Trace.WriteLine(message);
        }
    }
}
