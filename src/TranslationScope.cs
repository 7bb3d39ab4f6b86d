/*
 * Looks up text in the add-on's own labels first, then in shared translations, and otherwise
 * returns the text unchanged.
 */
using System;
using System.Collections.Generic;

namespace IXRARO;

/// <summary>
/// Resolves translations without losing the non-localized fallback for plugin-owned strings.
/// </summary>
internal sealed class TranslationScope(IDictionary<string, string> own, IDictionary<string, string> shared)
{
	/// <summary>
	/// Both tables ignore case. If the source dictionaries hold keys that differ only by case, the
	/// Dictionary constructor throws.
	/// </summary>
	private readonly Dictionary<string, string> labels = new(own, StringComparer.OrdinalIgnoreCase);
	private readonly Dictionary<string, string> fallback = new(shared, StringComparer.OrdinalIgnoreCase);

	internal string Translate(string text)
	{
		if (string.IsNullOrWhiteSpace(text)) return text;
		if (labels.TryGetValue(text, out string translated)) return translated;
		// Only the fallback lookup trims, so " Quota " can match a shared "quota" key but not an
		// own-label key.
		return fallback.TryGetValue(text.Trim(), out translated) ? translated : text;
	}
}
