/*
 * Tags a property with a required parameter name and optional alternate and short names. A
 * property can carry at most one.
 */
using System;

namespace DorneDex.Job.PostgreSql.Business {
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class PgDumpParameterAttribute : Attribute {
		public PgDumpParameterAttribute(string parameterName) {
			ParameterName = parameterName;
		}

		public string ParameterName { get; private set; }
		public string AlternateParameterName { get; set; }
		public string ShortParameterName { get; set; }
	}
}
