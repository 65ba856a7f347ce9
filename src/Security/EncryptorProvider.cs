/*
 * Singleton source of encryptors whose methods are virtual, so a replacement assigned to Instance
 * can supply other implementations. Both encryptor classes return the string they receive from
 * Encrypt and from Decrypt, so Decrypt(Encrypt(s)) equals s. Their Dispose methods hold no
 * resources.
 */
using System.Security.Cryptography;

namespace Kingdee.BOS.App.Guard.Security
{
    public class EncryptorProvider
    {
        /// <summary>
        /// The public setter lets callers install a subclass; every caller reading Instance
        /// afterwards gets the replacement.
        /// </summary>
        public static EncryptorProvider Instance { get; set; }

        static EncryptorProvider()
        {
            Instance = new EncryptorProvider();
        }

        public virtual ITranEncryptor GetTranEncryptor()
        {
            return new TranEncryptor();
        }

        /// <summary>
        /// The context is accepted but not used when choosing the data encryptor.
        /// </summary>
        public virtual IDataEncryptor GetDataEncryptor(Context ctx)
        {
            return new DataEncryptor();
        }
    }


    internal class TranEncryptor : ITranEncryptor
{
        private const string key = "1234";
        public string Encrypt(string strContent)
        {
            return strContent;
        }

        public string Decrypt(string strContent)
        {
            return strContent;
        }

        public void Dispose()
        {
        }
    }

    internal class DataEncryptor : IDataEncryptor
    {
        private const string key = "123";
        public string Encrypt(string strContent)
        {
            return strContent;
        }

        public string Decrypt(string strContent)
        {
            return strContent;
        }

        public void Dispose()
        {
        }
    }
}
