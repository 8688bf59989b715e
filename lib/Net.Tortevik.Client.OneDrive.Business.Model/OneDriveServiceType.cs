using System.Runtime.Serialization;

namespace Net.Tortevik.Client.OneDrive.Business.Model
{
	/// <summary>
	/// Which service issued a personal OneDrive token, and so which sign-in renews it and which API
	/// the destination talks to: Live Connect (Default), Microsoft Graph with the confidential
	/// client (Graph) or with the public client (Graph2). The second names are those of the
	/// sign-in data.
	/// </summary>
	[DataContract]
	public enum OneDriveServiceType : byte
	{
		[EnumMember]
		Default = 0,
		[EnumMember]
		Graph = 1,
		[EnumMember]
		Graph2 = 2,

		LiveConnect = Default,
		AzureActiveDirectory = Graph,
		OneDriveForBusiness = Graph2
	}
}
