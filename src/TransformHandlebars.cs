/*
 * Renders a template file with Handlebars. The whole file is read with the given encoding,
 * compiled on each call and applied to the data, whose keys are bare names.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using HandlebarsDotNet;

namespace confc
{
    class TransformHandlebars : ITransformer
    {
        private readonly Encoding _encoding;

        public TransformHandlebars(Encoding encoding)
        {
            _encoding = encoding;
        }

        public string Transform(FileInfo fileInfo, Dictionary<string, string> data)
        {
            var content = File.ReadAllText(fileInfo.FullName, _encoding);
            var compiled = Handlebars.Compile(content);
            return compiled(data);
        }
    }
}
