#!/usr/bin/env python3
"""Stand-in for the salon's web server: salon-server.py PORT FOLDER.
GET /index.php answers 200; POST /admin/backupTransactionsExcel.php?talrovo_id=N keeps the workbook of the
multipart upload as FOLDER/N.xlsx and answers 200; anything else 404."""
import email.parser
import email.policy
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def answer(self, status):
        self.send_response(status)
        self.send_header("Content-Length", "0")
        self.end_headers()

    def do_GET(self):
        self.answer(200 if urlsplit(self.path).path == "/index.php" else 404)

    def do_POST(self):
        url = urlsplit(self.path)
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        talrovo_id = parse_qs(url.query).get("talrovo_id", [""])[0]
        if url.path != "/admin/backupTransactionsExcel.php" or not talrovo_id.isdigit():
            return self.answer(404)
        message = email.parser.BytesParser(policy=email.policy.default).parsebytes(
            b"Content-Type: " + self.headers["Content-Type"].encode() + b"\r\n\r\n" + body)
        for part in message.iter_parts() if message.is_multipart() else []:
            if part.get_filename():
                with open(os.path.join(sys.argv[2], talrovo_id + ".xlsx"), "wb") as f:
                    f.write(part.get_payload(decode=True))
                return self.answer(200)
        self.answer(400)


if __name__ == "__main__":
    os.makedirs(sys.argv[2], exist_ok=True)
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
