/*
 * Builds a fixed in-memory configuration: one SQL data access entry, five applications wired to
 * each other by reference, the known data access types and the known application types. Objects
 * are reused rather than copied, so several entries point at the same instances.
 */
using System;
using System.Collections.Generic;
using Jalreren.Core.Configuration.Abstract.Application;
using Jalreren.Core.Configuration.Abstract.DataAccess;
using Jalreren.Core.Configuration.Model;
using Jalreren.Core.Configuration.Model.Application;
using Jalreren.Core.Configuration.Model.DataAccess;

namespace Jalreren.Core.Configuration
{
	/// <summary>
	/// Seed
	/// </summary>
	public static class Seed
	{
		public static Model.Configuration GenerateData()
		{
			// This same instance is also placed in DataAccessTypes below, so changes made through
			// ucmsDb.Type show up there as well.
			IDataAccessType sqlProvider = new DataAccessType
			{
				Id = "SQL",
				Name = "Sql Server",
				DataProviderTypes = new List<IDataProviderType> { new DataProviderType { Id = "SQDP1", Name = ".NET Framework Data Provider for SQL Server", AccessInfoKeys = new List<string> { "ConnectionString" } } }
			};

			// AccessInfo is an anonymous object; its ConnectionString property matches the single
			// AccessInfoKeys entry of the SQL provider type above. The entry is shared by two
			// applications, so disposing either one clears the SQL type's provider list for both
			// and for DataAccessTypes.
			IDataAccess ucmsDb = new Model.DataAccess.DataAccess
			{
				Id = "SQL1",
				Name = "UcmsDb",
				Type = sqlProvider,
				AccessInfo = new
				{
					ConnectionString = "Server=sqlhost.example\\SQLINSTANCE,2433;Database=ucms;User Id=<db-user>;Password=<db-password>;Connection Timeout=60;"
				}
			};

			// Has no dependencies and no Options, so Options stays null for this entry.
			IApplication configurationProviderApp = new Model.Application.Application
			{
				Id = "73f39c78-661a-4e8f-ada8-3ad2e10e4a23",
				Name = "Configuration Provider1",
				Backup = null,
				DataAccess = null,
				Port = "39001",
				Protocol = "http",
				Services = null,
				Type = new ApplicationType { Id = "CNP", Name = "Config Provider" },
				Url = "localhost",
				
			};

			// Every Services list only references applications built earlier in this method, so
			// following dependencies never loops back.
			IApplication licenseProviderApp = new Model.Application.Application
			{
				Id = "3cbee26a-Cee0-43fd-b911-8a93eb87b761",
				Name = "License Provider1",
				Backup = null,
				DataAccess = null,
				Port = "39002",
				Protocol = "http",
				Services = new List<IApplication> { configurationProviderApp },
				Type = new ApplicationType { Id = "LIC", Name = "License Provider" },
				Url = "localhost"
			};

			// Each application gets its own new ApplicationType rather than an entry from
			// ApplicationTypes, so match types by Id, not by reference; the Name here can differ
			// from the list entry with the same Id.
			IApplication campaignProviderService = new Model.Application.Application
			{
				Id = "a4b69b64-90dc-4156-9b4c-842dedacae1e",
				Name = "Campaign Provider",
				Backup = null,
				DataAccess = ucmsDb,
				Port = "39003",
				Protocol = "http",
				Services = new List<IApplication> { configurationProviderApp, licenseProviderApp },
				Type = new ApplicationType { Id = "SVC", Name = "Campaign Provider" },
				Url = "localhost"
			};

			IApplication campaignDesignPreview = new Model.Application.Application
			{
				Id = "50d7b9f9-716a-4a9d-8d50-98aaa27fec3f",
				Name = "Campaign Design Preview",
				Backup = null,
				DataAccess = ucmsDb,
				Port = "39004",
				Protocol = "http",
				Services = new List<IApplication> { configurationProviderApp, licenseProviderApp, campaignProviderService },
				Type = new ApplicationType { Id = "APP", Name = "Application" },
				Url = "localhost"
			};

			// Ports run 39001 to 39005 in declaration order, one per application, all on localhost
			// over http.
			IApplication videoChatProvider = new Model.Application.Application
			{
				Id = "f7d137e9-cf03-4e91-9e41-08f3b382b044",
				Name = "Video Chat Service",
				Backup = null,
				DataAccess = null,
				Port = "39005",
				Protocol = "http",
				Services = new List<IApplication> { configurationProviderApp, licenseProviderApp },
				Type = new ApplicationType { Id = "SVC", Name = "Video Chat" },
				Url = "localhost",
				Options = new List<Option>
				{
					new Option
					{
						// All three options share one section, so callers pick a value by Section
						// plus Name.
						Section = "OpenVidu",
						Name = "OpenViduServerUrl",
						Value = "https://video.example:4443"
					},
					new Option
					{
						Section = "OpenVidu",
						Name = "UserName",
						Value = "OPENVIDUAPP"
					},
					new Option
					{
						Section = "OpenVidu",
						Name = "Password",
						Value = "<openvidu-secret>"
					}
				}
			};
		
			// ApplicationList order follows declaration order, dependencies first.
			// DataAccessList, DataAccessTypeList and ApplicationTypeList are never set here and
			// stay null.
			return new Model.Configuration
			{
				Environment = new Model.Environment.Environment
				{
					CompanyId = Guid.Parse("756e66d7-8ebf-4522-9aac-5fccbd5400d4"),
					CompanyName = "Example Company Ltd.",
				
				},
				DataAccessTypes = new List<IDataAccessType>
				{
					new DataAccessType
					{
						// Second data access type; it sits beside the shared SQL type in the same
						// list.
						Id = "JSN",
						Name = "Json",
						DataProviderTypes = new List<IDataProviderType> {new DataProviderType
						{
							// Its provider expects a Path key in access info, where the SQL
							// provider expects ConnectionString.
							Id="FTX",
							Name="Text File From File System",
							AccessInfoKeys=new List<string>{"Path"}
						} }
					},
					sqlProvider,
				},
				ApplicationTypes = new List<IApplicationType>
				{
					new ApplicationType{Id="CNP", Name="Config Provider"},
					new ApplicationType{Id="LIC", Name = "License Provider"},
					new ApplicationType{Id="APP", Name="Application"},
					new ApplicationType{Id="SVC", Name="Service"},
					new ApplicationType{Id="APP3RD", Name="Third Party Application"},
					new ApplicationType{Id="SVC3RD", Name="Third Party Service"},
				},
				ApplicationList = new List<IApplication> {
					configurationProviderApp,
					licenseProviderApp,
					campaignProviderService,
					campaignDesignPreview,
					videoChatProvider
				}
			};
		}
	}
}
