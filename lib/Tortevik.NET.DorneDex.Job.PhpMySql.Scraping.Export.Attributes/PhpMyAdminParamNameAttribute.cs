using System;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export.Attributes
{
	/// <summary>
	/// The name phpMyAdmin's export form (and mysqldump's --compatible) gives an option value or
	/// export option; read back by Extensions.GetParamName and ExportHelper.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
	public class PhpMyAdminParamNameAttribute : Attribute
	{
		public PhpMyAdminParamNameAttribute(string paramName)
		{
			ParamName = paramName;
		}

		public string ParamName { get; }
	}
}
