# Stand-in for the NPTI server, not to be had here: echoes each POSTed JSON bag.
from http.server import BaseHTTPRequestHandler, HTTPServer


class Echo(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers["Content-Length"]))
        self.send_response(200)
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("localhost", 5050), Echo).serve_forever()
