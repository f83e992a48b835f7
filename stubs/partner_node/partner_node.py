#!/usr/bin/env python3
"""Stand-in for a partner RENVITEC node's REST API (what 021 RemoteNodeClient talks to), over HTTPS on loopback.
Records every request it receives and answers the way a node does: POST/PUT/DELETE commands start an asynchronous
task (returned as {id, status, progress, duration, statusCode}) that GET /api/v1/tasks/{id} advances until it ends;
GET routes answer JSON, lists as {"collection": [...]}. Routes are matched case-insensitively, as ASP.NET does.
Bearer token: with --token T, a request without "Authorization: Bearer T" gets 401.
Control routes (no token needed):
  GET /_stub/requests        the recorded requests [{method, path, query, authorization, body}]; DELETE clears them
  PUT /_stub/config          {"token", "taskPolls", "taskStatus", "taskStatusCode"} (taskPolls -1: tasks never end)
  PUT /_stub/responses       {"GET /api/v1/users": {"status": 200, "body": {...}}, ...}: fixed answers for routes
  PUT /_stub/collections     {"/api/v1/users": [...], ...}: items of list routes
Start: python3 stubs/partner_node/partner_node.py --port 8443 [--host 127.0.0.1] [--token T] [--cert F --key F]
(without --cert a self-signed certificate is made with the openssl CLI)"""
import argparse, json, os, re, ssl, subprocess, tempfile, threading, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

LOCK = threading.Lock()
STATE = {'requests': [], 'tasks': {}, 'responses': {}, 'collections': {},
         'config': {'token': None, 'taskPolls': 1, 'taskStatus': 'success', 'taskStatusCode': 200}}
# commands that answer directly instead of starting a task
DIRECT = {('POST', '/api/v1/network/ha/validatelocalnetworkconfig'): [],
          ('POST', '/api/v1/network/ha/preparelocalnetwork'): {},
          ('POST', '/api/v1/network/ha/rollbacklocalnetwork'): 'done',
          ('POST', '/api/v1/storage/nodes/joinpartnertoken'): {},
          ('POST', '/api/v1/pools/profiles'): {},
          ('POST', '/api/v1/pools/availableconfigurations'): {},
          ('POST', '/api/v1/virtualdisks/ha/validatenodes'): {},
          ('POST', '/api/v1/managedappliances/acquirelock'): {}}
