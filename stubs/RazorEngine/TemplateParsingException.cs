// Stand-in for RazorEngine (not served by NuGet): the error a template that cannot be read or run gives.
using System;

namespace RazorEngine.Templating
{
	public class TemplateParsingException : Exception
	{
		public TemplateParsingException(string message) : base(message) { }
	}
}
