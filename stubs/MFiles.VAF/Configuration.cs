// Stand-in for M-Files' VAF (MFiles.VAF.Configuration and MFiles.VAF.Extensions): only the members that the
// vault application calls, written from those callers. M-Files Server is the host program and is not to be had here.
using System;
using System.Runtime.Serialization;

namespace MFiles.VAF.Configuration
{
	/// <summary>
	/// Who may change a configuration member.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class SecurityAttribute : Attribute
	{
		public enum UserLevel
		{
			VaultAdmin, SystemAdmin, SysAdmin, vault, structure
		}

		public UserLevel ChangeBy { get; set; }

		public bool IsPassword { get; set; }
	}

	/// <summary>
	/// How the configuration editor shows a member.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class JsonConfEditorAttribute : Attribute
	{
		public string Label { get; set; }

		public string HelpText { get; set; }

		public object DefaultValue { get; set; }
	}
}

namespace MFiles.VAF.Configuration.AdminConfigurations
{
	public enum ValidationFindingType
	{
		Error
	}

	/// <summary>
	/// One finding of the configuration's validation.
	/// </summary>
	public class ValidationFinding
	{
		public ValidationFinding(ValidationFindingType type, string reference, string message)
		{
			Type = type;
			Reference = reference;
			Message = message;
		}

		public ValidationFindingType Type { get; }

		public string Reference { get; }

		public string Message { get; }
	}
}

namespace MFiles.VAF.Extensions.Configuration
{
	/// <summary>
	/// The base of a vault application's configuration.
	/// </summary>
	[DataContract]
	public class ConfigurationBase
	{
	}
}

namespace MFiles.VAF.Extensions
{
	/// <summary>
	/// A task directive that shows a name for its task.
	/// </summary>
	[DataContract]
	public class TaskDirectiveWithDisplayName
	{
		[DataMember]
		public string DisplayName { get; set; }
	}
}

namespace MFilesAPI
{
	/// <summary>
	/// Stand-in for MFilesAPI's vault: the project only hands it on.
	/// </summary>
	public class Vault
	{
	}
}
