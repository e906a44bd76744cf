namespace MELREVIO.Models
{
    /// <summary>
    /// This class provides constants for properly typing a values for StopService Job Report Status
    /// </summary>
    public static class StopServiceJrStatus
    {
        /// <summary>
        /// Stored as StopService status text; values must match saved rows exactly.
        /// </summary>
        public static string skipped = "Skipped";
        public static string partial = "Partial";
        public static string complete = "Completed";
    }
}
