/*
 * Static helpers that read or write whole text files in the system default encoding, and that
 * check for or delete a file through System.IO.
 */
using System.Text;

namespace MeltaZa.Utils
{
    public class File
    {
        public File()
        { 
        }

        public static string Read(string path)
        { 
            using (System.IO.StreamReader reader = new System.IO.StreamReader(path, Encoding.Default))
            {
                return reader.ReadToEnd();
            }
        }

        public static void Write(string path, string text)
        {
            // Passing false replaces any existing file instead of appending to it.
            using (System.IO.StreamWriter content = new System.IO.StreamWriter(path, false, Encoding.Default))
            {
                content.Write(text);
            }
        }

        public static bool Exists(string path)
        {
            return System.IO.File.Exists(path);
        }

        public static void Delete(string path)
        {
            System.IO.File.Delete(path);
        }

        
    }
}
