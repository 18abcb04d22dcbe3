/*
 * Decides whether a server copy of a file should be fetched by comparing write times and sizes,
 * and empties two temporary folders under the user's roaming application data folder. Both cleanup
 * methods first create any missing folder on the path, then delete the files directly inside it
 * one by one. Each deletion attempt and each failure is logged to the console.
 */
using System;
using System.Security.Cryptography;
using System.IO;

using Microsoft.Win32;


using System.Windows;
using System.Windows.Controls;


namespace mitedex
{
    public static class FileManager
    {
        //checks if file on server are newer than local file
        public static bool DownloadFromServer(string LocalFile, string ServerFile)
        {

            // If the server file is missing the result is false, even when the local file is also
            // missing.
            if (File.Exists(ServerFile))
            {
            
                if(!File.Exists(LocalFile))
                {
                    System.Console.WriteLine("File does not exist. download.");
                    return true;
                }

                FileInfo LocalFileInfo = new FileInfo(LocalFile);
                FileInfo ServerFileInfo = new FileInfo(ServerFile);

                
                System.Console.WriteLine("File Attributes: Server\n Creation Time: {0}\n Access Time: {1}\n Modified Time: {2}", ServerFileInfo.CreationTime, ServerFileInfo.LastAccessTime, ServerFileInfo.LastWriteTime);
                System.Console.WriteLine("File Attributes: Cache\n Creation Time: {0}\n Access Time: {1}\n Modified Time: {2}", LocalFileInfo.CreationTime, LocalFileInfo.LastAccessTime , LocalFileInfo.LastWriteTime);

                // Equal write times with different lengths count as a change. Example: both files
                // written at the same moment, the local one 10 bytes and the server one 12 bytes,
                // gives true; equal time and equal length gives false.
                if( LocalFileInfo.LastWriteTime==ServerFileInfo.LastWriteTime)
                {
                    if( LocalFileInfo.Length!= ServerFileInfo.Length)
                    {
                        return true;
                    }
                }
                else if(  DateTime.Compare( LocalFileInfo.LastWriteTime ,ServerFileInfo.LastWriteTime)<0)
                {
                    // Reached only when the local write time is earlier than the server's; a local
                    // file newer than the server copy falls through to false.
                    return true;
                }
            }
            return false;
        }

        public static void DeleteTemporaryLogo()
        {
            string localAppDataFolder = "BeltaroDisciplinary"  ;
            string logo_directory = "tmpLogo";
            string appdata_path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            // Every folder level is created if it is missing, so GetFiles below finds an existing
            // folder even on a first run.
            if (!Directory.Exists(appdata_path))
                Directory.CreateDirectory(appdata_path);

            if (!Directory.Exists(appdata_path + "\\" + localAppDataFolder))
                Directory.CreateDirectory(appdata_path + "\\" + localAppDataFolder);

            if (!Directory.Exists(appdata_path + "\\" + localAppDataFolder + "\\" + logo_directory))
                Directory.CreateDirectory(appdata_path + "\\" + localAppDataFolder + "\\" + logo_directory);

            DirectoryInfo logo_dir = new DirectoryInfo(appdata_path + "\\" + localAppDataFolder + "\\" + logo_directory);

            // GetFiles lists only files directly in the folder; subfolders and their contents are
            // left in place.
            foreach (FileInfo file in logo_dir.GetFiles())
            {
                try
                {
                    Console.WriteLine("Deleting {0}... ", file.Name);
                    file.Delete();
                }
                catch (Exception ex)
                {
                    // Any exception from Delete is logged and the loop carries on, so one locked
                    // file does not stop the remaining files from being deleted.
                    Console.WriteLine("Cannot Delete {0} File is in use by another program. {1} ", file.Name, ex.Message);
                }
            }

         

        }

        public static void DeleteTemporaryFiles()
        {

            string localAppDataFolder = "BeltaroDisciplinary";
            string index_directory = "tmpDocs";
            string appdata_path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Paths are joined with backslashes, the Windows separator.
            string index_file = appdata_path + "\\" + localAppDataFolder + "\\" + index_directory + "\\" + "index.html";


            if (!Directory.Exists(appdata_path))
                Directory.CreateDirectory(appdata_path);

            if (!Directory.Exists(appdata_path + "\\" + localAppDataFolder))
                Directory.CreateDirectory(appdata_path + "\\" + localAppDataFolder);

            if (!Directory.Exists(appdata_path + "\\" + localAppDataFolder + "\\" + index_directory))
                Directory.CreateDirectory(appdata_path + "\\" + localAppDataFolder + "\\" + index_directory);

            // Creates an empty index.html with a 10-byte buffer if it is missing; Close releases
            // the handle that File.Create returns so the file is not held open.
            if (!System.IO.File.Exists(index_file))
                System.IO.File.Create(index_file, 10).Close();

            DirectoryInfo index_dir = new DirectoryInfo(appdata_path + "\\" + localAppDataFolder + "\\" + index_directory);

            foreach (FileInfo file in index_dir.GetFiles())
            {
                // index.html is the only file kept; the comparison is case-sensitive, so a name
                // that differs only in letter case is deleted.
                if (file.Name != "index.html")
                {
                    try
                    {
                        Console.WriteLine("Deleting {0}... ", file.Name);
                        file.Delete();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Cannot Delete {0} File is in use by another program. {1} ", file.Name, ex.Message);
                    }
                }
            }

        }

        


    }
}
