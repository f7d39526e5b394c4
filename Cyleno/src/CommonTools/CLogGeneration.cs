/*
 * Log generations: a log "name.ext" is shifted to "name.01.ext", the older generations move one
 * number up ("name.01.ext" to "name.02.ext" ...) and the oldest past the limit is deleted.
 */
using System;
using System.IO;

namespace CommonTools
{
    public class CLogGeneration
    {
        private const int MaxGenerations = 99;

        private static string GenerationName(string filePath, int generation)
        {
            return Path.Combine(Path.GetDirectoryName(filePath),
                String.Format("{0}.{1:D2}{2}", Path.GetFileNameWithoutExtension(filePath), generation, Path.GetExtension(filePath)));
        }

        /// <summary>
        /// Shifts the file and keeps at most maxCount older generations.
        /// </summary>
        public static void ShiftGeneration(string filePath, int maxCount)
        {
            maxCount = Math.Max(1, Math.Min(maxCount, MaxGenerations));
            File.Delete(GenerationName(filePath, maxCount));
            for (int i = maxCount - 1; i > 0; i--)
            {
                if (File.Exists(GenerationName(filePath, i)))
                {
                    File.Move(GenerationName(filePath, i), GenerationName(filePath, i + 1));
                }
            }
            File.Move(filePath, GenerationName(filePath, 1));
        }

        /// <summary>
        /// Shifts the file under the machine-wide log mutex; returns false when it could not.
        /// </summary>
        public static bool ShiftGenerationSafe(string filePath)
        {
            try
            {
                using (new MachineMutex("log", Path.GetFullPath(filePath).Replace("\\", ""), true, 10))
                {
                    ShiftGeneration(filePath, MaxGenerations);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
