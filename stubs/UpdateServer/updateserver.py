#!/usr/bin/env python3
"""Stand-in for the update server that HEROUpgradeUtilities (023) talks to; the tests start it.

Serves one folder on 127.0.0.1 over HTTP and FTP and stores what is sent into it: the update
and its info file published by UpgradeUploader, the read receipts of UpgradeDownloader (HTTP:
WebClient's multipart POST, or a plain PUT; FTP: STOR), and deletes on FTP DELE. Usage:
updateserver.py FOLDER; prints "HTTP-PORT FTP-PORT", then serves until its stdin closes."""
import http.server
import os
import posixpath
import socket
import socketserver
import sys
import threading

FOLDER = ""


class Handler(http.server.SimpleHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def _store(self, data):
        path = self.translate_path(self.path)
        os.makedirs(os.path.dirname(path), exist_ok=True)
        with open(path, "wb") as f:
            f.write(data)
        self.send_response(200)
        self.send_header("Content-Length", "0")
        self.end_headers()

    def _body(self):
        return self.rfile.read(int(self.headers.get("Content-Length", "0")))

    def do_PUT(self):
        self._store(self._body())

    def do_POST(self):
        data = self._body()
        ctype = self.headers.get("Content-Type", "")
        if "multipart/form-data" in ctype:
            boundary = ctype.split("boundary=", 1)[1].strip('"').encode()
            part = data.split(b"--" + boundary)[1]
            data = part.split(b"\r\n\r\n", 1)[1].rsplit(b"\r\n", 1)[0]
        self._store(data)


class FtpHandler(socketserver.StreamRequestHandler):
    """The FTP commands .NET's FtpWebRequest sends, passive mode only, any user and password."""

    def reply(self, line):
        self.wfile.write((line + "\r\n").encode())
        self.wfile.flush()

    def local(self, arg):
        return os.path.join(FOLDER, posixpath.normpath(posixpath.join(self.cwd, arg)).lstrip("/"))

    def data(self):
        conn = self.pasv.accept()[0]
        self.pasv.close()
        return conn

    def handle(self):
        self.cwd, self.pasv = "/", None
        self.reply("220 update server stand-in")
        for raw in self.rfile:
            cmd, _, arg = raw.decode().strip().partition(" ")
            cmd, path = cmd.upper(), self.local(arg)
            if cmd == "USER":
                self.reply("331 password please")
            elif cmd == "PASS":
                self.reply("230 logged in")
            elif cmd == "PWD":
                self.reply('257 "%s"' % self.cwd)
            elif cmd == "CWD" and os.path.isdir(path):
                self.cwd = "/" + os.path.relpath(path, FOLDER).replace(".", "").strip("/")
                self.reply("250 ok")
            elif cmd in ("TYPE", "OPTS", "MODE", "STRU", "NOOP"):
                self.reply("200 ok")
            elif cmd in ("PASV", "EPSV"):
                self.pasv = socket.create_server(("127.0.0.1", 0))
                port = self.pasv.getsockname()[1]
                self.reply("229 Extended Passive Mode (|||%d|)" % port if cmd == "EPSV"
                           else "227 Passive Mode (127,0,0,1,%d,%d)" % (port >> 8, port & 255))
            elif cmd == "SIZE" and os.path.isfile(path):
                self.reply("213 %d" % os.path.getsize(path))
            elif cmd == "RETR" and os.path.isfile(path):
                self.reply("150 sending")
                with self.data() as conn, open(path, "rb") as f:
                    conn.sendall(f.read())
                self.reply("226 sent")
            elif cmd == "STOR":
                os.makedirs(os.path.dirname(path), exist_ok=True)
                self.reply("150 receiving")
                with self.data() as conn, open(path, "wb") as f:
                    while chunk := conn.recv(65536):
                        f.write(chunk)
                self.reply("226 stored")
            elif cmd == "DELE" and os.path.isfile(path):
                os.remove(path)
                self.reply("250 deleted")
            elif cmd == "QUIT":
                self.reply("221 bye")
                break
            else:
                self.reply("550 not available")


def main():
    global FOLDER
    FOLDER = os.path.abspath(sys.argv[1])
    handler = lambda *a, **k: Handler(*a, directory=FOLDER, **k)
    servers = [http.server.ThreadingHTTPServer(("127.0.0.1", 0), handler),
               socketserver.ThreadingTCPServer(("127.0.0.1", 0), FtpHandler)]
    for server in servers:
        server.daemon_threads = True
        threading.Thread(target=server.serve_forever, daemon=True).start()
    print(" ".join(str(s.server_address[1]) for s in servers), flush=True)
    sys.stdin.read()


if __name__ == "__main__":
    main()
