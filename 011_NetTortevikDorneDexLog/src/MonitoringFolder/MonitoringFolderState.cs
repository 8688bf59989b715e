/*
 * Holds the newest sent date and a recreate flag. ToString prints them in a JSON-like form, with
 * the date in the u pattern and no conversion to UTC.
 */
namespace Net.Tortevik.DorneDex.Log.MonitoringFolder
{
    using System;

    public class MonitoringFolderState
    {
        public DateTime MaxSentDate { get; set; }

        public bool Recreate { get; set; }

        public override string ToString()
        {
            return $"{{{nameof(this.Recreate)}: \"{this.Recreate}\", {nameof(this.MaxSentDate)}: \"{this.MaxSentDate:u}\"}}";
        }
    }
}
