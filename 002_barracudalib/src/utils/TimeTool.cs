using System;

namespace barracudalib.utils
{
    /// <summary>
    /// The trial clock: counts the evaluation period from the installation time that RegistryUtil's
    /// default key holds, with the time server's time as now, never the local clock.
    /// </summary>
    public class TimeTool
    {
        private TimeSpan evaluationPeriod;
        private string timeServer;

        public TimeTool(TimeSpan evaluationPeriod, string timeServer)
        {
            this.evaluationPeriod = evaluationPeriod;
            this.timeServer = timeServer;
        }

        /// <summary>
        /// The evaluation period less the days since installation; negative once it has run out.
        /// </summary>
        public double RemainingDays
        {
            get
            {
                NTPClient ntpClient = new NTPClient(timeServer);
                ntpClient.Connect(false);
                DateTime installationTime = new RegistryUtil().GetInstallationTime();
                return (evaluationPeriod - (ntpClient.ReferenceTimestamp - installationTime)).TotalDays;
            }
        }
    }
}
