#!/usr/bin/env python3
"""Stand-in for InfluxDB 2.x (HTTP API v2), used because no package serves InfluxDB 2.x here (Debian has only 1.6).
Keeps the line protocol written to /api/v2/write in memory and answers /api/v2/query for the Flux shape that the
Metrics Store's InfluxDBMetricsStore builds: from |> range |> [last] |> filter |> [aggregateWindow(mean)] |> pivot,
computed from the stored points and returned as annotated CSV.
Start: python3 stubs/influxdb/influxdb2.py --port 8086 [--host 127.0.0.1] [--token T]"""
import argparse, csv, gzip, io, json, math, re, threading, time
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

MIN_NS, MAX_NS = -2**63, 2**63 - 1
PRECISION = {'ns': 1, 'us': 1000, 'ms': 10**6, 's': 10**9}
UNITS = {'ns': 1, 'us': 1000, 'µs': 1000, 'ms': 10**6, 's': 10**9, 'm': 60 * 10**9, 'h': 3600 * 10**9, 'd': 86400 * 10**9, 'w': 604800 * 10**9}
LP_TYPE = {'double': 'float', 'long': 'integer', 'unsignedLong': 'unsigned', 'boolean': 'boolean', 'string': 'string'}
NUM = re.compile(r'[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?')
DB, TYPES, LOCK = {}, {}, threading.Lock()  # DB[bucket][(meas, tags, field)] = {t_ns: value}; TYPES[(bucket, meas, field)] = type


class Bad(Exception):
    def __init__(self, msg, status=400, code='invalid'):
        super().__init__(msg); self.status, self.code = status, code


def scan(s, i, stops, quoted=False):  # index of the first unescaped stop char (outside "..." when quoted)
    inq = False
    while i < len(s):
        c = s[i]
        if c == '\\': i += 2; continue
        if quoted and c == '"': inq = not inq
        elif c in stops and not inq: return i
        i += 1
    return len(s)


def split(s, sep, quoted=False):
    out, i = [], 0
    while True:
        j = scan(s, i, sep, quoted); out.append(s[i:j])
        if j >= len(s): return out
        i = j + 1


def unesc(s): return re.sub(r'\\([ ,=])', r'\1', s)


def field_value(v):
    if v.startswith('"'):
        if len(v) < 2 or not v.endswith('"'): raise ValueError('invalid string field value')
        return 'string', re.sub(r'\\(["\\])', r'\1', v[1:-1])
    if v in ('t', 'T', 'true', 'True', 'TRUE'): return 'boolean', True
    if v in ('f', 'F', 'false', 'False', 'FALSE'): return 'boolean', False
    if re.fullmatch(r'[-+]?\d+i', v) and MIN_NS <= int(v[:-1]) <= MAX_NS: return 'long', int(v[:-1])
    if re.fullmatch(r'\d+u', v) and int(v[:-1]) < 2**64: return 'unsignedLong', int(v[:-1])
    if NUM.fullmatch(v) and math.isfinite(float(v)): return 'double', float(v)
    raise ValueError('invalid field value %r' % v)


def parse_line(line, mult):
    i = scan(line, 0, ' ')
    j = scan(line, i + 1, ' ', True)
    series, fields, ts = line[:i], line[i + 1:j], line[j + 1:].strip()
    parts = split(series, ',')
    meas, tags, vals = unesc(parts[0]), {}, {}
    if not meas: raise ValueError('missing measurement')
    for p in parts[1:]:
        k = scan(p, 0, '=')
        if k >= len(p) or not p[:k] or not p[k + 1:]: raise ValueError('missing tag key or value')
        tags[unesc(p[:k])] = unesc(p[k + 1:])
    for p in split(fields, ',', True):
        k = scan(p, 0, '=')
        if k >= len(p) or not p[:k]: raise ValueError('missing fields')
        vals[unesc(p[:k])] = field_value(p[k + 1:])
    if ts and not re.fullmatch(r'-?\d+', ts): raise ValueError('bad timestamp')
    t = int(ts) * mult if ts else time.time_ns() // mult * mult
    if not MIN_NS <= t <= MAX_NS: raise ValueError('time outside range')
    return meas, tuple(sorted(tags.items())), vals, t


