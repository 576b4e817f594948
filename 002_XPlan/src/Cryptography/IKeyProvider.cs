/*
 * Supplies key bytes by key set, with a settable default key index.
 */
namespace XPlan.Cryptography
{

    public interface IKeyProvider
    {
        int DefaultKeyIndex { get; set; }

        byte[] GetKey(int keySet = 0);
    }
}
