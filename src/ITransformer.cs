using System.Collections.Generic;
using System.IO;

namespace confc
{
    /// <summary>
    /// Turns one template file into text using key/value data.
    /// </summary>
    interface ITransformer
    {
        /// <summary>
        /// Transforms file
        /// </summary>
        /// 
        /// <param name="fileInfo">Source file</param>
        /// <param name="data">Transform Data</param>
        string Transform(FileInfo fileInfo, Dictionary<string, string> data);
    }
}
