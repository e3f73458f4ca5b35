/*
 * Keeps the IsAdmin flag in KeySettings.xml beside the application; LoadXml reads it and SaveXml
 * rewrites it.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace BririVex.Security
{
    public static class clsKeySettings
    {
        public static bool IsAdmin;
        static string KeySettingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KeySettings.xml");
        public static void LoadXml()
        {
            // Throws if the file or its IsAdmin element is missing, because the bool cast needs an
            // element.
            IsAdmin = (bool)XElement.Load(KeySettingsPath).Element("IsAdmin");
        }
        public static void SaveXml()
        {
            new XElement("KeySettings", new XElement("IsAdmin", IsAdmin)).Save(KeySettingsPath);
        }
    }
}
