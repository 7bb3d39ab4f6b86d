using System;
using System.Collections.Generic;

namespace IXRARO
{
    internal sealed class TranslationScope
    {
        private readonly Dictionary<string, string> labels;
        private readonly Dictionary<string, string> fallback;

        internal TranslationScope(IDictionary<string, string> own, IDictionary<string, string> shared)
        {
            labels = new Dictionary<string, string>(own, StringComparer.OrdinalIgnoreCase);
            fallback = new Dictionary<string, string>(shared, StringComparer.OrdinalIgnoreCase);
        }

        internal string Translate(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return text;
            if (labels.TryGetValue(text, out string own)) return own;
            if (!fallback.TryGetValue(text.Trim(), out string any)) return text;
            return any;
        }
    }
}
