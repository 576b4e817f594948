/*
 * Supplies key bytes to the cryptography layer from cached hex strings. Index 1, the default,
 * gives the server key. Index 2 gives the key cached for the client id passed to the constructor.
 */
using System;
using XPlan.Cryptography;

namespace XPlan
{
    public class CustomKeyProvider : IKeyProvider
    {
        public const int PresetKeyIndex = 1;


        private long clientId;


        public int DefaultKeyIndex 
        { 
            get; set; 
        }

        public CustomKeyProvider(long clientId)
        {
            DefaultKeyIndex = PresetKeyIndex;
            this.clientId = clientId;
        }

        /// <summary>
        /// With index 0, DefaultKeyIndex is used instead. GetKey(2) with clientId 0 throws
        /// InvalidOperationException, and with no cached key it throws CryptoKeyMissingException.
        /// Any index other than 1 or 2 throws ArgumentOutOfRangeException.
        /// </summary>
        public byte[] GetKey(int keySetIndex = 0)
        {
            int keyIndex = keySetIndex;
            if (keyIndex == 0)
                keyIndex = DefaultKeyIndex;

            if (keyIndex == PresetKeyIndex)
                return Common.Common.HexToByteArray(StoreSettings.ServerKeyCache);
            else if (keyIndex == 2)
            {
                if (clientId == 0)
                    throw new InvalidOperationException();

                string keyHex = StoreSettings.GetClientKeyCache(clientId);
                if (String.IsNullOrEmpty(keyHex))
                    throw new CryptoKeyMissingException();

                return Common.Common.HexToByteArray(keyHex);
            }

            throw new ArgumentOutOfRangeException();
        }
    }
}
