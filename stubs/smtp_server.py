#!/usr/bin/python3
"""Stand-in for the mail server (not the real one): an SMTP server on this machine, from Debian's
python3-aiosmtpd, that offers STARTTLS with a self-signed certificate for CN=localhost, checks AUTH
against smtp_username/smtp_password of the Web.config it is given, and keeps each message it receives
as a file <n>.eml in the mail folder.

usage: smtp_server.py WEB_CONFIG MAIL_DIR CERT KEY"""
import os, signal, ssl, sys, xml.etree.ElementTree as ET
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult

config, mail_dir, cert, key = sys.argv[1:5]
settings = {x.get("key"): x.get("value") for x in ET.parse(config).getroot().iter("add")}


def authenticate(server, session, envelope, mechanism, auth_data):
    ok = (auth_data.login.decode(), auth_data.password.decode()) == (settings["smtp_username"], settings["smtp_password"])
    return AuthResult(success=ok)


class KeepMail:
    async def handle_DATA(self, server, session, envelope):
        name = os.path.join(mail_dir, "%d.eml" % (len(os.listdir(mail_dir)) + 1))
        with open(name + ".tmp", "wb") as f:
            f.write(b"X-Rcpt-To: " + ", ".join(envelope.rcpt_tos).encode() + b"\r\n" + envelope.content)
        os.rename(name + ".tmp", name)
        return "250 OK"


tls = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
tls.set_ciphers("DEFAULT:@SECLEVEL=0")  # Mono's client fails the handshake otherwise
tls.load_cert_chain(cert, key)
os.makedirs(mail_dir, exist_ok=True)
controller = Controller(KeepMail(), hostname="127.0.0.1", port=int(settings["smtp_port"]), tls_context=tls,
                        require_starttls=True, authenticator=authenticate, auth_require_tls=True)
controller.start()
print("mail stand-in on port", settings["smtp_port"], "keeping mail in", mail_dir, flush=True)
signal.pause()
