#!/usr/bin/env python3
"""Stand-in for the company's mail web service (Mail_WebServices.asmx), which can't be had here.

It listens on 127.0.0.1, takes the SOAP 1.1 call MailSendReplyTo that CyraLix's proxy sends and,
instead of mailing, writes each mail as one .eml file into the outbox folder given at its start.
Usage: mail_webservice.py OUTBOX [PORT]
"""
import http.server
import os
import sys
import time
import xml.etree.ElementTree as ET
from email.message import EmailMessage

NS = "{http://tempuri.org/}"
FIELDS = ("from", "replyTo", "to", "cc", "bcc", "subject", "body")
HEADERS = ("From", "Reply-To", "To", "Cc", "Bcc", "Subject")
RESPONSE = b"""<?xml version="1.0" encoding="utf-8"?>
<soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/"><soap:Body>
<MailSendReplyToResponse xmlns="http://tempuri.org/" /></soap:Body></soap:Envelope>"""


class Handler(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        envelope = ET.fromstring(self.rfile.read(int(self.headers["Content-Length"])))
        call = envelope.find(".//" + NS + "MailSendReplyTo")
        if call is None:
            self.send_error(400, "only MailSendReplyTo is served")
            return
        values = {name: call.findtext(NS + name) or "" for name in FIELDS}
        mail = EmailMessage()
        for header, name in zip(HEADERS, FIELDS):
            if values[name]:
                mail[header] = values[name]
        mail.set_content(values["body"], subtype="html", cte="8bit")
        name = "%d.eml" % time.time_ns()
        with open(os.path.join(self.server.outbox, name), "wb") as f:
            f.write(bytes(mail))
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(RESPONSE)))
        self.end_headers()
        self.wfile.write(RESPONSE)


if __name__ == "__main__":
    server = http.server.HTTPServer(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 18025), Handler)
    server.outbox = sys.argv[1]
    os.makedirs(server.outbox, exist_ok=True)
    server.serve_forever()
