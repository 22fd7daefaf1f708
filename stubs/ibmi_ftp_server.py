#!/usr/bin/python3
"""Stand-in for the IBM i's FTP server, for trying and testing iDoctor's transfers.

Debian's pyftpdlib (python3-pyftpdlib, with python3-openssl for TLS) does the FTP work.
It serves a folder laid out like the IBM i: save files at QSYS.LIB/<LIB>.LIB/<FILE>.SAVF
beside IFS paths, for one user and password, on 127.0.0.1. With --cert (certificate and
key in one PEM) it takes explicit TLS (AUTH TLS); with --implicit as well, TLS from the
first byte, as the IBM i's port 990. It answers SITE NAMEFMT 1 as the IBM i does: it
always names files in format 1.

    stubs/ibmi_ftp_server.py <folder> <port> <user> <password> [--cert PEM [--implicit]]
"""
import argparse

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler, TLS_FTPHandler
from pyftpdlib.servers import FTPServer


SITE_NAMEFMT = {'SITE NAMEFMT': dict(
    perm=None, auth=True, arg=True,
    help='Syntax: SITE NAMEFMT <SP> 1 (use naming format 1).')}


class IBMiMixin:
    def ftp_SITE_NAMEFMT(self, line):
        if line.strip() == '1':
            self.respond('250 Now using naming format "1".')
        else:
            self.respond('501 Only naming format "1" is supported.')


class IBMiFTPHandler(IBMiMixin, FTPHandler):
    proto_cmds = dict(FTPHandler.proto_cmds, **SITE_NAMEFMT)


class IBMiTLSFTPHandler(IBMiMixin, TLS_FTPHandler):
    proto_cmds = dict(TLS_FTPHandler.proto_cmds, **SITE_NAMEFMT)


class IBMiImplicitTLSFTPHandler(IBMiTLSFTPHandler):
    """TLS from the first byte; the greeting follows the handshake."""

    def handle(self):
        self.secure_connection(self.ssl_context)

    def handle_ssl_established(self):
        super().handle()


def main():
    parser = argparse.ArgumentParser(description='Stand-in for the IBM i FTP server.')
    parser.add_argument('folder')
    parser.add_argument('port', type=int)
    parser.add_argument('user')
    parser.add_argument('password')
    parser.add_argument('--cert', help='certificate and key in one PEM file')
    parser.add_argument('--implicit', action='store_true', help='implicit TLS (needs --cert)')
    args = parser.parse_args()

    authorizer = DummyAuthorizer()
    authorizer.add_user(args.user, args.password, args.folder, perm='elradfmwMT')

    if args.implicit:
        handler = IBMiImplicitTLSFTPHandler
    elif args.cert:
        handler = IBMiTLSFTPHandler
    else:
        handler = IBMiFTPHandler
    handler.authorizer = authorizer
    handler.certfile = args.cert

    FTPServer(('127.0.0.1', args.port), handler).serve_forever()


if __name__ == '__main__':
    main()
