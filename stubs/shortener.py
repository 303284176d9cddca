#!/usr/bin/env python3
"""Stand-in for the URL-shortening service that Shared.Helper.ShortURL calls (the real one is outside this machine).
POST / with JSON {"longUrl": ...} answers {"shortUrl": ...}; GET of a short link redirects to its long link.
Usage: shortener.py PORT"""
import hashlib, json, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

links = {}

class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        try:
            long_url = json.loads(self.rfile.read(int(self.headers.get('Content-Length', 0))))['longUrl']
        except (ValueError, KeyError, TypeError):
            return self.send_error(400, 'longUrl wanted')
        code = hashlib.sha1(long_url.encode()).hexdigest()[:8]
        links[code] = long_url
        body = json.dumps({'shortUrl': 'http://%s/%s' % (self.headers.get('Host'), code)}).encode()
        self.send_response(200)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        long_url = links.get(self.path.strip('/'))
        if long_url is None:
            return self.send_error(404)
        self.send_response(302)
        self.send_header('Location', long_url)
        self.end_headers()

ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
