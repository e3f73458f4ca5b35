/*
 * xUnit tests for the licence dialog, the two settings files and boolean parsing. The constructor
 * runs before each test and loads both settings files, so those files must exist beside the test
 * binaries. The tests read and write the same settings and locked-key files on disk.
 */
using System;
using System.IO;
using System.Windows.Forms;
using BririVex.Core;
using BririVex.Security;
using Xunit;

namespace BririVex.Tests
{
    public class LicenceTests
    {
        public LicenceTests()
        {
            clsKeySettings.LoadXml();
            clsSettings.LoadXml();
        }

        [Fact]
        public void RefusingLicenceServerKeepsEveryKeyCheckFalseAndOpenKeySavesTypedKey()
        {
            frmEnterKey frmEnterKey_Obj = new frmEnterKey(MainModule.GetCurrentDate());
            string SqlServerInstance = string.Empty;
            Assert.False(frmEnterKey_Obj.CheckRegisterKey(false, ref SqlServerInstance));
            // The saved connection string is expected to name localhost as its data source.
            Assert.Equal("localhost", SqlServerInstance);
            string TypedKey = Guid.NewGuid().ToString();
            // ShowDialog blocks, so the Shown handler types the key and clicks the accept button,
            // which closes the dialog with OK.
            frmEnterKey_Obj.Shown += (sender, e) =>
            {
                frmEnterKey_Obj.Controls["txtKey"].Text = TypedKey;
                ((Button)frmEnterKey_Obj.AcceptButton).PerformClick();
            };
            // OK means the key gets saved, yet the check is still expected to fail because no
            // valid key comes back.
            Assert.False(frmEnterKey_Obj.OpenKey(false));
            Assert.False(frmEnterKey_Obj.CheckLicenceKey(false));
            // Clearing the field first proves the value is read back from the file.
            clsSettings.licenseMachineKey = null;
            clsSettings.LoadXml();
            Assert.Equal(TypedKey, clsSettings.licenseMachineKey);
        }

        [Fact]
        public void CreateLockedKeyWritesServerListIntoLockedKeyFile()
        {
            // Seeding an old entry shows the file is replaced with an empty JSON list.
            File.WriteAllText(MainModule.LockedKeyPath, "[{\"id\":\"old\"}]");
            clsCheckKey.CreateLockedKey();
            Assert.Equal("[]", File.ReadAllText(MainModule.LockedKeyPath));
        }

        [Fact]
        public void SettingsFilesKeepWhatSaveXmlWrote()
        {
            string ConnectionString = "Data Source=localhost;Initial Catalog=" + Guid.NewGuid();
            clsSettings.ConnectionString = ConnectionString;
            clsSettings.SaveXml();
            clsKeySettings.IsAdmin = false;
            clsKeySettings.SaveXml();
            // Opposite values are set before loading, so the asserts pass only if LoadXml reads
            // back what was saved.
            clsSettings.ConnectionString = null;
            clsKeySettings.IsAdmin = true;
            clsSettings.LoadXml();
            clsKeySettings.LoadXml();
            Assert.Equal(ConnectionString, clsSettings.ConnectionString);
            Assert.False(clsKeySettings.IsAdmin);
        }

        [Fact]
        public void ParseBooleanReadsCountBitAndDBNull()
        {
            // Non-zero numbers are expected to read as true, and DBNull or null as false.
            Assert.True(MainModule.ParseBoolean(2));
            Assert.False(MainModule.ParseBoolean(0));
            Assert.True(MainModule.ParseBoolean(true));
            Assert.False(MainModule.ParseBoolean(DBNull.Value));
            Assert.False(MainModule.ParseBoolean(null));
        }
    }
}
