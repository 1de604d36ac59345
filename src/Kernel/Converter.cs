using System;
using System.Linq;
using System.IO;
using System.Text.Json;

namespace EvroNo.Kernel
{
    /// <summary>
    /// Contains methods to convert object to base64 strings
    /// </summary>
    public class Converter
    {
        /// <summary>
        /// Serializes the <paramref name="obj"/>
        /// </summary>
        /// <param name="obj">the object to serialize</param>
        /// <returns>the base64 representation of the object</returns>
        public static string GetBase64(object obj)
        {
            using MemoryStream ms = new MemoryStream();
            // The text is serialized by System.Text.Json, so Newtonsoft attributes such as
            // JsonConstructor are ignored here.
            string serialized = JsonSerializer.Serialize(obj);
            // The writer must be disposed before reading so its buffer is flushed; ToArray still
            // works on the closed MemoryStream.
            using (StreamWriter sw = new StreamWriter(ms))
            {
                sw.Write(serialized);
            }

            // The StreamWriter default encoding is UTF-8 without a byte order mark, so the base64
            // decodes to plain UTF-8 JSON.
            return Convert.ToBase64String(ms.ToArray());
        }
    }
}
