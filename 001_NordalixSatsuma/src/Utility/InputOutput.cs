using System.IO;
using System.Threading;

namespace Nordalix.Satsuma.Utility
{
    public static class InputOutput
    {
        public static void ClearFolder(string folder)
        {
            if (Directory.Exists(folder))
            {
                string[] filenames = Directory.GetFiles(folder);
                foreach (string filename in filenames)
                {
                    if (File.Exists(filename))
                        File.Delete(filename);
                }
            }
        }

        public static FileInfo CopyFile(FileInfo file, string targetFolder)
        {
            // Make sure that the folder exists.
            if (!Directory.Exists(targetFolder))
            {
                CreateDirectory(targetFolder);
            }

            FileInfo targetFile = new FileInfo(Path.Combine(targetFolder, file.Name));

            // Delete the target file is present.
            if(File.Exists(targetFile.FullName))
                File.Delete(targetFile.FullName);

            // Copy the file.
            File.Copy(file.FullName, targetFile.FullName);

            return targetFile;
        }

        public static void CreateDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);

                // Make sure that the folder has been created.
                for (int i = 0; i < 50 && !Directory.Exists(path); ++i)
                {
                    Thread.Sleep(500);
                }
            }
        }

        public static void DeleteDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);

                // Make sure that the folder is deleted.
                for (int i = 0; i < 50 && Directory.Exists(path); ++i)
                {
                    Thread.Sleep(500);
                }
            }
        }

        public static void MoveDirectory(DirectoryInfo folder, string targetFolder)
        {
            DirectoryInfo info = new DirectoryInfo(targetFolder);
            
            // Make sure that the target folder does not exists.
            if(info.Exists)
                DeleteDirectory(info.FullName);

            // Create the parent folder.
            if (!info.Parent.Exists)
                CreateDirectory(info.Parent.FullName);

            Directory.Move(folder.FullName, targetFolder);
        }

        public static FileInfo MoveFile(FileInfo file, string targetFolder)
        {
            // Make sure that the folder exists.
            if (!Directory.Exists(targetFolder))
            {
                CreateDirectory(targetFolder);
            }

            FileInfo targetFile = new FileInfo(Path.Combine(targetFolder, file.Name));

            // Delete the target file is present.
            if (File.Exists(targetFile.FullName))
                File.Delete(targetFile.FullName);

            // Move the file.
            File.Move(file.FullName, targetFile.FullName);

            return targetFile;
        }
    }
}
