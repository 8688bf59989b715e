/*
 * Reads a permissions XML element into PermissionsInfo objects and turns them into user-facing
 * violation messages. The element holds a Plan child and a Job child; Job carries attributes such
 * as Id, AgentId, DeletedAt and Version plus Features/Feature and Destinations/Destination lists,
 * each destination with its own Features/Feature list. Parsing does not throw on missing or
 * malformed attributes, because the typed attribute helpers fall back to defaults.
 * GetPermissionsViolations then checks plan limits and used-but-disallowed features and
 * destinations, looking destinations up in the job's configuration to name them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Destination.Defs;
using Net.Tortevik.DorneDex.Job.Business.Common.Destination;
using Net.Tortevik.DorneDex.Job.Business.Common.Permissions;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Provider.Context;

namespace Net.Tortevik.DorneDex.Job.Core.Ext
{
	public static class JobPermissionsExt
	{
		/// <summary>
		/// Used as a relative XPath, so only direct child elements named Job match.
		/// </summary>
		private const string JobNodeName = "Job";

		/// <summary>
		/// A missing Job node gives an empty JobPermissionsInfo rather than null, so JobPermissions
		/// can be read without a null check.
		/// </summary>
		internal static PermissionsInfo GetPermissionsInfo( this XmlElement permissions )
		{
			return new PermissionsInfo
			{
				PlanPermissions = GetPlanPermissionsInfo( permissions ),
				JobPermissions  = permissions.SelectSingleNode( JobNodeName )?.GetJobPermissionsInfo() ?? new JobPermissionsInfo()
			};
		}

		/// <summary>
		/// Null when the Job node, the AgentId attribute or a parseable integer is absent; e.g.
		/// AgentId="12" gives 12, AgentId="x" gives null.
		/// </summary>
		public static int? GetAgentId( this XmlElement permissions )
		{
			var nodeValue = permissions.SelectSingleNode( JobNodeName )?.Attributes?[ "AgentId" ]?.Value;
			if( string.IsNullOrEmpty( nodeValue ) || !int.TryParse( nodeValue, out int agentId ) )
				return null;

			return agentId;
		}

		/// <summary>
		/// DateTime.TryParse uses the current culture here, so which DeletedAt text parses depends
		/// on machine settings.
		/// </summary>
		public static System.DateTime? GetJobDeleteDate( this XmlElement permissions )
		{
			var nodeValue = permissions.SelectSingleNode( JobNodeName )?.Attributes?[ "DeletedAt" ]?.Value;
			if( string.IsNullOrEmpty( nodeValue ) || !System.DateTime.TryParse( nodeValue, out var deletedAt ) )
				return null;

			return deletedAt;
		}

		/// <summary>
		/// int.TryParse fails on a null value, so a missing Version attribute also yields null.
		/// </summary>
		public static int? GetJobVersion( this XmlElement permissions )
		{
			var jobNode = permissions.SelectSingleNode( JobNodeName );

			return jobNode?.Attributes != null
				? ( int.TryParse( jobNode.Attributes[ "Version" ]?.Value, out int version ) ? new int?( version) : null )
				: null;
		}

		/// <summary>
		/// Without a Plan node or without its attributes the result has only IsAllowed set to true.
		/// </summary>
		private static PlanPermissionsInfo GetPlanPermissionsInfo( this XmlElement permissions )
		{
			var planNode = permissions.SelectSingleNode( "Plan" );
			if( planNode != null )
			{
				var attributes = planNode.Attributes;
				if( attributes != null )
				{
					// IsAllowed defaults to true when absent or unparseable, while missing limits
					// become 0; usage counts come from a nested Using child. A missing limit
					// therefore counts as exceeded by any nonzero usage, e.g. ServerCount 1
					// against ServerLimit 0.
					return new PlanPermissionsInfo
					{
						PlanId = GetAttributeIntValue( attributes, "Id" ),
						Name = GetAttributeStringValue( attributes, "Name" ),
						ServerLimit = GetAttributeIntValue( attributes, "ServerLimit" ),
						DatabaseLimit = GetAttributeIntValue( attributes, "DatabaseLimit" ),
						IsAllowed = GetAttributeBoolValue( attributes, "IsAllowed", true ),
						ServerCount = planNode.SelectSingleNode( "Using" )?.Attributes is XmlAttributeCollection usingAttributes
							? GetAttributeIntValue( usingAttributes, "ServerCount" )
							: 0,
						DatabaseCount = planNode.SelectSingleNode( "Using" )?.Attributes is XmlAttributeCollection usingAttrs
							? GetAttributeIntValue( usingAttrs, "DatabaseCount" )
							: 0
					};
				}
				return new PlanPermissionsInfo{ IsAllowed = true };
			}
			return new PlanPermissionsInfo{ IsAllowed = true };
		}

		/// <summary>
		/// A Job node without attributes still has its features and destinations read; only JobId
		/// falls back to 0.
		/// </summary>
		private static JobPermissionsInfo GetJobPermissionsInfo( this XmlNode node )
		{
			var attributes = node.Attributes;
			return new JobPermissionsInfo
			{
				JobId = attributes == null ? 0 : GetAttributeIntValue( attributes, "Id" ),
				JobFeatures = node.GetJobFeatureInfos(),
				DestinationPermissions = node.GetDestinationPermissionsInfos()
			};
		}

		/// <summary>
		/// No Features/Feature nodes gives an empty array, not null.
		/// </summary>
		private static JobFeatureInfo[] GetJobFeatureInfos( this XmlNode node )
		{
			var list = new List<JobFeatureInfo>();

			var hitch = node.SelectNodes( "Features/Feature" );
			if( hitch != null )
			{
				for( int i = 0; i < hitch.Count; i++ )
				{
					var jobFeatureInfo = hitch[ i ].ToJobFeature();
					list.Add( jobFeatureInfo );
				}
			}

			return list.ToArray();
		}

		/// <summary>
		/// A feature element without attributes becomes a default JobFeatureInfo; missing IsUsed
		/// and IsAllowed read as false.
		/// </summary>
		private static JobFeatureInfo ToJobFeature( this XmlNode node )
		{
			var attributes = node.Attributes;
			return attributes == null ? new JobFeatureInfo() : new JobFeatureInfo
			{
				Id = GetAttributeShortValue( attributes, "Id" ),
				IsUsed = GetAttributeBoolValue( attributes, "IsUsed" ),
				IsAllowed = GetAttributeBoolValue( attributes, "IsAllowed" )
			};
		}

		private static DestinationPermissionsInfo[] GetDestinationPermissionsInfos( this XmlNode node )
		{
			var list = new List<DestinationPermissionsInfo>();

			var destinations = node.SelectNodes( "Destinations/Destination" );
			if( destinations != null )
			{
				for( int i = 0; i < destinations.Count; i++ )
				{
					var jobFeatureInfo = destinations[ i ].ToDestinationPermissionsInfo();
					list.Add( jobFeatureInfo );
				}
			}

			return list.ToArray();
		}

		/// <summary>
		/// The XML id is wrapped in a DestinationId with 0 as its first constructor argument, and
		/// GetPermissionsViolations compares it with the job's destination configuration ids.
		/// </summary>
		private static DestinationPermissionsInfo ToDestinationPermissionsInfo( this XmlNode node )
		{
			var attributes = node.Attributes;
			return attributes == null ? new DestinationPermissionsInfo() : new DestinationPermissionsInfo
			{
				DestinationId = new DestinationId( 0, GetAttributeIntValue( attributes, "Id" ) ),
				DestinationType = GetAttributeShortValue( attributes, "Type" ),
				IsUsed = GetAttributeBoolValue( attributes, "IsUsed" ),
				IsAllowed = GetAttributeBoolValue( attributes, "IsAllowed" ),
				DestinationFeatures = node.GetDestinationFeatureInfos()
			};
		}

		private static DestinationFeatureInfo[] GetDestinationFeatureInfos( this XmlNode node )
		{
			var list = new List<DestinationFeatureInfo>();

			var features = node.SelectNodes( "Features/Feature" );
			if( features != null )
			{
				for( int i = 0; i < features.Count; i++ )
				{
					list.Add( features[ i ].ToDestinationFeatureInfo() );
				}
			}

			return list.ToArray();
		}

		private static DestinationFeatureInfo ToDestinationFeatureInfo( this XmlNode node )
		{
			var attributes = node.Attributes;
			return attributes == null ? new DestinationFeatureInfo() : new DestinationFeatureInfo
			{
				Id = GetAttributeShortValue( attributes, "Id" ),
				IsUsed = GetAttributeBoolValue( attributes, "IsUsed" ),
				IsAllowed = GetAttributeBoolValue( attributes, "IsAllowed" )
			};
		}

		private static string GetAttributeStringValue( XmlAttributeCollection attributes, string name )
		{
			return GetAttributeStringValue( attributes, name, null );
		}

		private static string GetAttributeStringValue( XmlAttributeCollection attributes, string name, string defValue )
		{
			var attribute = attributes[name];

			return attribute != null ? attribute.Value : defValue;
		}

		private static int GetAttributeIntValue( XmlAttributeCollection attributes, string name )
		{
			return GetAttributeIntValue( attributes, name, 0 );
		}

		/// <summary>
		/// Missing, empty or unparseable values give defValue, e.g. "42" gives 42 while "4.2", ""
		/// or an out-of-range "99999999999" give the default.
		/// </summary>
		private static int GetAttributeIntValue( XmlAttributeCollection attributes, string name, int defValue )
		{
			int result;
			var attribute = attributes[name];
			if( string.IsNullOrEmpty( attribute?.Value ) )
				result = defValue;
			else if( !int.TryParse( attribute.Value, out result ) )
				result = defValue;

			return result;
		}

		private static short GetAttributeShortValue( XmlAttributeCollection attributes, string name )
		{
			return GetAttributeShortValue( attributes, name, 0 );
		}

		/// <summary>
		/// Values outside the short range, such as "40000", fail TryParse and fall back to
		/// defValue.
		/// </summary>
		private static short GetAttributeShortValue( XmlAttributeCollection attributes, string name, short defValue )
		{
			short result;
			var attribute = attributes[name];
			if( string.IsNullOrEmpty( attribute?.Value ) )
				result = defValue;
			else if( !short.TryParse( attribute.Value, out result ) )
				result = defValue;

			return result;
		}

		private static bool GetAttributeBoolValue( XmlAttributeCollection attributes, string name )
		{
			return GetAttributeBoolValue( attributes, name, false );
		}

		/// <summary>
		/// bool.TryParse accepts only "true" or "false", ignoring case, so "1" or "yes" fall back
		/// to defValue.
		/// </summary>
		private static bool GetAttributeBoolValue( XmlAttributeCollection attributes, string name, bool defValue )
		{
			bool result;
			var attribute = attributes[name];
			if( string.IsNullOrEmpty( attribute?.Value ) )
				result = defValue;
			else if( !bool.TryParse( attribute.Value, out result ) )
				result = defValue;

			return result;
		}

		/// <summary>
		/// Lazily yields one message per violation in this order: disallowed plan, server limit,
		/// database limit, job features, then each destination followed by its features. Nothing is
		/// checked until the caller enumerates the result.
		/// </summary>
		internal static IEnumerable<string> GetPermissionsViolations( this PermissionsInfo info, IJobInfo jobInfo )
		{
			var plan = info.PlanPermissions;
			if( !plan.IsAllowed )
			{
				var productName = ProductInfo.ProductProvider.ProductInfo.ServiceName;
				yield return string.IsNullOrEmpty( plan.Name )
					? string.Format( Strings.Job_PlanIsNotAllowedError1, productName )
					: string.Format( Strings.Job_PlanIsNotAllowedError2, plan.Name, productName );
			}

			// Strictly greater: 3 servers against a limit of 3 passes, 4 is reported.
			if( plan.ServerCount > plan.ServerLimit )
				yield return string.Format( Strings.Job_ServerLimitViolationError2, plan.ServerCount, plan.ServerLimit );

			if( plan.DatabaseCount > plan.DatabaseLimit )
				yield return string.Format( Strings.Job_DatabaseLimitViolationError2, plan.DatabaseCount, plan.DatabaseLimit );

			// Features whose Id has no entry in the name dictionary are skipped without a message.
			var fs = info.JobPermissions.JobFeatures?.Where( x => x.IsUsed && !x.IsAllowed );
			if( fs != null )
			{
				var featureNames = Features.CreateJobFeaturesDictionary();
				foreach( var f in fs )
				{
					if( featureNames.TryGetValue( f.Id, out var tr ) )
						yield return string.Format( Strings.Job_FeaturePlanViolationError1, tr );
				}
			}

			var dsts = info.JobPermissions.DestinationPermissions;
			if( dsts != null )
			{
				foreach( var d in dsts )
				{
					if( d.IsUsed && !d.IsAllowed )
					{
						// A disallowed destination that is not among the job's destinations
						// produces no message.
						JobDestinationData dst = jobInfo.Destinations.FirstOrDefault( x => x.Configuration.Id == d.DestinationId );
						if( dst != null )
						{
							var dname = dst.Configuration.Name;
							var tdname = Destinations.GetDestinationName( d.DestinationType );
							yield return string.Format( Strings.Job_DestinationPlanViolationError2, tdname, dname );
						}
					}

					// Destination features are checked whether or not the destination itself was
					// reported.
					var dfs = d.DestinationFeatures;
					if( dfs != null )
					{
						// The name dictionary is rebuilt for each destination that has a feature
						// list.
						var featureNames = Features.CreateDestinationFeaturesDictionary();
						foreach( var df in dfs )
						{
							if( !df.IsUsed || df.IsAllowed || !featureNames.TryGetValue( df.Id, out var tr ) )
								continue;

							var tname = Destinations.GetDestinationName( d.DestinationType );
							// Unlike the destination check above, a destination missing from the
							// job still yields a message, with an empty name.
							var dest = jobInfo.Destinations.FirstOrDefault(x => x.Configuration.Id == d.DestinationId);
							var name = dest == null ? string.Empty : dest.Configuration.Name;
							yield return string.Format( Strings.Dst_DestinationFeaturePlanViolationError3, tr, tname, name);
						}
					}
				}
			}
		}
	}
}
