/*
 * One named string value inside a log record; ILogger.CreateLogParameter defaults AdditionalInfo
 * to null.
 */
namespace Net.Tortevik.DorneDex.Log.Core {
	public interface ILogParameter {
		string Name { get; set; }
		string Value { get; set; }
		string AdditionalInfo { get; set; }
	}
}
