using ntSecurity;
using System;

namespace BririVex.Security
{
    class Program
    {
        static void Main(string[] args)
        {
            // Both settings files must load before the key is read.
            clsKeySettings.LoadXml();
            Core.clsSettings.LoadXml();
            clsKeySettings.IsAdmin = true;
            ntSecurity.Key GlobalKey = Core.clsCheckKey.getKey();
            // A null key from a failed lookup leaves IsAdmin true.
            if (GlobalKey != null)
            {
                if (GlobalKey.IsExpired || GlobalKey.IsBlocked)
                {
                    clsKeySettings.IsAdmin = false;
                }
            }
            if (clsKeySettings.IsAdmin)
            {
                string SqlServerInstance = string.Empty;
                frmEnterKey frmEnterKey_Obj = new frmEnterKey(Core.MainModule.GetCurrentDate());
                if (!frmEnterKey_Obj.CheckRegisterKey(true, ref SqlServerInstance))
                {
                    clsKeySettings.IsAdmin = false;
                    if (!frmEnterKey_Obj.OpenKey(true))
                    {
                        clsKeySettings.IsAdmin = false;
                    }
                }
                // This result overrides every earlier assignment to IsAdmin.
                clsKeySettings.IsAdmin = frmEnterKey_Obj.CheckLicenceKey(false);
            }
            // The outcome is saved before it is reported.
            clsKeySettings.SaveXml();
            if (!clsKeySettings.IsAdmin)
            {
                Console.WriteLine("Not valid Key");
                Console.ReadKey();
            }
        }
    }
}
