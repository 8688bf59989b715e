using System;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Tools;
using Xunit;

namespace Tests.Defs
{
	public class ExceptionInfoTests
	{
		[Fact]
		public void Codes_WriteAsSourceIdCategory()
		{
			// The category part is left out when none is given.
			Assert.Equal("APP-8002-2", new ExceptionInfo("APP", 8002, 2).ToString());
			Assert.Equal("JOB-2010", new ExceptionInfo("JOB", 2010).ToString());
			// A destination code puts the destination number between the source and the id.
			Assert.Equal("DST-3-1101-100", MessageResource.CreateDestinationExceptionInfo(3, (int)MessageId.JobDestinationError, 100).ToString());
			Assert.Equal("", ExceptionInfo.GetEmpty().ToString());
		}

		/// <summary>
		/// Without a {0} placeholder the code is appended in brackets.
		/// </summary>
		[Theory]
		[InlineData("Job closed.", "Job closed. [JOB-2010]")]
		[InlineData("Job closed: {0}.", "Job closed: JOB-2010.")]
		public void FormatMessage_PutsTheCodeInOrAfterTheText(string template, string expected)
		{
			Assert.Equal(expected, new ExceptionInfo("JOB", 2010).FormatMessage(template));
		}

		[Fact]
		public void DorneDexException_KeepsItsCodeAndFullMessage()
		{
			var error = new DorneDexException(MessageResource.CreateJobExceptionInfo(2005, 60), "outer", new InvalidOperationException("inner"));

			Assert.Equal("JOB-2005-60", error.Info.ToString());
			Assert.Equal("outer > inner", error.GetFullMessage());
			// The argument caps how many levels of the message chain are joined.
			Assert.Equal("outer", error.GetFullMessage(1));
		}
	}
}
