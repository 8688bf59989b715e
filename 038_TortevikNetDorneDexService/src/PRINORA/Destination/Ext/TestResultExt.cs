/*
 * Converts a destination TestResult into the TestResultInfo data contract.
 */
using Net.Tortevik.DorneDex.Destination.Core;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination.Ext
{
    internal static class TestResultExt
    {
        public static TestResultInfo ToTestResultInfo(this TestResult testResult)
        {
            // IsSuccess is true only for TestStatus.Ok, and every other status maps to false.
            // Message and Data are assigned as they are.
            return new TestResultInfo
            {
                IsSuccess = testResult.Status == TestStatus.Ok,
                Message = testResult.Message,
                Data = testResult.Data
            };
        }
    }
}
