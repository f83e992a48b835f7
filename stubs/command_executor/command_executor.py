#!/usr/bin/env python3
"""Stand-in for the HTTP command-executor agent that 006 CommandExecutor.Http.RequestExecutor posts to.
Takes a POSTed CommandDescriptor as JSON ({command, commandArguments, elevantPriveleges, sudoPassword}, any key case),
runs it on this machine with 'bash -c' (the arguments appended, shell-quoted; with elevantPriveleges through
'sudo -S' fed the sudo password, unless it already runs as root) and answers {exitCode, stdOut, stdError}.
Records what it receives: GET /_stub/requests lists the descriptors, DELETE /_stub/requests clears them.
Listens on loopback only. Start: python3 stubs/command_executor/command_executor.py --port 8090 [--timeout 60]"""
import argparse, json, os, shlex, subprocess, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

LOCK, REQUESTS, TIMEOUT = threading.Lock(), [], [60]


def run(desc):
    d = {k.lower(): v for k, v in desc.items()}
    command = d.get('command') or ''
    args = d.get('commandarguments') or []
    line = ' '.join([command] + [shlex.quote(str(a)) for a in args])
    argv, stdin = ['bash', '-c', line], None
    if d.get('elevantpriveleges') and os.geteuid() != 0:
        argv, stdin = ['sudo', '-S', '-p', ''] + argv, (d.get('sudopassword') or '') + '\n'
    try:
        p = subprocess.run(argv, input=stdin, capture_output=True, text=True, timeout=TIMEOUT[0])
        return {'exitCode': p.returncode, 'stdOut': p.stdout, 'stdError': p.stderr}
    except subprocess.TimeoutExpired as e:
        return {'exitCode': -1, 'stdOut': e.stdout or '', 'stdError': f'timed out after {TIMEOUT[0]} s'}


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def log_message(self, *args):
        pass

    def reply(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header('Content-Type', 'application/json; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        if self.path.rstrip('/') != '/_stub/requests':
            return self.reply(404, {'message': 'not found'})
        with LOCK:
            self.reply(200, REQUESTS)

    def do_DELETE(self):
        with LOCK:
            REQUESTS.clear()
        self.reply(200, [])

    def do_POST(self):
        length = int(self.headers.get('Content-Length') or 0)
        try:
            desc = json.loads(self.rfile.read(length) or b'null')
        except ValueError:
            desc = None
        if not isinstance(desc, dict):
            return self.reply(400, {'message': 'a JSON CommandDescriptor is expected'})
        with LOCK:
            REQUESTS.append({'path': self.path, 'body': desc})
        self.reply(200, run(desc))


def main():
    ap = argparse.ArgumentParser(description='HTTP command-executor stand-in')
    ap.add_argument('--host', default='127.0.0.1')
    ap.add_argument('--port', type=int, default=8090)
    ap.add_argument('--timeout', type=int, default=60)
    args = ap.parse_args()
    TIMEOUT[0] = args.timeout
    server = ThreadingHTTPServer((args.host, args.port), Handler)
    print(f'command executor stand-in on http://{args.host}:{server.server_address[1]}', flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
