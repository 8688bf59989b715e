// Stand-in for RazorEngine (not served by NuGet): the template service's calls that the code makes.
using System;

namespace RazorEngine.Templating
{
	public interface IRazorEngineService
	{
		bool IsTemplateCached(string name, Type modelType);
		void Compile(string templateSource, string name, Type modelType);
		string Run(string name, Type modelType, object model);
	}
}
