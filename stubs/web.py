#!/usr/bin/env python3
"""Stand-in for the web that the programs reach: the picture-of-the-day sites, the update files and
the maker's three SOAP services (IErrorReportingService, IUpdateService, IUpdateServiceAzure).

    python3 stubs/web.py ROOT [PORT]

Listens on 127.0.0.1:PORT (a free port when none is given), prints the port on its first line, and
is reached as a proxy (http_proxy=http://127.0.0.1:PORT under Mono), so the code's addresses stay
as they are. GET http://HOST/PATH answers the file ROOT/HOST/PATH (index.html for a folder), 404
where there is none. A SOAP POST to http://HOST/PATH works on files in the folder ROOT/HOST/PATH:
  ReportError       appends "APPNAME VERSION: MESSAGE" to errors.txt;
  GetLatestVersion  answers the highest version listed in setups.txt (lines "VERSION URL");
  GetSetupUrl       answers the URL listed there for the version asked about ("" when none).
"""
import mimetypes
import os
import sys
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote, urlsplit
from xml.sax.saxutils import escape

SOAP = "http://schemas.xmlsoap.org/soap/envelope/"
SYSTEM = "http://schemas.datacontract.org/2004/07/System"
VERSION_FIELDS = ("_Major", "_Minor", "_Build", "_Revision")


def parse_version(text):
    parts = [int(p) for p in text.strip().split(".")]
    return tuple(parts + [-1] * (4 - len(parts)))


def format_version(version):
    return ".".join(str(p) for p in version if p >= 0)


def read_version(element):
    fields = {child.tag.split("}")[-1]: int(child.text) for child in element}
    return tuple(fields.get(name, -1) for name in VERSION_FIELDS)


def write_version(name, version):
    fields = sorted(zip(VERSION_FIELDS, version))
    inner = "".join("<a:%s>%d</a:%s>" % (field, value, field) for field, value in fields)
    return '<%s xmlns:a="%s">%s</%s>' % (name, SYSTEM, inner, name)


def read_setups(folder):
    path = os.path.join(folder, "setups.txt")
    if not os.path.isfile(path):
        return []
    with open(path, encoding="utf-8") as f:
        return [(parse_version(version), url) for version, url in (line.split() for line in f if line.strip())]


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def location(self):
        url = urlsplit(self.path)
        host = url.hostname or self.headers.get("Host", "").split(":")[0]
        return os.path.join(self.server.root, host, unquote(url.path).lstrip("/"))

    def answer(self, status, body, content_type):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        path = self.location()
        if os.path.isdir(path):
            path = os.path.join(path, "index.html")
        if not os.path.isfile(path):
            self.answer(404, b"Not Found", "text/plain")
            return
        with open(path, "rb") as f:
            body = f.read()
        self.answer(200, body, mimetypes.guess_type(path)[0] or "application/octet-stream")

    def do_POST(self):
        folder = self.location()
        request = ET.fromstring(self.rfile.read(int(self.headers.get("Content-Length", 0))))
        call = request.find("{%s}Body" % SOAP)[0]
        operation = call.tag.split("}")[-1]
        args = {child.tag.split("}")[-1]: child for child in call}
        result = None
        if operation == "ReportError":
            os.makedirs(folder, exist_ok=True)
            with open(os.path.join(folder, "errors.txt"), "a", encoding="utf-8") as f:
                f.write("%s %s: %s\n" % (args["appName"].text, format_version(read_version(args["appVersion"])),
                                         args["errorMessage"].text))
        elif operation == "GetLatestVersion":
            result = write_version(operation + "Result", max(v for v, _ in read_setups(folder)))
        elif operation == "GetSetupUrl":
            asked = read_version(args["version"])
            url = next((u for v, u in read_setups(folder) if v == asked), "")
            result = "<%sResult>%s</%sResult>" % (operation, escape(url), operation)
        else:
            self.answer(404, b"Not Found", "text/plain")
            return
        body = '<s:Envelope xmlns:s="%s"><s:Body><%sResponse xmlns="http://tempuri.org/">%s</%sResponse></s:Body></s:Envelope>' % (
            SOAP, operation, result or "", operation)
        self.answer(200, body.encode("utf-8"), "text/xml; charset=utf-8")


def main():
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 0), Handler)
    server.root = os.path.abspath(sys.argv[1])
    print(server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
