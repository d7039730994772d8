using System.Net;

namespace Platform
{
    public class Storage
    {
        /// <summary>
        /// Downloads a resource from the PlatformCDN into the local cache if it is not there yet.
        /// </summary>
        /// <param name="HashFile"></param>
        /// <returns>Absolute path of the file</returns>
        public static string GetLocalFilePath(string HashFile)
        {
            var path = ConvertHashFileToPath(HashFile);
            CheckFileExists(HashFile, path);

            return path;
        }

        /// <summary>
        /// Downloads a resource from the PlatformCDN and opens it.
        /// </summary>
        /// <param name="HashFile"></param>
        /// <returns>Stream of the file</returns>
        public static Stream GetLocalFileStream(string HashFile)
        {
            // Throws if the download failed and no file exists; caller disposes the stream.
            return File.OpenRead(GetLocalFilePath(HashFile));
        }


        static void CheckFileExists(string HashFile, string FullPath)
        {
            // An existing file is reused without checking its contents, so a partial download
            // stays cached.
            if (!File.Exists(FullPath))
            {
                // DownloadFile needs the target folder to exist before writing.
                Directory.CreateDirectory(Path.GetDirectoryName(FullPath));
                // Download failures are swallowed, so the caller may get a path to a missing file.
                try
                {
                    var url = PlatformAPI.CDNUrl(HashFile);

                    using (var client = new WebClient())
                    {
                        client.DownloadFile(new Uri(url), FullPath);
                    }
                }
                catch (Exception)
                {
                }

            }
        }

        static string ConvertHashFileToPath(string HashFile)
        {
            // Hash must have at least three characters or Substring throws; the first three become
            // nested folders.
            var remaining_path = HashFile.Substring(3);
            // Example: hash "abcdef" maps to Cache/a/b/c/def under the per-user application data
            // folder.
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                AppDomain.CurrentDomain.FriendlyName,
                "Cache",
                HashFile[0].ToString(),
                HashFile[1].ToString(),
                HashFile[2].ToString(),
                remaining_path
            );
        }

    }
}
