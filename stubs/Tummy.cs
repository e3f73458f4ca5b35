// Stand-in for Encryption.Tummy, the client of the vendor's licence server, which can't be had here.
// Like a licence server that refuses every request, it knows no key: getKey returns null and no key is listed as blocked.
using System.Collections.Generic;

namespace Encryption
{
    public static class Tummy
    {
        public static ntSecurity.Key getKey(string MachineKey)
        {
            return null;
        }
        public static List<ntSecurity.Key> getBlockedKeys()
        {
            return new List<ntSecurity.Key>();
        }
    }
}
