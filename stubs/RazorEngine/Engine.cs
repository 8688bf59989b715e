// Stand-in for RazorEngine (not served by NuGet): Engine.Razor, the service the notification and mail
// report builders compile and run their templates through. See RazorTemplate.cs for what it renders.
using RazorEngine.Templating;

namespace RazorEngine
{
	public static class Engine
	{
		public static IRazorEngineService Razor { get; } = new RazorEngineService();
	}
}
