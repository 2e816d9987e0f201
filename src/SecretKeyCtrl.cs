/*
 * Creates and fetches per-user one-time-password secrets: 20 random bytes from the system's
 * cryptographic generator are Base32 encoded and stored through SecretKeyMgr, only when the user
 * has none yet.
 */
using ApplicationManager;
using IdServer;
using IdServer.Model;

namespace IdServer
{
    public class SecretKeyCtrl
    {
        public static string generateOtpSecret()
        {
            byte[] secretKeyBytes = new byte[20];
            using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                rng.GetBytes(secretKeyBytes);
            }

            // Twenty bytes are 160 bits, which encode to exactly 32 Base32 characters with no '='
            // padding.
            return Base32Encoding.ToString(secretKeyBytes);
        }

        public SecretKey get(string _username)
        {
            SecretKeyMgr secretKeyMgr = new SecretKeyMgr();
            return secretKeyMgr.get(_username);
        }

        public void generateSecretKey(string _username)
        {
            SecretKeyMgr secretKeyMgr = new SecretKeyMgr();
            SecretKey secret = secretKeyMgr.get(_username);

            // An existing secret is left untouched, so repeated calls never rotate the key.
            if (secret == null)
            {
                secret = new SecretKey()
                {
                    username = _username,
                    secretKey = generateOtpSecret()
                };
                secretKeyMgr.set(secret);
            }
        }
    }
}
