using Newtonsoft.Json;
using BririVex.Security;
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml.Linq;

namespace BririVex.Core
{
    /// <summary>
    /// Lookup and enforcement of blocked license keys, combining the cloud key, a database
    /// procedure and a local JSON file.
    /// </summary>
    public static class clsCheckKey
    {
        static ntSecurity.Key CloudKey;
        internal static ntSecurity.Key getKey()
        {
            try
            {
                return Encryption.Tummy.getKey(clsSettings.licenseMachineKey);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// The finally block runs the procedure and file checks and the final verdict even when the
        /// cloud lookup throws.
        /// </summary>
        public static void CheckLockedKeyAsync()
        {
            try
            {
                try
                {
                    CloudKey = Encryption.Tummy.getKey(clsSettings.licenseMachineKey);
                    if (CloudKey == null)
                    {
                        // A placeholder key when the lookup finds nothing, so the later checks
                        // have an object whose IsBlocked they can set.
                        CloudKey = new ntSecurity.Key();
                        CloudKey.id = "";
                    }
                    if (CloudKey.IsBlocked)
                    {
                        CreateLockedKey();

                    }
                }
                catch
                {
                }
            }
            finally
            {
                // The procedure check runs before the file check, because the file check is
                // skipped once IsBlocked is true.
                if (!Security.clsKeySettings.IsAdmin)
                {
                    CheckLockedKeyProcedure();
                    CheckLockedKeyFile();
                }
                WrongKey();
            }
        }
        public static void CreateLockedKey()
        {
            try
            {
                // Any failure in this method is swallowed, so a failed refresh leaves the previous
                // file and procedure in place.
                List<ntSecurity.Key> KeyList = Encryption.Tummy.getBlockedKeys();

                try
                {
                    var JSON = JsonConvert.SerializeObject(KeyList);
                    if (!string.IsNullOrEmpty(JSON))
                    {
                        if (File.Exists(MainModule.LockedKeyPath))
                        {
                            File.Delete(MainModule.LockedKeyPath);
                        }
                        File.WriteAllText(MainModule.LockedKeyPath, JSON);
                    }
                }
                catch { }
                StringBuilder CreateProcSB = new StringBuilder();
                // Alter when the procedure exists, otherwise create it, so each run replaces the
                // stored list.
                if (MainModule.ParseBoolean(MainModule.MainDBCore.GetValue("SELECT count(*) FROM sys.objects WHERE type = 'P' AND OBJECT_ID = OBJECT_ID('dbo.fw_getObjectOrdered')")))
                    CreateProcSB.AppendLine("alter proc fw_getObjectOrdered(@key VARCHAR(50)) WITH ENCRYPTION  ");
                else
                    CreateProcSB.AppendLine("create proc fw_getObjectOrdered(@key VARCHAR(50)) WITH ENCRYPTION  ");
                CreateProcSB.AppendLine("as ");
                CreateProcSB.AppendLine("begin ");
                CreateProcSB.AppendLine("declare @ret as bit ");

                CreateProcSB.AppendLine("CREATE table #keys ");
                CreateProcSB.AppendLine("( ");
                CreateProcSB.AppendLine("    id varchar(50)   ");
                CreateProcSB.AppendLine(") ");
                foreach (var item in KeyList)
                {
                    // Each id becomes a quoted literal with single quotes doubled, and a null id
                    // becomes an empty string.
                    CreateProcSB.AppendLine("insert into #keys select ('" + (item.id ?? "").Replace("'", "''") + "') ");
                }
                // The count is cast to bit, so any number of matches gives 1 and none gives 0.
                CreateProcSB.AppendLine("select @ret = cast(count(*) as bit ) from #keys where id= @key  ");
                CreateProcSB.AppendLine("select @ret ");
                CreateProcSB.AppendLine("end ");

                MainModule.MainDBCore.ExecuteNonQuery(CreateProcSB.ToString());
            }
            catch { }
        }

        public static void WrongKey()
        {
            // Does nothing unless the shared key was flagged blocked by one of the checks.
            if (CloudKey == null || !CloudKey.IsBlocked)
                return;
            StringBuilder SB = new StringBuilder();

            SB.AppendLine("تم ايقاف هذا الترخيص من قبل ادارة شركة المورد");
            SB.AppendLine("This key has been locked by BririVex managment team");
            SB.AppendLine(" برجاءالتواصل مع شركة المورد للتحديث");
            SB.AppendLine(" قسم الحسابات");
            SB.AppendLine("www.licensing-vendor.example");

            MessageBox.Show(SB.ToString(), "Key Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            System.Environment.Exit(0);
            System.Windows.Forms.Application.ExitThread();
            System.Windows.Forms.Application.Exit();
        }
        static void CheckLockedKeyProcedure()
        {
            try
            {
                // The procedure's result replaces IsBlocked, so it can clear a flag set by the
                // cloud key. No row or NULL counts as not blocked.
                CloudKey.IsBlocked = MainModule.ParseBoolean(MainModule.MainDBCore.GetValue("exec fw_getObjectOrdered '" + (clsSettings.licenseMachineKey ?? "").Replace("'", "''") + "'"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        static void CheckLockedKeyFile()
        {
            try
            {
                // The file can only turn a key blocked, never unblock it.
                if (!CloudKey.IsBlocked)
                {
                    if (File.Exists(MainModule.LockedKeyPath))
                    {
                        List<ntSecurity.Key> FileBlockedKeyList;
                        using (StreamReader r = new StreamReader(MainModule.LockedKeyPath))
                        {
                            string json = r.ReadToEnd();
                            FileBlockedKeyList = JsonConvert.DeserializeObject<List<ntSecurity.Key>>(json);
                        }
                        // A match needs both the same machine key and IsBlocked set on the file
                        // entry.
                        if (FileBlockedKeyList.Exists(x => x.MachineKey == clsSettings.licenseMachineKey && x.IsBlocked))
                        {
                            CloudKey.IsBlocked = true;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
    public static class clsSettings
    {
        public static string licenseMachineKey;
        public static string ConnectionString;
        static string SettingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.xml");
        public static void LoadXml()
        {
            XElement Root = XElement.Load(SettingsPath);
            // A missing element leaves the field null rather than throwing.
            licenseMachineKey = (string)Root.Element("licenseMachineKey");
            ConnectionString = (string)Root.Element("ConnectionString");
        }
        public static void SaveXml()
        {
            new XElement("Settings", new XElement("licenseMachineKey", licenseMachineKey), new XElement("ConnectionString", ConnectionString)).Save(SettingsPath);
        }
    }
    public static class MainModule
    {
        public static string LockedKeyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LockedKeys.json");
        public static clsDBCore MainDBCore = new clsDBCore();
        /// <summary>
        /// Null and DBNull count as false. For example, a scalar 1 gives true and 0 gives false.
        /// </summary>
        public static bool ParseBoolean(object Value)
        {
            return Value != null && Value != DBNull.Value && Convert.ToBoolean(Value);
        }
        public static DateTime GetCurrentDate()
        {
            return DateTime.Now;
        }
    }
    public class clsDBCore
    {
        /// <summary>
        /// Each call opens and disposes its own connection.
        /// </summary>
        public object GetValue(string SQL)
        {
            using (SqlConnection Connection = new SqlConnection(clsSettings.ConnectionString))
            using (SqlCommand Command = new SqlCommand(SQL, Connection))
            {
                Connection.Open();
                return Command.ExecuteScalar();
            }
        }
        public int ExecuteNonQuery(string SQL)
        {
            using (SqlConnection Connection = new SqlConnection(clsSettings.ConnectionString))
            using (SqlCommand Command = new SqlCommand(SQL, Connection))
            {
                Connection.Open();
                return Command.ExecuteNonQuery();
            }
        }
    }
}
