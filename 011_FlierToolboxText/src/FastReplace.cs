/*
 * Replaces every occurrence of the dictionary's keys in a string with their values, in one
 * left-to-right pass. The constructor groups entries by the first character of their key.
 * ReplaceAll then jumps with IndexOfAny to the next character that could start a key and tests
 * only that group's keys there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Flier.Toolbox.Text
{
    public class FastReplace
    {
        private readonly Dictionary<char, List<KeyValuePair<string, string>>> Dictionary_Head;

        public FastReplace(Dictionary<string, string> Dictionary)
        {
            // An empty key makes First throw here.
            Dictionary_Head = Dictionary.GroupBy(x => x.Key.First()).ToDictionary(x => x.Key, x => x.ToList());
        }
        public string ReplaceAll(string source)
        {
            StringBuilder builder = new StringBuilder(source.Length);
            var keys = Dictionary_Head.Keys.ToArray();


            int prev = 0;
            int index = 0;
            
            index = source.IndexOfAny(keys, prev);

            while (index != -1)
            {
                builder.Append(source.Substring(prev, index - prev));
                var checks = Dictionary_Head[source[index]];
                bool isFound = false;
                // The first key in the group that matches wins, not the longest one. Inserted
                // values are never scanned again.
                foreach (var check in checks)
                {
                    if (index + check.Key.Length > source.Length)
                        continue;

                    bool IsEquals = true;
                    for (int i = 0; i < check.Key.Length; i++)
                    {
                        if (source[index + i] != check.Key[i])
                        {
                            IsEquals = false;
                            break;
                        }
                    }
                    if (IsEquals)
                    {
                        builder.Append(check.Value);

                        index += check.Key.Length;
                        isFound = true;
                        break;
                    }
                }
                // No key starts here, so the character is copied unchanged and the scan goes on
                // from the next index.
                if (!isFound)
                {
                    builder.Append(source.Substring(index, 1));
                    index++;
                }

                prev = index;
                index = source.IndexOfAny(keys, index);

            }
            // Copies the tail after the last match. For example, key "ab"→"Z" on "xab" appends
            // "x", then "Z", then an empty tail, giving "xZ".
            builder.Append(source.Substring(prev, source.Length - prev));
            return builder.ToString();
        }
    }
}
