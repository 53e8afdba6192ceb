/*
 * Builds and runs parameterized SQL Server Compact statements for the Users, Selectors,
 * SelectorItems and Datapoints tables, on a connection the caller has already opened. Most methods
 * run one statement; the selector read and delete touch both selector tables. Reads map columns to
 * User and DeviceNode by position, so they depend on the tables' column order. DatabaseManager
 * opens the connection around these calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlServerCe;
using SOLDERIA.Models;
using SOLDERIA.Enums;

namespace SOLDERIA.Database
{
    public class DataBaseCommands
    {
        #region Users
        public static void InsertUser(SqlCeConnection conn, string userName, string password,
           int isAdmin, Guid id)
        {
            // The Guid is stored in its string form, which is also how UpdateUser and DeleteUser
            // match it.
            SqlCeCommand cmd = new SqlCeCommand("INSERT INTO " +
                                             "[Users] ([ID],[UserName],[Password],[IsAdmin]) VALUES " +
                                             "(@id,@userName,@password,@isAdmin)", conn);
            cmd.Parameters.AddWithValue("@id", id.ToString());
            cmd.Parameters.AddWithValue("@userName", userName);
            cmd.Parameters.AddWithValue("@password", password);
            cmd.Parameters.AddWithValue("@isAdmin", isAdmin);
            cmd.ExecuteNonQuery();
        }

        public static void UpdateUser(SqlCeConnection conn, string userName, string password, int isAdmin, Guid id)
        {
            SqlCeCommand cmd = new SqlCeCommand("UPDATE [Users] SET [UserName]=@userName," +
                                             "[Password]=@password,[IsAdmin]=@isAdmin WHERE [ID] = @id", conn);
            cmd.Parameters.AddWithValue("@userName", userName);
            cmd.Parameters.AddWithValue("@password", password);
            cmd.Parameters.AddWithValue("@isAdmin", isAdmin);
            cmd.Parameters.AddWithValue("@id", id.ToString());
            cmd.ExecuteNonQuery();
        }

        public static List<User> SelectUsers(SqlCeConnection conn)
        {
            List<User> users = new List<User>();

            // select * is read by position and expects the columns in the order ID, UserName,
            // Password, IsAdmin.
            SqlCeCommand cmd = new SqlCeCommand("select * from [Users]", conn);
            SqlCeDataReader reader = cmd.ExecuteReader();

            while (reader.Read())
            {
                User u = new User();
                u.Id = reader[0].ToString();
                u.UserName = reader[1].ToString();
                u.Password = reader[2].ToString();
                // IsAdmin is converted from its text, so the column must hold integer text.
                u.IsAdmin = Convert.ToInt32(reader[3].ToString());
                users.Add(u);
            }
            return users;
        }

        public static void DeleteUser(SqlCeConnection conn, Guid id)
        {
            SqlCeCommand command = new SqlCeCommand("delete from [Users] where ID = @id", conn);
            command.Parameters.AddWithValue("@id", id.ToString());
            command.ExecuteNonQuery();
        }
        #endregion
        #region DataSelector
        /// <summary>
        /// Writes only the selector header row; DatabaseManager then writes its items one by one
        /// through InsertDataSelectorItem with the same id.
        /// </summary>
        public static void InsertDataSelector(SqlCeConnection conn, DeviceNode node, DeviceCategoryEnum category, Guid id)
        {
            string name = node.Name;
            int categoryValue = (int)category;


            SqlCeCommand cmd = new SqlCeCommand("INSERT INTO " +
                                             "[Selectors] ([ID],[Name],[Category]) VALUES " +
                                             "(@id,@name,@category)", conn);
            cmd.Parameters.AddWithValue("@id", id.ToString());
            cmd.Parameters.AddWithValue("@name", name);
            cmd.Parameters.AddWithValue("@category", categoryValue);
            cmd.ExecuteNonQuery();
        }

        public static void InsertDataSelectorItem(SqlCeConnection conn, DeviceNode deviceNode, Guid id)
        {
            string name = deviceNode.Name;
            int attribute = (int)deviceNode.NodeAttribute;

            SqlCeCommand cmd = new SqlCeCommand("INSERT INTO " +
                                             "[SelectorItems] ([ID], [SelectorID], [Name], [Attribute]) VALUES " +
                                             "(@id, @selectorId, @name, @attribute)", conn);
            // Each item gets a fresh Guid as its own key, while the passed id links it to its
            // selector.
            cmd.Parameters.AddWithValue("@id", Guid.NewGuid().ToString());
            cmd.Parameters.AddWithValue("@selectorId", id.ToString());
            cmd.Parameters.AddWithValue("@name", name);
            cmd.Parameters.AddWithValue("@attribute", attribute);
            cmd.ExecuteNonQuery();
        }

        public static List<DeviceNode> SelectDataSelectors(SqlCeConnection conn, string name)
        {
            List<DeviceNode> selectors = new List<DeviceNode>();

            // LIKE with % on both sides matches names containing the text. An empty name matches
            // every selector, and % or _ inside name act as wildcards.
            SqlCeCommand cmd = new SqlCeCommand("select [ID], [Name], [Category] from [Selectors] where Name like @name", conn);
            cmd.Parameters.AddWithValue("@name", "%" + name + "%");
            SqlCeDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                DeviceNode selector = new DeviceNode(reader[0].ToString());
                selector.Name = reader[1].ToString();
                selector.Category = (DeviceCategoryEnum)Convert.ToInt32(reader[2]);
                selector.ChildNodes = new System.Collections.ObjectModel.ObservableCollection<DeviceNode>();
                selectors.Add(selector);
            }

            // All SelectorItems rows are read and attached by comparing their SelectorID text with
            // the selector Ids loaded above. Items of selectors that the name filter left out are
            // skipped. SetParent and the ChildNodes add link each item in both directions.
            SqlCeCommand items = new SqlCeCommand("select [ID], [SelectorID], [Name], [Attribute] from [SelectorItems]", conn);
            reader = items.ExecuteReader();
            while (reader.Read())
            {
                DeviceNode selector = selectors.Find(s => s.Id == reader[1].ToString());
                if (selector != null)
                {
                    DeviceNode item = new DeviceNode(reader[0].ToString());
                    item.Name = reader[2].ToString();
                    item.NodeAttribute = (DataPointAttributeEnum)Convert.ToInt32(reader[3]);
                    item.SetParent(selector);
                    selector.ChildNodes.Add(item);
                }
            }
            return selectors;
        }

        public static void DeleteDataSelector(SqlCeConnection conn, DeviceNode node)
        {
            // Items are removed before their selector, so no SelectorItems row is left pointing at
            // a deleted selector.
            SqlCeCommand items = new SqlCeCommand("delete from [SelectorItems] where SelectorID = @id", conn);
            items.Parameters.AddWithValue("@id", node.Id);
            items.ExecuteNonQuery();

            SqlCeCommand command = new SqlCeCommand("delete from [Selectors] where ID = @id", conn);
            command.Parameters.AddWithValue("@id", node.Id);
            command.ExecuteNonQuery();
        }

        #endregion
        #region DataPoints
        public static void InsertDataPoint(SqlCeConnection conn, DeviceNode node, DeviceCategoryEnum category)
        {
            string name = node.Name;
            string selectionName = "";
            int categoryValue = (int)category;

            // A null CollectionRefName is stored as an empty string rather than NULL.
            if (node.CollectionRefName != null)
            {
                selectionName = node.CollectionRefName;
            }

            SqlCeCommand cmd = new SqlCeCommand("INSERT INTO [Datapoints]\r\n           ([ID]\r\n           ,[Name]\r\n           ,[DataPointID]\r\n           ,[MinValue]\r\n           ,[MaxValue]\r\n           ,[Attribute]\r\n           ,[Command]\r\n           ,[Unit]\r\n           ,[SelectionName]\r\n            ,[Category])\r\n     VALUES\r\n           (@id\r\n           ,@name\r\n           ,@dataPointId\r\n           ,@minValue\r\n           ,@maxValue\r\n           ,@attribute\r\n           ,@command\r\n           ,@unit\r\n           ,@selectionName\r\n            ,@category)", conn);
            // Each data point row gets a new Guid key, so inserting the same node twice stores two
            // rows.
            cmd.Parameters.AddWithValue("@id", Guid.NewGuid().ToString());
            cmd.Parameters.AddWithValue("@name", name);
            // Null OId, min and max become database NULL, and a null Unit becomes empty. When read
            // back, ToString turns NULL into empty text, so these return as empty strings.
            cmd.Parameters.AddWithValue("@dataPointId", (object)node.OId ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@minValue", (object)node.ParamMinValue ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@maxValue", (object)node.ParamMaxValue ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@attribute", (int)node.NodeAttribute);
            cmd.Parameters.AddWithValue("@command", (int)node.Command);
            cmd.Parameters.AddWithValue("@unit", (object)node.Unit ?? string.Empty);
            cmd.Parameters.AddWithValue("@selectionName", selectionName);
            cmd.Parameters.AddWithValue("@category", categoryValue);
            cmd.ExecuteNonQuery();
        }

        public static void DeleteDataPoint(SqlCeConnection conn, DeviceNode node)
        {
            SqlCeCommand command = new SqlCeCommand("delete from [Datapoints] where ID = @id", conn);
            // A null Id is sent as an empty string.
            command.Parameters.AddWithValue("@id", (object)node.Id ?? string.Empty);
            command.ExecuteNonQuery();
        }

        public static List<DeviceNode> SelectDataPoints(SqlCeConnection conn)
        {
            List<DeviceNode> dataPoints = new List<DeviceNode>();

            // Expects the columns in the order ID, Name, DataPointID, MinValue, MaxValue,
            // Attribute, Command, Unit, SelectionName, Category; SelectionName fills
            // CollectionRefName.
            SqlCeCommand cmd = new SqlCeCommand("select * from [Datapoints]", conn);
            SqlCeDataReader reader = cmd.ExecuteReader();

            while (reader.Read())
            {
                DeviceNode deviceNode = new DeviceNode(reader[0].ToString());
                deviceNode.Name = reader[1].ToString();
                deviceNode.OId = reader[2].ToString();
                deviceNode.ParamMinValue = reader[3].ToString();
                deviceNode.ParamMaxValue = reader[4].ToString();
                deviceNode.NodeAttribute = (DataPointAttributeEnum)Convert.ToInt32(reader[5]);
                deviceNode.Command = (CommandTypeEnum)Convert.ToInt32(reader[6]);
                deviceNode.Unit = reader[7].ToString();
                deviceNode.CollectionRefName = reader[8].ToString();
                deviceNode.Category = (DeviceCategoryEnum)Convert.ToInt32(reader[9]);
                dataPoints.Add(deviceNode);
            }
            return dataPoints;
        }
        /// <summary>
        /// Same mapping as SelectDataPoints, filtered to names containing the text, with the same
        /// LIKE rules as SelectDataSelectors.
        /// </summary>
        public static List<DeviceNode> SelectDataPointsByName(SqlCeConnection conn, string name)
        {
            List<DeviceNode> dataPoints = new List<DeviceNode>();

            var query = "select * from [Datapoints] where Name like @name";

            SqlCeCommand cmd = new SqlCeCommand(query, conn);
            cmd.Parameters.AddWithValue("@name", "%" + name + "%");
            SqlCeDataReader reader = cmd.ExecuteReader();

            while (reader.Read())
            {
                DeviceNode deviceNode = new DeviceNode(reader[0].ToString());
                deviceNode.Name = reader[1].ToString();
                deviceNode.OId = reader[2].ToString();
                deviceNode.ParamMinValue = reader[3].ToString();
                deviceNode.ParamMaxValue = reader[4].ToString();
                deviceNode.NodeAttribute = (DataPointAttributeEnum)Convert.ToInt32(reader[5]);
                deviceNode.Command = (CommandTypeEnum)Convert.ToInt32(reader[6]);
                deviceNode.Unit = reader[7].ToString();
                deviceNode.CollectionRefName = reader[8].ToString();
                deviceNode.Category = (DeviceCategoryEnum)Convert.ToInt32(reader[9]);
                dataPoints.Add(deviceNode);
            }
            return dataPoints;
        }

        #endregion
    }
}
