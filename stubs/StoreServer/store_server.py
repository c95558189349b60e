#!/usr/bin/env python3
"""Stand-in for the web hosts that WPAssist calls at fixed URLs, reached as an HTTP proxy
(http_proxy=http://127.0.0.1:PORT): the Windows Phone web store (www.windowsphone.com: store page,
app pages, XAP packages), the telemetry upload (www.bing.com/dict/xls.aspx) and the IP query
(ipquery.example/getrequestip). Free apps only: nothing is bought.

The store serves the apps of a catalog folder: one subfolder an app, named by its guid, holding
  app.txt      lines key=value: name, display, version (empty: the page has no version tag), os (e.g. 8.0;8.1),
               type (default app), image
  package.xap  the package's bytes
Each telemetry POST body is kept as a file in the telemetry folder.

  python3 store_server.py --port 8123 --catalog CATALOG --telemetry TELEMETRY_DIR
"""
import argparse
import html
import os
import re
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import quote, urlsplit


def load_app(catalog, guid):
    folder = os.path.join(catalog, guid)
    try:
        with open(os.path.join(folder, "app.txt"), encoding="utf-8") as f:
            app = dict(line.rstrip("\n").split("=", 1) for line in f if "=" in line)
    except OSError:
        return None
    app.setdefault("type", "app")
    app["guid"] = guid
    app["package"] = os.path.join(folder, "package.xap")
    return app


def list_apps(catalog):
    return [a for a in (load_app(catalog, g) for g in sorted(os.listdir(catalog))) if a]


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def send(self, status, body, content_type="text/html; charset=utf-8", headers=()):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        for name, value in headers:
            self.send_header(name, value)
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(body)

    def do_GET(self):
        url = urlsplit(self.path)
        parts = [p for p in url.path.split("/") if p]
        catalog = self.server.catalog
        if url.hostname == "ipquery.example" and parts == ["getrequestip"]:
            return self.send(200, self.client_address[0].encode(), "text/plain")
        if url.hostname == "www.windowsphone.com" and len(parts) == 2 and parts[1] == "store":
            return self.send(200, self.store_page(parts[0]).encode())
        if url.hostname == "www.windowsphone.com" and len(parts) in (5, 6) and parts[1] == "store":
            app = load_app(catalog, parts[4])
            if app is None or (len(parts) == 6 and parts[5] != "xap"):
                return self.send(404, b"not found", "text/plain")
            if len(parts) == 5:
                return self.send(200, self.app_page(app).encode())
            return self.send_package(app)
        return self.send(404, b"not found", "text/plain")

    do_HEAD = do_GET

    def do_POST(self):
        url = urlsplit(self.path)
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if url.hostname == "www.bing.com" and url.path == "/dict/xls.aspx":
            name = "%d-%d.xml" % (time.time() * 1000000, os.getpid())
            with open(os.path.join(self.server.telemetry, name), "wb") as f:
                f.write(body)
            return self.send(200, b"", "text/plain")
        return self.send(404, b"not found", "text/plain")

    def send_package(self, app):
        with open(app["package"], "rb") as f:
            data = f.read()
        match = re.match(r"bytes=(\d+)-$", self.headers.get("Range", ""))
        if match and int(match.group(1)) < len(data):
            start = int(match.group(1))
            return self.send(206, data[start:], "application/x-silverlight-app",
                             [("Content-Range", "bytes %d-%d/%d" % (start, len(data) - 1, len(data)))])
        return self.send(200, data, "application/x-silverlight-app", [("Accept-Ranges", "bytes")])

    def app_page(self, app):
        systems = "".join('<li itemprop="operatingSystems">Windows Phone %s</li>' % html.escape(v)
                          for v in app.get("os", "8.0").split(";") if v)
        version = app.get("version", "1.0.0.0")
        # an empty version: a page without the version tag
        version_tag = '<span itemprop="softwareVersion">%s</span>' % html.escape(version) if version else ""
        return ('<html><body><h1>%s</h1>%s<ul>%s</ul></body></html>'
                % (html.escape(app.get("display", app["name"])), version_tag, systems))

    def store_page(self, culture):
        buttons = []
        for app in list_apps(self.server.catalog):
            info_url = "http://www.windowsphone.com/%s/store/%s/%s/%s/%s/%s" % (
                culture, app["type"], quote(app["name"], safe=""), app["guid"],
                quote(app.get("display", app["name"]), safe=""), quote(app.get("image", "none"), safe=""))
            buttons.append('<li>%s <button onclick="window.external.AddInstallTasks(\'%s\', \'Regular\')">Install</button></li>'
                           % (html.escape(app.get("display", app["name"])), info_url))
        return "<html><body><h1>Store</h1><ul>%s</ul></body></html>" % "".join(buttons)


def main():
    parser = argparse.ArgumentParser(description="Stand-in store, telemetry and IP-query server (an HTTP proxy)")
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--catalog", required=True)
    parser.add_argument("--telemetry", required=True)
    args = parser.parse_args()
    os.makedirs(args.telemetry, exist_ok=True)
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.catalog, server.telemetry = args.catalog, args.telemetry
    print("listening on 127.0.0.1:%d" % args.port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
