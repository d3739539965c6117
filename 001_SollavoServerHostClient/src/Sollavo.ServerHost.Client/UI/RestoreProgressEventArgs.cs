/*
 * Immutable payload for one restore progress event: an overall Type plus optional section data.
 * DatabaseRestorerProgressViewModel applies section changes only when both SectionName and
 * SectionEventType are set, and reads SectionTotalItems only for TotalItems events, so the
 * defaults yield an overall-only event.
 */
using System;
using Sollavo.UI.Wpf.UI.Progress;

namespace Sollavo.ServerHost.Client.UI
{
    public class RestoreProgressEventArgs : EventArgs
    {
        public RestoreProgressEventArgs(RestoreProgressEventType type, string sectionName=null, SectionProgressEventType? sectionEventType = null, int sectionTotalItems = 0)
        {
            SectionTotalItems = sectionTotalItems;
            SectionEventType = sectionEventType;
            SectionName = sectionName;
            Type = type;
        }

        public RestoreProgressEventType Type
        {
            get;
            private set;
        }

        public string SectionName
        {
            get;
            private set;
        }

        public SectionProgressEventType? SectionEventType
        {
            get;
            private set;
        }

        public int SectionTotalItems
        {
            get;
            private set;
        }
    }
}
