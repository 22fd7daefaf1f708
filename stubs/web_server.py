#!/usr/bin/python3
"""Web server for doTransfer's http and https transfers, for trying and testing iDoctor.

Python's http.server serves a folder on 127.0.0.1: GET sends a file, PUT writes the
request's body to the file. With --cert (certificate and key in one PEM) it speaks https.

    stubs/web_server.py <folder> <port> [--cert PEM]
"""
import argparse
import functools
import http.server
import os
import ssl


class PutHandler(http.server.SimpleHTTPRequestHandler):
    def do_PUT(self):
        path = self.translate_path(self.path)
        length = int(self.headers.get('Content-Length', 0))
        with open(path, 'wb') as f:
            f.write(self.rfile.read(length))
        self.send_response(201)
        self.send_header('Content-Length', '0')
        self.end_headers()


def main():
    parser = argparse.ArgumentParser(description='Web server with GET and PUT.')
    parser.add_argument('folder')
    parser.add_argument('port', type=int)
    parser.add_argument('--cert', help='certificate and key in one PEM file')
    args = parser.parse_args()

    handler = functools.partial(PutHandler, directory=os.path.abspath(args.folder))
    server = http.server.ThreadingHTTPServer(('127.0.0.1', args.port), handler)
    if args.cert:
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(args.cert)
        server.socket = context.wrap_socket(server.socket, server_side=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
