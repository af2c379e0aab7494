using System;
using System.Windows;

namespace NorvoVio.Converter
{
	/// <summary>
	/// Name is used for both tag and attribute names, so callers must tell them apart from context.
	/// </summary>
	enum HtmlTokenType
	{
		OpeningTagStart, // <
		ClosingTagStart, // </
		TagEnd, // >
		EmptyTagEnd, // />
		EqualSign, // =
		Name, // tag name, or attribute name
		Atom, // Unquoted attribute value
		Text,
		Comment, // <!-- ... -->
		EOF
	}
}
