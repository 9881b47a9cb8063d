/*
 * Discovers command-line options by reflection and applies parsed values to the members that
 * declare them. GetOptions walks a section's class chain from the concrete subclass up to
 * OptionSection. It wraps each [Option] member in a ReflectionBoundOption bound to that section
 * instance. Apply then sets or invokes the member, converting the string value to the member's
 * type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Sharpie.Tooling {
	/// <summary>
	/// A titled group of options: the [Option] properties, methods and fields of a subclass.
	/// </summary>
	public class OptionSection {
		public string Title { get; }

		public OptionSection (string title)
		{
			Title = title;
		}

		internal IEnumerable<ReflectionBoundOption> GetOptions ()
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			// Starts at the most derived class, so its options come first. DeclaredOnly keeps
			// inherited members from being listed again at each level.
			for (var type = GetType (); type != typeof (OptionSection); type = type.BaseType) {
				foreach (var member in type.GetMembers (flags | BindingFlags.DeclaredOnly)) {
					var attribute = member.GetCustomAttribute<OptionAttribute> ();
					if (attribute != null)
						yield return new ReflectionBoundOption (this, member, attribute);
				}
			}
		}
	}

	/// <summary>
	/// An option bound to the member of an OptionSection that declares it.
	/// </summary>
	public class ReflectionBoundOption {
		readonly MemberInfo member;
		readonly OptionAttribute attribute;

		public OptionSection Parent { get; }
		public string LongName => attribute.LongName;
		public char ShortName => attribute.ShortName;
		public string ArgumentName => attribute.ArgumentName;
		public string Description => attribute.Description;

		internal ReflectionBoundOption (OptionSection parent, MemberInfo member, OptionAttribute attribute)
		{
			Parent = parent;
			this.member = member;
			this.attribute = attribute;
		}

		Type ValueType {
			get {
				switch (member) {
				case PropertyInfo property: return property.PropertyType;
				case FieldInfo fieldInfo: return fieldInfo.FieldType;
				// An option method must take exactly one parameter; Single throws otherwise.
				default: return ((MethodInfo)member).GetParameters ().Single ().ParameterType;
				}
			}
		}

		/// <summary>
		/// bool and Action options are flags: Tool reads no following value for them, and Apply may
		/// receive null.
		/// </summary>
		public bool TakesValue => ValueType != typeof (bool) && ValueType != typeof (Action);

		/// <summary>
		/// Sets a flag, stores or adds a value, invokes an option method with it, or invokes the
		/// Action held by an option field.
		/// </summary>
		public void Apply (string value)
		{
			var type = ValueType;
			try {
				if (member is FieldInfo field && type == typeof (Action)) {
					((Action)field.GetValue (Parent)) ();
				} else if (member is MethodInfo method) {
					method.Invoke (Parent, new [] { Convert (value, type) });
				} else if (type == typeof (bool)) {
					((PropertyInfo)member).SetValue (Parent, true);
				} else if (typeof (IList).IsAssignableFrom (type) && type.IsGenericType) {
					// The list property must already hold a list. Each occurrence adds one
					// converted element, so "-x a -x b" adds two entries.
					var list = (IList)((PropertyInfo)member).GetValue (Parent);
					list.Add (Convert (value, type.GetGenericArguments () [0]));
				} else {
					((PropertyInfo)member).SetValue (Parent, Convert (value, type));
				}
			} catch (TargetInvocationException e) when (e.InnerException is Tool.ExitException) {
				// An ExitException raised inside an invoked option member is rethrown with its
				// original stack instead of being wrapped.
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture (e.InnerException).Throw ();
			} catch (TargetInvocationException e) {
				// Any other failure inside an invoked member becomes an exit with code 1 naming
				// the option.
				throw new Tool.ExitException ("invalid value for -{0}: {1}", LongName, e.InnerException.Message);
			}
		}

		/// <summary>
		/// Tries, in order: string as-is, a static implicit conversion from string, a string
		/// constructor, a case-insensitive enum name, then ChangeType with invariant culture.
		/// FilePath is handled by its implicit operator.
		/// </summary>
		static object Convert (string value, Type type)
		{
			if (type == typeof (string))
				return value;

			var implicitOperator = type.GetMethod ("op_Implicit", new [] { typeof (string) });
			// The return-type check excludes a type's op_Implicit that takes a string but converts
			// to some other type.
			if (implicitOperator != null && implicitOperator.ReturnType == type)
				return implicitOperator.Invoke (null, new object [] { value });

			var ctor = type.GetConstructor (new [] { typeof (string) });
			if (ctor != null)
				return ctor.Invoke (new object [] { value });

			if (type.IsEnum)
				return Enum.Parse (type, value, true);

			return System.Convert.ChangeType (value, type, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
