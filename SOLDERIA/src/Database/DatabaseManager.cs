/*
 * Static front for DataBaseCommands that holds one SQL Server Compact connection to Database.sdf
 * in the tool's DataBase folder, under the directory from DataBaseHelper.GetDatabaseDirectory. The
 * static constructor builds the connection before first use. The public methods open it, run the
 * matching command and mostly close it again, returning false or null when Connect reports
 * failure. A null list therefore means no connection, while an empty list means no matching rows.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using SOLDERIA.Models;
using SOLDERIA.Enums;

namespace SOLDERIA.Database
{
    public class DatabaseManager
    {
        /// <summary>
        /// Full path of the database file, set by Init.
        /// </summary>
        static string path = "";
        static SqlCeConnection sqlConn;
                
        static DatabaseManager()
        {
            Init();
        }

        /// <summary>
        /// Public, so it can be called again to rebuild the path and connection; it only sets the
        /// connection string and does not open the file.
        /// </summary>
        public static void Init()
        {
            path = DataBaseHelper.GetDatabaseDirectory() + "\\SOLDERIA Service Tool\\DataBase\\" + DataBaseHelper.DataBaseName;
            sqlConn = new SqlCeConnection();            
            sqlConn.ConnectionString = "Data Source = " + path + ";Persist Security Info=False";
        }

        /// <summary>
        /// An already open connection is reused as is. Otherwise Open is called and the state is
        /// checked; exceptions thrown by Open reach the caller.
        /// </summary>
        private static bool Connect()
        {
            if (sqlConn == null)
                return false;

            if (sqlConn.State == System.Data.ConnectionState.Open) return true;
            sqlConn.Open();
            if (sqlConn.State == System.Data.ConnectionState.Open) return true;
            return false;
        }

        private static void Disconnect()
        {
            if(sqlConn!=null)
                sqlConn.Close();
        }

        public static bool InsertDataPoint(DeviceNode node, DeviceCategoryEnum category)
        {
            if (Connect())
            {
                DataBaseCommands.InsertDataPoint(sqlConn, node, category);
                Disconnect();
                return true;
            }
            return false;
        }

        public static bool InsertDataSelector(DeviceNode node, DeviceCategoryEnum category, Guid id)
        {
            // A selector with no children is rejected before the database is touched. Otherwise
            // the header row is written first, then one item row per child under the same id.
            if (node.ChildNodes == null || node.ChildNodes.Count == 0)
                return false;

            if (Connect())
            {                
                DataBaseCommands.InsertDataSelector(sqlConn, node, category, id);

                foreach (var child in node.ChildNodes)
                {
                    DataBaseCommands.InsertDataSelectorItem(sqlConn, child, id);                    
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Selectors whose name contains the text, each with its items as child nodes.
        /// </summary>
        public static List<DeviceNode> SelectDataSelectors(string name)
        {
            if (Connect())
            {
                List<DeviceNode> selectors = DataBaseCommands.SelectDataSelectors(sqlConn, name);
                Disconnect();
                return selectors;
            }
            return null;
        }

        public static bool DeleteDataSelector(DeviceNode node)
        {
            if (Connect())
            {
                DataBaseCommands.DeleteDataSelector(sqlConn, node);
                Disconnect();
                return true;
            }
            return false;
        }

        public static bool InsertDataPoints(List<DeviceNode> nodes, DeviceCategoryEnum category)
        {
            if (Connect())
            {
                // All nodes are inserted with the same category over one open connection.
                foreach (DeviceNode node in nodes)
                {                    
                    DataBaseCommands.InsertDataPoint(sqlConn, node, category);
                }
                Disconnect();
                return true;
            }
            return false;
        }

        public static List<DeviceNode> SelectDataPoints()
        {
            if (Connect())
            {
                List<DeviceNode> nodes = DataBaseCommands.SelectDataPoints(sqlConn);
                Disconnect();
                return nodes;
            }
            return null;
        }
        public static List<DeviceNode> SelectDataPointsByName(string name)
        {
            if (Connect())
            {
                List<DeviceNode> nodes = DataBaseCommands.SelectDataPointsByName(sqlConn, name);
                Disconnect();
                return nodes;
            }
            return null;
        }

        ///////////////////////
        // DELETE DataPoints //
        ///////////////////////
        public static bool DeleteDataPoint(DeviceNode node)
        {
            if (Connect())
            {
                DataBaseCommands.DeleteDataPoint(sqlConn, node);
                Disconnect();
                return true;
            }
            return false;
        }

        #region Users
        /// <summary>
        /// The user methods follow the same open, run, close pattern, matching ids by their string
        /// form.
        /// </summary>
        public static bool DeleteUser(Guid id)
        {
            if (Connect())
            {
                DataBaseCommands.DeleteUser(sqlConn, id);
                Disconnect();
                return true;
            }
            return false;
        }

        public static bool AddUser(string userName, string password, int isAdmin, Guid id)
        {
            if (Connect())
            {
                DataBaseCommands.InsertUser(sqlConn, userName, password, isAdmin, id);
                Disconnect();
                return true;
            }
            return false;
        }

        public static bool UpdateUser(string userName, string password, int isAdmin, Guid id)
        {
            if (Connect())
            {
                DataBaseCommands.UpdateUser(sqlConn, userName, password, isAdmin, id);
                Disconnect();
                return true;
            }
            return false;
        }

        public static List<User> SelectUsers()
        {
            if (Connect())
            {
                List<User> users = DataBaseCommands.SelectUsers(sqlConn);
                Disconnect();
                return users;
            }
            return null;
        }
        #endregion
    }
}