DIRECT_RE = [(('POST', re.compile(r'/api/v1/storage/nodes/[^/]+/add$')), {}),
             (('DELETE', re.compile(r'/api/v1/managedappliances/releaselock/[^/]+$')), None),
             (('POST', re.compile(r'/api/v1/fileshares(/.*)?$')), {}), (('PUT', re.compile(r'/api/v1/fileshares(/.*)?$')), {}),
             (('DELETE', re.compile(r'/api/v1/fileshares(/.*)?$')), {})]


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def log_message(self, *args):
        pass

    def reply(self, status, body=None):
        data = b'' if body is None else json.dumps(body).encode()
        self.send_response(status)
        if body is not None:
            self.send_header('Content-Type', 'application/json; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def handle_any(self):
        url = urlparse(self.path)
        path, query = url.path.rstrip('/') or '/', parse_qs(url.query)
        length = int(self.headers.get('Content-Length') or 0)
        raw = self.rfile.read(length) if length else b''
        try:
            body = json.loads(raw) if raw else None
        except ValueError:
            body = raw.decode(errors='replace')
        if path.startswith('/_stub/'):
            return self.control(path, body)
        with LOCK:
            STATE['requests'].append({'method': self.command, 'path': path, 'query': query,
                                      'authorization': self.headers.get('Authorization'), 'body': body})
            token = STATE['config']['token']
        if token and self.headers.get('Authorization') != 'Bearer ' + token:
            return self.reply(401, {'message': 'The user has not been authenticated.'})
        status, answer = self.route(self.command, path.lower(), query)
        self.reply(status, answer)

    def route(self, method, path, query):
        with LOCK:
            fixed = STATE['responses'].get(f'{method} {path}')
            if fixed is not None:
                return fixed.get('status', 200), fixed.get('body')
            m = re.fullmatch(r'/api/v1/tasks/([^/]+)', path)
            if method == 'GET' and m:
                task = STATE['tasks'].get(m.group(1))
                return (404, {'message': 'Task not found.'}) if task is None else (200, advance(task))
            if method == 'GET':
                return 200, get_answer(path, query)
            if (method, path) in DIRECT:
                return 200, DIRECT[(method, path)]
            for (verb, rx), answer in DIRECT_RE:
                if verb == method and rx.match(path):
                    return (204, None) if answer is None else (200, answer)
            task = {'id': str(uuid.uuid4()), 'status': 'inProgress', 'progress': 0, 'duration': 0.0, 'statusCode': 0,
                    'polls': 0, 'route': f'{method} {path}'}
            STATE['tasks'][task['id']] = task
            if STATE['config']['taskPolls'] == 0:
                advance(task)
            return 202, public(task)

    def control(self, path, body):
        with LOCK:
            if path == '/_stub/requests':
                if self.command == 'DELETE':
                    STATE['requests'].clear()
                return self.reply(200, STATE['requests'])
            if path == '/_stub/config' and self.command in ('PUT', 'POST'):
                STATE['config'].update(body or {})
                return self.reply(200, STATE['config'])
            if path == '/_stub/responses' and self.command in ('PUT', 'POST'):
                for k, v in (body or {}).items():
                    verb, route = k.split(' ', 1)
                    STATE['responses'][verb.upper() + ' ' + route.lower()] = v
                return self.reply(200, STATE['responses'])
            if path == '/_stub/collections' and self.command in ('PUT', 'POST'):
                STATE['collections'].update({k.lower(): v for k, v in (body or {}).items()})
                return self.reply(200, STATE['collections'])
        self.reply(404, {'message': 'Unknown control route.'})

    do_GET = do_POST = do_PUT = do_DELETE = do_PATCH = handle_any


def public(task):
    return {k: task[k] for k in ('id', 'status', 'progress', 'duration', 'statusCode')}


def advance(task):  # one poll: the task moves on, and ends after taskPolls polls
    cfg = STATE['config']
    if task['status'] == 'inProgress':
        task['polls'] += 1
        task['duration'] = float(task['polls'])
        polls = cfg['taskPolls']
        if polls >= 0 and task['polls'] >= polls:
            task.update(status=cfg['taskStatus'], statusCode=cfg['taskStatusCode'], progress=100)
        elif polls > 0:
            task['progress'] = min(99, 100 * task['polls'] // polls)
    return public(task)


def get_answer(path, query):
    if path == '/api/v1/ping':
        return 'pong'
    if path == '/api/v1/tasks':
        return {'collection': [public(t) for t in STATE['tasks'].values()]}
    if path in STATE['collections']:
        return {'collection': STATE['collections'][path]}
    if path == '/api/v1/managedappliances':
        return {'collection': [{'id': i} for i in query.get('Id', query.get('id', ['node-1']))]}
    if path == '/api/v1/users/access/roles':
        return []
    if path in ('/api/v1/events/alerts', '/api/v1/events/pages', '/api/v1/users', '/api/v1/pools', '/api/v1/volumes',
                '/api/v1/virtualdisks', '/api/v1/vtl', '/api/v1/disks', '/api/v1/network/adapters',
                '/api/v1/network/adapters/checkrdmasupport', '/api/v1/fileshares', '/api/v1/fileshares/smb/users'):
        return {'collection': []}
    return {}


def self_signed(host):
    folder = tempfile.mkdtemp(prefix='partner-node-')
    cert, key = os.path.join(folder, 'cert.pem'), os.path.join(folder, 'key.pem')
    subprocess.run(['openssl', 'req', '-x509', '-newkey', 'rsa:2048', '-nodes', '-days', '2', '-subj', '/CN=' + host,
                    '-keyout', key, '-out', cert], check=True, capture_output=True)
    return cert, key


def main():
    ap = argparse.ArgumentParser(description='Partner RENVITEC node REST API stand-in')
    ap.add_argument('--host', default='127.0.0.1')
    ap.add_argument('--port', type=int, default=8443)
    ap.add_argument('--token')
    ap.add_argument('--task-polls', type=int, default=1)
    ap.add_argument('--cert')
    ap.add_argument('--key')
    args = ap.parse_args()
    STATE['config'].update(token=args.token, taskPolls=args.task_polls)
    cert, key = (args.cert, args.key) if args.cert else self_signed(args.host)
    server = ThreadingHTTPServer((args.host, args.port), Handler)
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(cert, key)
    server.socket = ctx.wrap_socket(server.socket, server_side=True)
    print(f'partner node stand-in on https://{args.host}:{server.server_address[1]}', flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
