/*
 * Carries one scheduled service from the server; MergeRouteStopsAsync copies each field into an
 * EligibleService before attaching it to a stop.
 */
namespace MELREVIO.Models
{
    public class ScheduledService
    {
        /// <summary>
        /// Together with ContractID, identifies which existing stop a service belongs to.
        /// </summary>
        public int WoID { get; set; }
        public int CrewID { get; set; }
        public int ContractID { get; set; }
        public string ContractCode { get; set; }
        public int JobTypeID { get; set; }
        public string JobType { get; set; }
        /// <summary>
        /// A value above zero renumbers an existing stop; zero lets a new stop take one more than
        /// the highest number below 99.
        /// </summary>
        public int StopNo { get; set; }
        public string ServiceFor { get; set; }
        public string Instructions { get; set; }
        public string Reference { get; set; }
        public string StopDescription { get; set; }
        public int SiteID { get; set; }
        public string SiteDirections { get; set; }
        public string SiteNotes { get; set; }
        public string JobAddress { get; set; }
        public int SvcVisitID { get; set; }
        public int BudgetID { get; set; }
        public int VisitNo { get; set; }
        public string SvcCode { get; set; }
        public int GroupType { get; set; }
        public string Task { get; set; }
        public string ServiceInstructions { get; set; }
        public decimal BudgetHrs { get; set; }
        public string ServiceDescription { get; set; }
    }
}
