using System.Reflection;

[assembly: AssemblyVersion("3.4.6.1")]
