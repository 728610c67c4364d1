#!/usr/bin/env python3
"""Stand-in for the update server SysUp downloads from: serves every file below FOLDER at URL.
GET <URL>listjson.aspx -> JSON list [{fileName, datetime (last write time), md5}],
GET <URL><fileName>.aspx -> the file's bytes. Port 0 takes a free port; the address served is printed.
Usage: update_server.py FOLDER http://127.0.0.1:8090/"""
import hashlib, json, os, sys, time
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlsplit, unquote

folder = os.path.realpath(sys.argv[1])
url = urlsplit(sys.argv[2])
base = url.path.rstrip('/') + '/'


def listing():
    items = []
    for d, dirs, names in os.walk(folder):
        dirs.sort()
        for n in sorted(names):
            p = os.path.join(d, n)
            with open(p, 'rb') as f:
                md5 = hashlib.md5(f.read()).hexdigest()
            items.append({'fileName': os.path.relpath(p, folder).replace(os.sep, '/'), 'md5': md5,
                          'datetime': time.strftime('%Y-%m-%d %H:%M:%S', time.localtime(os.path.getmtime(p)))})
    return json.dumps(items, ensure_ascii=False).encode('utf-8')


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        path = unquote(urlsplit(self.path).path)
        name = path[len(base):-len('.aspx')] if path.startswith(base) and path.endswith('.aspx') else ''
        if name == 'listjson':
            body = listing()
        else:
            file = os.path.realpath(os.path.join(folder, name))
            if not name or not file.startswith(folder + os.sep) or not os.path.isfile(file):
                return self.send_error(404)
            with open(file, 'rb') as f:
                body = f.read()
        self.send_response(200)
        self.send_header('Content-Type', 'application/octet-stream')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


server = ThreadingHTTPServer((url.hostname, 80 if url.port is None else url.port), Handler)
print(f'serving {folder} at http://{url.hostname}:{server.server_address[1]}{base}', flush=True)
server.serve_forever()
