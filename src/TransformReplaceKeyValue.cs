/*
 * Fills a template by literal text replacement: every occurrence of each dictionary key, such as
 * {{HOST}}, is replaced by its value in content read with the given encoding. Replacement is
 * case-sensitive, and placeholders with no matching key stay as written.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace confc
{
    /// <summary>
    /// Replaces with Key/Value
    /// </summary>
    class TransformReplaceKeyValue : ITransformer
    {
        private readonly Encoding _encoding;

        public TransformReplaceKeyValue(Encoding encoding)
        {
            _encoding = encoding;
        }

        public string Transform(FileInfo fileInfo, Dictionary<string, string> data)
        {
            var content = File.ReadAllText(fileInfo.FullName, _encoding);
                        
            foreach (var d in data)
            {
                content = content.Replace(d.Key, d.Value);
            }

            return content;        
        }
    }
}
