# Stand-in for the internet: one HTTP proxy on 127.0.0.1. It answers plain GETs (the internet check) and, after a
# CONNECT, speaks TLS itself as the download server, serving /setup/... from a folder (404 for what it lacks).
# Usage: internet.py SERVED_FOLDER CERT KEY PORT_FILE
import http.server, os, ssl, sys

served, cert, key, port_file = sys.argv[1:]
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(cert, key)


class Proxy(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_CONNECT(self):
        self.send_response(200, "Connection established")
        self.end_headers()
        self.connection = context.wrap_socket(self.connection, server_side=True)
        self.rfile = self.connection.makefile("rb")
        self.wfile = self.connection.makefile("wb")

    def do_GET(self, body=True):
        if self.path.startswith("http://"):
            data = b"<html>online</html>"
        else:
            file = os.path.join(served, self.path.split("?")[0].lstrip("/"))
            if not self.path.startswith("/setup/") or not os.path.isfile(file):
                self.send_error(404)
                return
            with open(file, "rb") as f:
                data = f.read()
        self.send_response(200)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        if body:
            self.wfile.write(data)

    def do_HEAD(self):
        self.do_GET(body=False)


server = http.server.ThreadingHTTPServer(("127.0.0.1", 0), Proxy)
with open(port_file, "w") as f:
    f.write(str(server.server_address[1]))
server.serve_forever()
