/*
 * Declares the metadata that marks a class as a runnable tool and a property, method or field as a
 * command-line option, plus the status record a tool reports while it runs. ToolAttribute carries
 * the name, description, help ordering and parsing flags that the runner reads from tool classes.
 * OptionAttribute carries the names and description under which a member is bound to an option.
 */
using System;

namespace Sharpie.Tooling {
	[AttributeUsage (AttributeTargets.Class)]
	public sealed class ToolAttribute : Attribute {
		public string Name { get; }
		public string Description { get; }

		/// <summary>
		/// Tools are listed in help ordered by this value.
		/// </summary>
		public int HelpGroup { get; set; }

		/// <summary>
		/// Option parsing stops at the first positional argument, which keeps every argument
		/// after it (a sub-command and its own options) as a positional argument.
		/// </summary>
		public bool StopAtFirstArgument { get; set; }

		public bool HideFromHelp { get; set; }

		public ToolAttribute (string name, string description)
		{
			Name = name;
			Description = description;
		}

		/// <summary>
		/// Chains to the two-argument constructor, so name and description are set before
		/// HelpGroup.
		/// </summary>
		public ToolAttribute (string name, string description, int helpGroup)
			: this (name, description)
		{
			HelpGroup = helpGroup;
		}

		public ToolAttribute (string name, string description, int helpGroup, bool stopAtFirstArgument, bool hideFromHelp)
			: this (name, description, helpGroup)
		{
			StopAtFirstArgument = stopAtFirstArgument;
			HideFromHelp = hideFromHelp;
		}
	}

	[AttributeUsage (AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Field)]
	public sealed class OptionAttribute : Attribute {
		/// <summary>
		/// '\0' means the option has no short name; Tool skips it in duplicate checks and prints
		/// blank padding in its place in help.
		/// </summary>
		public char ShortName { get; }
		public string LongName { get; }
		/// <summary>
		/// When null, help shows no value placeholder. Whether the option reads a value is decided
		/// by the member's type, not by this name.
		/// </summary>
		public string ArgumentName { get; }
		public string Description { get; }

		public OptionAttribute (string longName, string description)
			: this ('\0', longName, null, description)
		{
		}

		public OptionAttribute (string longName, string argName, string description)
			: this ('\0', longName, argName, description)
		{
		}

		public OptionAttribute (char shortName, string longName, string description)
			: this (shortName, longName, null, description)
		{
		}

		public OptionAttribute (char shortName, string longName, string argName, string description)
		{
			ShortName = shortName;
			LongName = longName;
			ArgumentName = argName;
			Description = description;
		}
	}

	public enum ToolStatusKind {
		Normal,
		Command,
		Warning,
		Error,
		ErrorDetail,
		Debug,
	}

	public class ToolStatus {
		public ToolStatusKind Kind { get; }
		/// <summary>
		/// LogStatus gives each logged message the code of the innermost pushed status, or 0 when
		/// none is pushed.
		/// </summary>
		public int StatusCode { get; }
		public string Message { get; }

		public ToolStatus (ToolStatusKind kind, int statusCode, string message)
		{
			Kind = kind;
			StatusCode = statusCode;
			Message = message;
		}
	}
}
