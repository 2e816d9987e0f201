/*
 * Turns numeric error ids into messages in the session's language, fills numbered placeholders,
 * and throws them as plain exceptions when an assertion fails. Message lookup goes through an
 * ErrorMsgMgr keyed by error id and language id.
 */
using ApplicationManager;
using IdServer;
using IdServer.Model;
using System;
using System.Linq;
using System.Security.Cryptography;
using StoreManager;
using System.Web;

public static class ErrorCtrl
{

    public static void assert(SessionInfo _sessionInfo, bool _status, int _error, string[] _replacements = null,string _errorsXmlFile=null)
    {
        if (!_status)
        {
            // Only a false status raises; the exception carries the localized, already formatted
            // message.
            throw new Exception(errorMsg(_sessionInfo, _error, _replacements));
        }
    }

    public static string format(string _errorMsg, string[] _replacements)
    {
        if (_replacements != null)
        {
            for (int n = 0; n < _replacements.Count(); n++)
            {
                // Placeholders are "%s" followed by the replacement's index, e.g. "Account %s0
                // locked" with ["ops"] gives "Account ops locked".
                string placeholder = string.Format("%s{0}", n);
                _errorMsg = _errorMsg.Replace(placeholder, _replacements[n]);
            }
        }

        return _errorMsg;
    }

    public static string errorMsg(SessionInfo _sessionInfo, int _errorId, string[] _replacements=null)
    {
        ErrorMsgMgr errorMsgMgr = new ErrorMsgMgr(_sessionInfo);
        // The lookup key is the pair of error id and the session's language id, in that order.
        ErrorMsg error = errorMsgMgr.get(new int[] { _errorId, _sessionInfo.languageId });
        if (error == null)
        {
            // An id with no stored message still yields text, so assert still throws when the
            // message is missing.
            return string.Format("unknown error id {0}", _errorId);
        }

        if (_replacements != null)
        {
            return format(error.errorMsg, _replacements);
        }

        return error.errorMsg;
    }
    public static string errorMsg(SessionInfo _sessionInfo, int _errorId, int _replacement)
    {
        string[] replacement = new string[] { _replacement.ToString() };
        return errorMsg(_sessionInfo, _errorId, replacement);
    }

    public static string errorMsg(SessionInfo _sessionInfo, int _errorId, string _replacement)
    {
        string[] replacement = new string[] { _replacement };
        return errorMsg(_sessionInfo, _errorId, replacement);
    }
}
