/*
 * Keeps one shared SQLite connection, CN, for the database file given to init. init first fills in
 * a missing database by copying the file with the same name from the working directory. Backup
 * copies the file to a numbered backup and reopens the connection through ReInit, which uses the
 * path stored by init.
 */
using System;
using System.IO;
using SQLite;
using BriveLix.Sqlite;


namespace BriveLix
{
    internal static class DataBase
    {
        public static SQLiteConnection CN { get; private set; }
        private static string path { get; set; }

        public static void init(string dbPath)
        {
            path = dbPath;
            //if db file does not exist, copy the file of the same name from the working directory as new db file
            if (!File.Exists(dbPath) && File.Exists(Path.Combine(Directory.GetCurrentDirectory(), Path.GetFileName(dbPath))))
            {
                if (PrivateFunction.CopyFile(Path.Combine(Directory.GetCurrentDirectory(), Path.GetFileName(dbPath)), dbPath) == false)
                {
                    throw new Exception(string.Format("Copy {0} fail", dbPath));
                }
            }
            // Passing true tells sqlite-net to store DateTime values as ticks.
            CN = new SQLiteConnection(dbPath, true);
        }
        public static void Backup()
        {

            // The connection is closed before the copy and is unusable until ReInit replaces CN.
            CN.Close();
            CN.Dispose();

            //backup filedb
            int i = 1;
            string path1 = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "_backup" + i.ToString() + ".db");
            // Numbers are tried from 1 upward, so the loop stops on the lowest free one. For
            // example, with _backup1.db already present the copy goes to _backup2.db.
            while (File.Exists(path1))
            {
                path1 = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "_backup" + i++.ToString() + ".db");
            }

            File.Copy(path, path1);

            ReInit();
        }
        public static void ReInit()
        {
            // path is null only if init never ran.
            if (path == null)
                throw new NullReferenceException(nameof(path));
            CN = new SQLiteConnection(path, true);
        }
    }
}
