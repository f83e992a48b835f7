#!/usr/bin/env python3
"""Stand-in for the vCenter SSO plugin endpoint that 002 VCenterAccountProvider posts to (HTTP on loopback).
POST /api/v1/validateSession with headers vmware-api-gateway-url and vmware-api-session-id answers
{"user", "status", "description", "tokenExpirationTime"} for the sessions it was told about, else status "Failed".
Sessions: --session ID=DOMAIN\\user (repeatable), or POST /_stub/sessions {"id", "user", "status" (default "Ok"), "gateway"}
(a session with a gateway only validates for that vmware-api-gateway-url).
Start: python3 stubs/vcenter/vcenter_sso.py --port 9680 [--session s1=VSPHERE.LOCAL\\admin]"""
import argparse, datetime, json, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

SESSIONS, LOCK = {}, threading.Lock()


class Handler(BaseHTTPRequestHandler):
    def log_message(self, *args):
        pass

    def reply(self, code, obj):
        body = json.dumps(obj).encode()
        self.send_response(code)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        data = self.rfile.read(int(self.headers.get('Content-Length') or 0))
        if self.path == '/_stub/sessions':
            s = json.loads(data)
            with LOCK:
                SESSIONS[s['id']] = s
            return self.reply(200, s)
        if self.path != '/api/v1/validateSession':
            return self.reply(404, {'description': 'not found'})
        with LOCK:
            s = SESSIONS.get(self.headers.get('vmware-api-session-id') or '')
        if not s or s.get('gateway') not in (None, self.headers.get('vmware-api-gateway-url')):
            return self.reply(200, {'status': 'Failed', 'description': 'Unknown session'})
        expires = datetime.datetime.now(datetime.timezone.utc) + datetime.timedelta(hours=1)
        self.reply(200, {'user': s['user'], 'status': s.get('status', 'Ok'), 'description': 'Session validated',
                         'tokenExpirationTime': expires.strftime('%Y-%m-%dT%H:%M:%SZ')})


if __name__ == '__main__':
    p = argparse.ArgumentParser()
    p.add_argument('--port', type=int, default=9680)
    p.add_argument('--session', action='append', default=[])
    a = p.parse_args()
    for item in a.session:
        sid, user = item.split('=', 1)
        SESSIONS[sid] = {'id': sid, 'user': user}
    ThreadingHTTPServer(('127.0.0.1', a.port), Handler).serve_forever()
