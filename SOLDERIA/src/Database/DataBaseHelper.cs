using System;
using System.IO;
using System.Reflection;
using System.Configuration;
using System.Data.Common;

namespace SOLDERIA.Database
{
    public class DataBaseHelper
    {
        #region Fields

        /// <summary>
        /// The name of the database file.
        /// </summary>
        public static readonly String DataBaseName = "Database.sdf";

        #endregion

        #region Methods

        /// <summary>
        /// Determines if SQL Server CE 4 is installed.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if it is installed; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsV40Installed()
        {
            //
            // check to see if the provider is installed first
            //
            try
            {
                Assembly.Load("System.Data.SqlServerCe, Version=4.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91");
            }
            catch (FileNotFoundException)
            {
                return false; // not installed
            }

            //
            // check to see if the provider is registered with the .NET framework (2.0 and higher)
            //
            try
            {
                DbProviderFactories.GetFactory("System.Data.SqlServerCe.4.0");
            }
            catch (ConfigurationException)
            {
                return false; // not registered
            }
            catch (ArgumentException)
            {
                return false; // not registered
            }

            return true;
        }

        /// <summary>
        /// Gets the parent of the application data folder, or the user profile folder on Windows Vista and later.
        /// </summary>
        public static string GetDatabaseDirectory()
        {
            String path = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).FullName;

            if (Environment.OSVersion.Version.Major >= 6)
            {
                path = Directory.GetParent(path).FullName;
            }

            return path;
        }

        public static bool CopyDbToDirectory()
        {
            var path = GetDatabaseDirectory() + "\\SOLDERIA Service Tool\\DataBase";

            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);

            string startupPath = AppDomain.CurrentDomain.BaseDirectory;

            if (System.IO.File.Exists(path + "\\" + DataBaseName))
            {
                return true;
            }

            if (!System.IO.File.Exists(startupPath + DataBaseName))
            {
                System.IO.File.Copy(startupPath + "DataBase\\" + DataBaseName, path + "\\" + DataBaseName, false);
                return true;
            }

            System.IO.File.Copy(startupPath + DataBaseName, path + "\\" + DataBaseName, false);
            return true;
        }
        #endregion //Methods
    }
}
