// Stand-in for RazorEngine (not served by NuGet): keeps compiled templates by name and model type.
using System;
using System.Collections.Concurrent;

namespace RazorEngine.Templating
{
	public class RazorEngineService : IRazorEngineService
	{
		private readonly ConcurrentDictionary<Tuple<string, Type>, RazorTemplate> _cache = new ConcurrentDictionary<Tuple<string, Type>, RazorTemplate>();

		public bool IsTemplateCached(string name, Type modelType)
		{
			return _cache.ContainsKey(Tuple.Create(name, modelType));
		}

		public void Compile(string templateSource, string name, Type modelType)
		{
			// Only parsed; RazorEngine compiles the template to C# here.
			_cache[Tuple.Create(name, modelType)] = RazorTemplate.Parse(templateSource);
		}

		public string Run(string name, Type modelType, object model)
		{
			RazorTemplate template;
			if (!_cache.TryGetValue(Tuple.Create(name, modelType), out template))
				throw new InvalidOperationException("No template is compiled under the name \"" + name + "\".");
			return template.Render(model);
		}
	}
}
