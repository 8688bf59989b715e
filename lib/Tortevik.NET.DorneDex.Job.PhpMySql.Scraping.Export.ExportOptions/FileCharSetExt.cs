namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.ExportOptions
{
	/// <summary>The charset name phpMyAdmin's export form takes for a <see cref="FileCharSet"/>.</summary>
	public static class FileCharSetExt
	{
		public static string GetName(this FileCharSet charSet)
		{
			return charSet.GetParamName();
		}
	}
}