def write(bucket, body, precision):
    if precision not in PRECISION: raise Bad('invalid precision %r' % precision)
    points = []
    for line in body.splitlines():
        line = line.strip()
        if not line or line.startswith('#'): continue
        try: points.append(parse_line(line, PRECISION[precision]))
        except ValueError as e: raise Bad('unable to parse \'%s\': %s' % (line, e))
    dropped, msg = 0, None
    with LOCK:
        store = DB.setdefault(bucket, {})
        for meas, tags, vals, t in points:
            clash = [(f, typ, TYPES[(bucket, meas, f)]) for f, (typ, _) in vals.items() if TYPES.get((bucket, meas, f), typ) != typ]
            if clash:
                f, typ, old = clash[0]; dropped += 1
                msg = 'field type conflict: input field "%s" on measurement "%s" is type %s, already exists as type %s' % (f, meas, LP_TYPE[typ], LP_TYPE[old])
                continue
            for f, (typ, v) in vals.items():
                TYPES[(bucket, meas, f)] = typ
                store.setdefault((meas, tags, f), {})[t] = v
    if msg: raise Bad('failure writing points to database: partial write: %s dropped=%d' % (msg, dropped), 422, 'unprocessable entity')


def args_of(s):  # 'a: 1, b: [x, y], fn: (r) => ...' -> {a: '1', ...}
    out, depth, inq, cur = {}, 0, False, ''
    for c in s + ',':
        if c == '"': inq = not inq
        if not inq and c in '([{': depth += 1
        if not inq and c in ')]}': depth -= 1
        if c == ',' and depth == 0 and not inq:
            if cur.strip():
                k, sep, v = cur.partition(':')
                if not sep: raise Bad('bad argument %r' % cur.strip())
                out[k.strip()] = v.strip()
            cur = ''
        else: cur += c
    return out


def string_arg(v):
    if not re.fullmatch(r'"(?:[^"\\]|\\.)*"', v or ''): raise Bad('expected a string literal, got %r' % v)
    return json.loads(v)


def time_arg(v, now):
    if v == 'now()': return now
    if re.fullmatch(r'-?\d+', v): return max(MIN_NS, min(MAX_NS, int(v) * 10**9))
    m = re.fullmatch(r'(-?)((?:\d+(?:ns|us|µs|ms|s|m|h|d|w))+)', v)
    if m:
        d = sum(int(n) * UNITS[u] for n, u in re.findall(r'(\d+)(ns|us|µs|ms|s|m|h|d|w)', m.group(2)))
        return max(MIN_NS, min(MAX_NS, now - d if m.group(1) else now + d))
    try:
        dt = datetime.fromisoformat(v)
        return int(dt.timestamp()) * 10**9 + dt.microsecond * 1000
    except ValueError: raise Bad('unsupported time value %r' % v)


def predicate(fn):  # (r) => r._measurement == "x" and r["tag"] != "y" ...
    m = re.fullmatch(r'\(\s*(\w+)\s*\)\s*=>\s*(.+)', fn, re.S)
    if not m: raise Bad('unsupported filter function %r' % fn)
    r, ors = m.group(1), []
    for alt in re.split(r'\s+or\s+', m.group(2).strip()):
        ands = []
        for c in re.split(r'\s+and\s+', alt.strip()):
            cm = re.fullmatch(r'%s(?:\.(\w+)|\[\s*"([^"]+)"\s*\])\s*(==|!=)\s*("(?:[^"\\]|\\.)*")' % r, c.strip())
            if not cm: raise Bad('unsupported filter expression %r (only r.column ==/!= "string" joined by and/or)' % c)
            ands.append((cm.group(1) or cm.group(2), cm.group(3), json.loads(cm.group(4))))
        ors.append(ands)
    return lambda key: any(all(k in key and (key[k] == v) == (op == '==') for k, op, v in ands) for ands in ors)


