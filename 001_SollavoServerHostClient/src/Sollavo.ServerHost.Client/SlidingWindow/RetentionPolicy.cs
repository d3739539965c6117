/*
 * Settings for a per-section retention job: how many items to keep, how often to run, plus when it
 * last ran and its last error. Equals compares only Keep, Frequency and SectionName, ignoring the
 * runtime state, and Id is built from SectionName, so two policies for one section share an Id.
 */
using System;

namespace Sollavo.ServerHost.Client.SlidingWindow
{
    public class RetentionPolicy : IEquatable<RetentionPolicy>
    {
        public string Id
        {
            get { return "RetentionPolicy/{0}".FormatWith(SectionName); }
        }

        public int Keep { get; set; }
        public TimeSpan Frequency { get; set; }
        public DateTimeOffset LastExecutedAt { get; set; }
        public string SectionName { get; set; }
        public Exception LastException { get; set; }

        public bool Equals(RetentionPolicy other)
        {
            if (Keep != other.Keep)
            {
                return false;
            }

            if (Frequency != other.Frequency)
            {
                return false;
            }

            if (SectionName != other.SectionName)
            {
                return false;
            }

            return true;
        }
    }
}
