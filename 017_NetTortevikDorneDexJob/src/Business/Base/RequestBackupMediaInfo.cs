/*
 * Carries the parameters of a request for backup media information: the path, the database name,
 * and whether a hash and the last bin log should be included.
 */
namespace Net.Tortevik.DorneDex.Job.Business.Base
{
    public class RequestBackupMediaInfo
    {
        public string Path { get; set; }

        public string DatabaseName { get; set; }

        public bool WithDatabaseHash { get; set; }

        public bool WithLastBinLog { get; set; }

        public override string ToString()
        {
            // Produces, for example, Path:x; DatabaseName:y; WithDatabaseHash:True;
            // WithLastBinLog:False, with the booleans written as True or False.
            return "Path:" + this.Path +
                    "; DatabaseName:" + this.DatabaseName +
                    "; " + string.Format("{0}:{1}; {2}:{3}", "WithDatabaseHash", this.WithDatabaseHash, "WithLastBinLog", this.WithLastBinLog);
        }
    }
}