def query(q, now):
    calls = [c.strip() for c in q.strip().split('|>')]
    ops = []
    for c in calls:
        m = re.fullmatch(r'(\w+)\s*\((.*)\)', c, re.S)
        if not m: raise Bad('unsupported Flux expression %r' % c)
        ops.append((m.group(1), args_of(m.group(2))))
    if len(ops) < 2 or ops[0][0] != 'from' or ops[1][0] != 'range':
        raise Bad('only from(bucket: ...) |> range(...) |> ... queries are supported')
    bucket = string_arg(ops[0][1].get('bucket'))
    ra = ops[1][1]
    if 'start' not in ra: raise Bad('range: missing required argument start')
    start, stop = time_arg(ra['start'], now), time_arg(ra.get('stop', 'now()'), now)
    with LOCK:
        tables = [({'_start': start, '_stop': stop, '_field': f, '_measurement': m, **dict(tags)}, TYPES[(bucket, m, f)],
                   sorted((t, v) for t, v in rows.items() if start <= t < stop))
                  for (m, tags, f), rows in DB.get(bucket, {}).items()]
    tables = [t for t in tables if t[2]]
    pivot = False
    for name, a in ops[2:]:
        if pivot: raise Bad('pivot() must be the last call')
        if name == 'last':
            if a.get('column', '"_value"') not in ('"_time"', '"_value"'): raise Bad('last: unsupported column')
            tables = [(k, typ, rows[-1:]) for k, typ, rows in tables]
        elif name == 'filter':
            if set(a) - {'fn', 'onEmpty'}: raise Bad('filter: unsupported arguments')
            p = predicate(a.get('fn', ''))
            tables = [t for t in tables if p(t[0])]
        elif name == 'aggregateWindow':
            every = re.fullmatch(r'((?:\d+(?:ns|us|µs|ms|s|m|h|d|w))+)', a.get('every', ''))
            if not every or a.get('fn') != 'mean' or a.get('createEmpty') != 'false' or set(a) - {'every', 'fn', 'createEmpty'}:
                raise Bad('aggregateWindow: only every: <duration>, fn: mean, createEmpty: false is supported')
            w = time_arg(every.group(1), 0)
            if w <= 0: raise Bad('aggregateWindow: every must be positive')
            out = []
            for k, typ, rows in tables:
                if typ not in ('double', 'long', 'unsignedLong'): raise Bad('unsupported input type for mean aggregate: %s' % LP_TYPE[typ])
                wins = {}
                for t, v in rows: wins.setdefault(t - t % w, []).append(v)
                out.append((k, 'double', [(min(ws + w, stop), sum(vs) / len(vs)) for ws, vs in sorted(wins.items())]))
            tables = out
        elif name == 'pivot':
            if (a.get('rowKey', '').replace(' ', ''), a.get('columnKey', '').replace(' ', ''), a.get('valueColumn')) != ('["_time"]', '["_field"]', '"_value"'):
                raise Bad('pivot: only rowKey:["_time"], columnKey:["_field"], valueColumn:"_value" is supported')
            pivot = True
        else: raise Bad('unsupported Flux function %s()' % name)
    return to_output(tables, pivot)


def to_output(tables, pivot):  # -> list of (columns [(name, type, group)], rows)
    out = []
    if not pivot:
        for k, typ, rows in sorted(tables, key=lambda t: sorted(t[0].items())):
            tags = sorted(c for c in k if not c.startswith('_'))
            cols = [('_start', 'dateTime:RFC3339', True), ('_stop', 'dateTime:RFC3339', True), ('_time', 'dateTime:RFC3339', False),
                    ('_value', typ, False), ('_field', 'string', True), ('_measurement', 'string', True)] + [(c, 'string', True) for c in tags]
            out.append((cols, [[k['_start'], k['_stop'], t, v, k['_field'], k['_measurement']] + [k[c] for c in tags] for t, v in rows]))
        return out
    groups = {}
    for k, typ, rows in tables:
        gk = tuple(sorted((c, v) for c, v in k.items() if c != '_field'))
        groups.setdefault(gk, {})[k['_field']] = (typ, dict(rows))
    for gk, fields in sorted(groups.items()):
        key = dict(gk); tags = sorted(c for c in key if not c.startswith('_')); names = sorted(fields)
        cols = [('_start', 'dateTime:RFC3339', True), ('_stop', 'dateTime:RFC3339', True), ('_time', 'dateTime:RFC3339', False),
                ('_measurement', 'string', True)] + [(c, 'string', True) for c in tags] + [(f, fields[f][0], False) for f in names]
        times = sorted(set(t for f in names for t in fields[f][1]))
        out.append((cols, [[key['_start'], key['_stop'], t, key['_measurement']] + [key[c] for c in tags] + [fields[f][1].get(t) for f in names] for t in times]))
    return out


def rfc3339(ns):
    s, f = divmod(ns, 10**9)
    return time.strftime('%Y-%m-%dT%H:%M:%S', time.gmtime(s)) + (('.%09d' % f).rstrip('0') if f else '') + 'Z'


def cell(v, typ):
    if v is None: return ''
    if typ.startswith('dateTime'): return rfc3339(v)
    if typ == 'boolean': return 'true' if v else 'false'
    return repr(v) if typ == 'double' else str(v)


