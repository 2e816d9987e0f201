/*
 * Plain data shapes for password handling, each carrying the username from PasswordControl: a
 * change with old and new password, a reset with code and password, and a mailed code with a reset
 * link.
 */
using ApplicationManager;
using IdServer;
using IdServer.Model;
using StoreManager;

namespace IdServer
{
    public class PasswordControl
    {
        public string username;
    }
    public class ChangePW : PasswordControl
    {
        public string oldPW;
        public string newPW;
    }
    public class ResetPW : PasswordControl
    {
        public int code;
        public string password;
    }
    public class MailCode : PasswordControl
    {
        public int code;
        public string resetUrl;
    }

}
