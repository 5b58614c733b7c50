#!/usr/bin/env python3
"""Stand-in für die Server des Patchers, die es hier nicht gibt: den Update-Server http://updates.example/
(TBHOME) und den Log-Service http://logservice.example/Service.asmx/LogPatcherEntry (CPatcherLog).

Der Patcher erreicht ihn als HTTP-Proxy (http_proxy=http://127.0.0.1:PORT), die URLs im Code bleiben.
GET liefert eine Datei aus dem Datenordner nach dem Pfad der URL (doppelte / zählen einfach), sonst 404.
POST an den Log-Service hängt dessen Formularfelder (Version, Datei, Zeit, Lizenz, Art) an die Logdatei an.
Die erste Ausgabezeile ist "PORT <n>".
"""
import argparse
import os
import posixpath
import sys
import time
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

LOG_FIELDS = ("sP_Version", "sP_Filename", "sP_Zeitstempel", "sP_Lizenz", "sP_Art")


class Handler(BaseHTTPRequestHandler):
    def url_path(self):
        return urllib.parse.unquote(urllib.parse.urlsplit(self.path).path)

    def answer(self, code, body, content_type="application/octet-stream"):
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        relative = posixpath.normpath("/" + self.url_path()).lstrip("/")
        file_name = os.path.join(self.server.data, relative)
        if not relative or not os.path.isfile(file_name):
            self.answer(404, b"Not Found", "text/plain")
            return
        self.send_response(200)
        self.send_header("Content-Type", "application/octet-stream")
        self.send_header("Content-Length", str(os.path.getsize(file_name)))
        self.end_headers()
        with open(file_name, "rb") as source:
            while True:
                chunk = source.read(16384)
                if not chunk:
                    break
                self.wfile.write(chunk)
                time.sleep(self.server.chunk_delay)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8", "replace")
        if not self.url_path().endswith("/Service.asmx/LogPatcherEntry"):
            self.answer(404, b"Not Found", "text/plain")
            return
        fields = urllib.parse.parse_qs(body, keep_blank_values=True)
        with open(self.server.log, "a", encoding="utf-8") as log:
            log.write("\t".join(fields.get(name, [""])[0] for name in LOG_FIELDS) + "\n")
        self.answer(200, b'<?xml version="1.0" encoding="utf-8"?><boolean>true</boolean>', "text/xml")

    def log_message(self, format, *args):
        sys.stderr.write("%s\n" % (format % args))


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--data", required=True, help="Datenordner (Wurzel von http://updates.example/)")
    parser.add_argument("--log", required=True, help="Datei für die Einträge des Log-Service")
    parser.add_argument("--port", type=int, default=0, help="0: ein freier Port")
    parser.add_argument("--chunk-delay", type=float, default=0.0, help="Pause je 16 KB beim Senden (Sekunden)")
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.data, server.log, server.chunk_delay = args.data, args.log, args.chunk_delay
    print("PORT %d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
