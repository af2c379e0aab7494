/*
 * Counts work done against a total and sends an Info message through a registered callback each
 * time the count reaches the next reporting threshold.
 */
namespace ElbeRen
{
    public class ProgressReporter
    {
        string activity;
        string units;
        int totalCount;
        int currentCount;
        int countWhenNextToDisplay;
        int reportingIntervall;
        ProgressOutletString progressOutletString;

        public ProgressReporter(string anActivity, string theUnits)
        {
            activity = anActivity;
            units = theUnits;
        }

        /// <summary>
        /// Register a callback for who wants the progress reported
        /// </summary>
        /// <param name="aProgressOutletString"></param>
        public void RegisterProgressOutletStringCallback(ProgressOutletString aProgressOutletString)
        {
            progressOutletString = aProgressOutletString;
        }

        public string Activity { get { return activity; } set { activity = value; } }
        public string Units { get { return units; } set { units = value; } }
        public int TotalCount { get { return totalCount; } set { totalCount = value; } }
        public int CurrentCount { get 
        { return currentCount; }
            set
                {
                    currentCount = value;
                    if (currentCount >= countWhenNextToDisplay)
                    {
                        // The threshold moves one interval per report: with interval 100, setting
                        // 250 reports and moves it from 100 to 200, so setting 260 reports again.
                        // If the interval is never set it is 0, and every non-negative set
                        // reports.
                        countWhenNextToDisplay += reportingIntervall;
                        ReportProgress();
                    }
                }
        }
        public int ReportingIntervall { get { return reportingIntervall; }
            set
            {
                reportingIntervall = value;
                // Set the interval before counting, since the first threshold is taken from the
                // count at this moment.
                countWhenNextToDisplay = currentCount + reportingIntervall;
            }
        }

        private void ReportProgress()
        {
            if (progressOutletString != null)
            {
                // Reads, for example, Loading (250/1000 [files]).
                string report = activity + " (" + currentCount.ToString() + "/" + totalCount.ToString() + " [" + units + "])";
                progressOutletString(MessageHandler.MessageEventTypes.Info, report);
            }
        }
    }
}
