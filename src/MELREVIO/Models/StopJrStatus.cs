namespace MELREVIO.Models
{
    /// <summary>
    /// This class provides constants for properly typing a values for RouteStop Job Report Status
    /// </summary>
    public static class StopJrStatus
    {
        /// <summary>
        /// These strings are stored in RouteStop.Status and compared by exact, case-sensitive
        /// equality in the repository, so changing a value orphans rows already saved.
        /// </summary>
        public static string pending = "Pending";
        public static string open = "Open";
        public static string partial = "Partial";
        public static string inprocess = "In-Process";
        public static string complete = "Completed";
        public static string skipped = "Skipped";
        public static string accepted = "Accepted";
    }
}
