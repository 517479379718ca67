using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace TeltaTro.MelsaNex.MiWFS
{
    public static class Extensions
    {
        /// <summary>
        /// Qualifies each unprefixed element step of a location path with the prefix.
        /// Predicates, attributes, '.', '..', '*', functions and prefixed steps stay as they are.
        /// The path is returned unchanged when the namespace manager holds no namespace for the prefix.
        /// </summary>
        public static string XPathWithNamespace(this XmlNamespaceManager namespaceManager, string prefix, string xpath)
        {
            if (string.IsNullOrEmpty(namespaceManager.LookupNamespace(prefix)))
            {
                return xpath;
            }

            // split into steps at each '/' outside predicates and quotes
            var steps = new List<string>();
            var step = new StringBuilder();
            int depth = 0;
            char quote = '\0';
            foreach (char c in xpath)
            {
                if ('\0' != quote)
                {
                    quote = (c == quote) ? '\0' : quote;
                }
                else if ('\'' == c || '"' == c)
                {
                    quote = c;
                }
                else if ('[' == c)
                {
                    depth++;
                }
                else if (']' == c)
                {
                    depth--;
                }
                else if ('/' == c && 0 == depth)
                {
                    steps.Add(step.ToString());
                    step.Clear();
                    continue;
                }
                step.Append(c);
            }
            steps.Add(step.ToString());

            return string.Join("/", steps.Select(s => QualifyStep(prefix, s)));
        }

        private static string QualifyStep(string prefix, string step)
        {
            string name = step.Split('[')[0].Trim();
            if (0 == name.Length || "." == name || ".." == name || "*" == name || name.StartsWith("@") || name.Contains(":") || name.EndsWith(")"))
            {
                return step;
            }
            return prefix + ":" + step;
        }
    }
}
