/*
 * A Storage kept in a text file. Shift moves the file to its first generation ("name.01.ext"),
 * the next Append creates it again.
 */
using System;
using System.IO;
using System.Text;
using CommonTools;

namespace Cyleno.Common
{
    public class FileStorage : Storage
    {
        private string m_fileName;

        public FileStorage(string fileName)
        {
            m_fileName = Path.GetFullPath(fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(m_fileName));
        }

        public override string FullName
        {
            get { return m_fileName; }
        }

        public override long Length
        {
            get
            {
                FileInfo info = new FileInfo(m_fileName);
                return info.Exists ? info.Length : 0;
            }
        }

        public override void Append(string text)
        {
            File.AppendAllText(m_fileName, text, Encoding.UTF8);
        }

        public override void Shift(int maxCount)
        {
            CLogGeneration.ShiftGeneration(m_fileName, maxCount);
        }
    }
}
