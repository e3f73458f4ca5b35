/*
 * Plain licence key record with machine key and blocked and expired flags.
 */
namespace ntSecurity
{
    public class Key
    {
        public string id;
        public string MachineKey;
        public bool IsBlocked;
        public bool IsExpired;
    }
}
