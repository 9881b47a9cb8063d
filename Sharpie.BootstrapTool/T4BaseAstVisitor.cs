using System;
using System.Globalization;
using System.Text;
using Clang.Ast;

namespace Sharpie.BootstrapTool
{
	/// <summary>
	/// The base of the preprocessed text templates that walk the AST: a RecursiveAstVisitor with
	/// the template's output members.
	/// </summary>
	public abstract class T4BaseAstVisitor : RecursiveAstVisitor
	{
		StringBuilder generationEnvironment;

		/// <summary>
		/// The text generated so far. Setting it to null starts a new, empty text.
		/// </summary>
		protected StringBuilder GenerationEnvironment {
			get { return generationEnvironment ?? (generationEnvironment = new StringBuilder ()); }
			set { generationEnvironment = value; }
		}

		public ToStringInstanceHelper ToStringHelper { get; } = new ToStringInstanceHelper ();

		public abstract string TransformText ();

		public virtual void Initialize ()
		{
		}

		public void Write (string textToAppend)
		{
			GenerationEnvironment.Append (textToAppend);
		}

		public class ToStringInstanceHelper
		{
			public IFormatProvider FormatProvider { get; set; } = CultureInfo.InvariantCulture;

			public string ToStringWithCulture (object objectToConvert)
			{
				if (objectToConvert == null)
					throw new ArgumentNullException (nameof (objectToConvert));

				return objectToConvert is IFormattable formattable
					? formattable.ToString (null, FormatProvider)
					: objectToConvert.ToString ();
			}
		}
	}
}
