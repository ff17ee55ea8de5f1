namespace Starcounter.Database.HostedService
{
    public class ServiceOptions
    {
        /// <summary>
        /// The database folder.
        /// </summary>
        public string DatabasePath { get; set; }

        /// <summary>
        /// -1 starts the database normally. 0 or more starts it in standby, pumping the
        /// transaction log every PumpInterval seconds when above 0.
        /// </summary>
        public int PumpInterval { get; set; } = -1;
    }
}
