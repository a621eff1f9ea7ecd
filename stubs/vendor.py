#!/usr/bin/env python3
"""Stand-in for the vendor's download server (http://vendor.example): serves the files of the folder given as its
argument on 127.0.0.1, on a free port that it prints first. The program reaches it through http_proxy, so a request
comes with the absolute URI, e.g. GET http://vendor.example/files/7zr.exe; each request is logged to stderr."""
import functools
import http.server
import sys
import urllib.parse


class Handler(http.server.SimpleHTTPRequestHandler):
    def translate_path(self, path):
        return super().translate_path(urllib.parse.urlsplit(path).path)


server = http.server.HTTPServer(("127.0.0.1", 0), functools.partial(Handler, directory=sys.argv[1]))
print(server.server_address[1], flush=True)
server.serve_forever()
