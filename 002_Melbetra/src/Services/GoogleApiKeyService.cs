/*
 * Hands out keys in round-robin order from a settable list, and falls back to a built-in list of
 * eighteen entries while that list is empty. The position is static, so all callers in the process
 * share one rotation.
 */
using System;
using System.Linq;

namespace Melbetra.Services
{
    public static class GoogleApiKeyService
    {
        static string[] backupKeyList = new string[]
        {
            "YOUR_GOOGLE_API_KEY_1",
            "YOUR_GOOGLE_API_KEY_2",
            "YOUR_GOOGLE_API_KEY_3",
            "YOUR_GOOGLE_API_KEY_4",
            "YOUR_GOOGLE_API_KEY_5",
            "YOUR_GOOGLE_API_KEY_6",
            "YOUR_GOOGLE_API_KEY_7",
            "YOUR_GOOGLE_API_KEY_8",
            "YOUR_GOOGLE_API_KEY_9",
            "YOUR_GOOGLE_API_KEY_10",
            "YOUR_GOOGLE_API_KEY_11",
            "YOUR_GOOGLE_API_KEY_12",
            "YOUR_GOOGLE_API_KEY_13",
            "YOUR_GOOGLE_API_KEY_14",
            "YOUR_GOOGLE_API_KEY_15",
            "YOUR_GOOGLE_API_KEY_16",
            "YOUR_GOOGLE_API_KEY_17",
            "YOUR_GOOGLE_API_KEY_18",
        };

        static string[] KeyList = new string[0];
        
        static int CurrentKey { get; set; } = 0;

        public static String GetNextKey()
        {
            String key = "";
            
            // An empty array passed to SetKeyList also triggers this fallback on the next call.
            if (!KeyList.Any())
            {
                KeyList = backupKeyList;
            }

            // Wraps the position in case a shorter list was set. For example, position 5 with a
            // new 3-key list gives index 2, and the position then becomes 0.
            CurrentKey %= KeyList.Length;
            key = KeyList[CurrentKey];
            CurrentKey = (CurrentKey + 1) % KeyList.Length;

            return key;
        }

        public static void SetKeyList(String[] keys)
        {
            KeyList = keys;
        }
    }
}
