/*
 * Handles refresh-token logout and renewal: tokens are stored under their refresh-token string
 * with a bl flag, logout sets that flag on the current token, and renewal sets it and then stores
 * the newly issued refresh token as a fresh unflagged record.
 */
using ApplicationManager;
using ApplicationManager.JWTMiddleWare;
using IdServer.Model;
using StoreManager;
using System;

namespace IdServer
{
    public class TokenCtrl : IdServerBaseCtrl<Token>
    {
        public TokenCtrl() : base()
        {
            model = new TokenMgr();
        }

        public void logout(string _refreshToken)
        {
            Token token = model.get(_refreshToken);
            ErrorCtrl.assert(sessionInfo, token != null, (int)ErrorId.UNKNOWN_TOKEN);
            // Safe to read bl here because the assert above throws first when no token is found.
            ErrorCtrl.assert(sessionInfo, !token.bl, (int)ErrorId.BLACK_LISTED_TOKEN);

            token.bl = true;
            model.set(token);
        }

        public void renew(JWT _current)
        {
            ErrorCtrl.assert(sessionInfo, _current != null, (int)ErrorId.UNKNOWN_TOKEN);
            TokenMgr tokenMgr = new TokenMgr();
            Token token = tokenMgr.get(_current.refreshToken);
            if (token == null)
            {
                throw new Exception(ErrorCtrl.errorMsg(sessionInfo, (int)ErrorId.UNKNOWN_TOKEN));
            }
            if (token.bl)
            {
                throw new Exception(ErrorCtrl.errorMsg(sessionInfo, (int)ErrorId.BLACK_LISTED_TOKEN));
            }
            // The old token is flagged and saved before new tokens are issued, so it cannot be
            // renewed twice; if issuing fails afterwards, it stays flagged.
            token.bl = true;
            tokenMgr.set(token);

            _current.accessToken = JWTCtrl.renew(token.id, false);
            _current.refreshToken = JWTCtrl.renew(token.id, true);

            // The new record is keyed by the refresh token string, which is what logout and the
            // next renew look up.
            tokenMgr.set(new Token() { id = _current.refreshToken, bl = false });
        }
    }
}