def to_csv(tables, annotations, header):
    buf, last = io.StringIO(), None
    w = csv.writer(buf, lineterminator='\r\n')
    for i, (cols, rows) in enumerate(tables):
        if cols != last:
            if last is not None: buf.write('\r\n')
            if 'datatype' in annotations: w.writerow(['#datatype', 'string', 'long'] + [c[1] for c in cols])
            if 'group' in annotations: w.writerow(['#group', 'false', 'false'] + [str(c[2]).lower() for c in cols])
            if 'default' in annotations: w.writerow(['#default', '_result', ''] + [''] * len(cols))
            if header: w.writerow(['', 'result', 'table'] + [c[0] for c in cols])
            last = cols
        for r in rows: w.writerow(['', '', i] + [cell(v, c[1]) for v, c in zip(r, cols)])
    return buf.getvalue() + ('\r\n' if tables else '')


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'
    token = None

    def reply(self, status, body=b'', ctype='application/json; charset=utf-8'):
        self.send_response(status)
        self.send_header('X-Influxdb-Build', 'OSS'); self.send_header('X-Influxdb-Version', 'v2.7.0-stub')
        if status != 204: self.send_header('Content-Type', ctype); self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        if status != 204: self.wfile.write(body)

    def error(self, status, code, message): self.reply(status, json.dumps({'code': code, 'message': message}).encode())

    def body(self):
        if self.headers.get('Transfer-Encoding', '').lower() == 'chunked':
            data = b''
            while True:
                n = int(self.rfile.readline().split(b';')[0].strip(), 16)
                data += self.rfile.read(n); self.rfile.readline()
                if n == 0: break
        else: data = self.rfile.read(int(self.headers.get('Content-Length') or 0))
        return gzip.decompress(data) if self.headers.get('Content-Encoding', '').lower() == 'gzip' else data

    def do_GET(self):
        path = urlparse(self.path).path
        if path == '/ping': return self.reply(204)
        if path in ('/health', '/ready'):
            return self.reply(200, json.dumps({'name': 'influxdb', 'message': 'ready for queries and writes', 'status': 'pass',
                                               'checks': [], 'version': 'v2.7.0-stub', 'commit': 'stub'}).encode())
        self.error(404, 'not found', 'path not found')

    def do_HEAD(self): self.do_GET()

    def do_POST(self):
        url = urlparse(self.path); qs = {k: v[0] for k, v in parse_qs(url.query).items()}
        try:
            data = self.body()
            if url.path not in ('/api/v2/write', '/api/v2/query'): raise Bad('path not found', 404, 'not found')
            if self.token is not None and self.headers.get('Authorization', '') != 'Token ' + self.token:
                raise Bad('unauthorized access', 401, 'unauthorized')
            if not qs.get('org') and not qs.get('orgID'): raise Bad('Please provide either orgID or org')
            if url.path == '/api/v2/write':
                if not qs.get('bucket'): raise Bad('bucket is required')
                write(qs['bucket'], data.decode('utf-8'), qs.get('precision', 'ns'))
                return self.reply(204)
            annotations, header = [], True
            if self.headers.get('Content-Type', '').startswith('application/vnd.flux'): q = data.decode('utf-8')
            else:
                try: req = json.loads(data or b'{}')
                except ValueError as e: raise Bad('failed to decode request body: %s' % e)
                q, dialect = req.get('query'), req.get('dialect') or {}
                if not isinstance(q, str) or not q.strip(): raise Bad('query is required')
                annotations, header = dialect.get('annotations') or [], dialect.get('header', True)
            self.reply(200, to_csv(query(q, time.time_ns()), annotations, header).encode(), 'text/csv; charset=utf-8')
        except Bad as e: self.error(e.status, e.code, str(e))
        except Exception as e: self.error(500, 'internal error', '%s: %s' % (type(e).__name__, e))


def main():
    ap = argparse.ArgumentParser(description='InfluxDB 2.x stand-in (in-memory)')
    ap.add_argument('--port', type=int, default=8086)
    ap.add_argument('--host', default='127.0.0.1')
    ap.add_argument('--token')
    a = ap.parse_args()
    Handler.token = a.token
    srv = ThreadingHTTPServer((a.host, a.port), Handler)
    print('influxdb2 stand-in listening on http://%s:%d' % (a.host, a.port), flush=True)
    try: srv.serve_forever()
    except KeyboardInterrupt: pass


if __name__ == '__main__':
    main()
