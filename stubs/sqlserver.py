# Stand-in for SQL Server, for the tests and the example only: it speaks just enough of the TDS
# protocol for System.Data.SqlClient on localhost:1433 and runs every statement on SQLite, in a
# fresh database made from src/northwind.sql at each start.
import os, re, socketserver, sqlite3, struct, tempfile

HERE = os.path.dirname(os.path.abspath(__file__))
DB = os.path.join(tempfile.mkdtemp(), 'northwind.db')
COLLATION = b'\x09\x04\xd0\x00\x34'


def b_varchar(s):
	return bytes([len(s)]) + s.encode('utf-16le')


def token(kind, body):
	return struct.pack('<BH', kind, len(body)) + body


def envchange(kind, new, old=b''):
	return token(0xE3, bytes([kind, len(new)]) + new + bytes([len(old)]) + old)


def done(status=0, command=0, count=0):
	return struct.pack('<BHHQ', 0xFD, status, command, count)


class Handler(socketserver.StreamRequestHandler):
	def handle(self):
		self.db = sqlite3.connect(DB, isolation_level=None)
		self.descriptor = bytes(8)
		while True:
			kind, data = self.read()
			if kind is None:
				break
			headers = struct.unpack_from('<I', data)[0] if kind in (0x01, 0x03, 0x0E) else 0
			if kind == 0x12:
				reply = b'\x00\x00\x0b\x00\x06\x01\x00\x11\x00\x01\xff\x0f\x00\x00\x00\x00\x00\x02'
			elif kind == 0x10:
				ack = b'\x01\x74\x00\x00\x04' + b_varchar('sqlserver.py') + b'\x0f\x00\x00\x00'
				reply = envchange(7, COLLATION) + token(0xAD, ack) + done()
			elif kind == 0x01:
				reply = self.run(data[headers:].decode('utf-16le'), {})
			elif kind == 0x03:
				reply = self.rpc(data, headers + 6)
			else:
				reply = self.transaction(struct.unpack_from('<H', data, headers)[0])
			self.send(reply)
		self.db.close()

	def read(self):
		data = b''
		while True:
			header = self.rfile.read(8)
			if len(header) < 8:
				return None, data
			data += self.rfile.read(struct.unpack('>H', header[2:4])[0] - 8)
			if header[1] & 1:
				return header[0], data

	def send(self, data):
		for i in range(0, len(data), 3992):
			part = data[i:i + 3992]
			last = i + 3992 >= len(data)
			self.wfile.write(struct.pack('>BBHHBB', 4, last, len(part) + 8, 0, 1, 0) + part)

	def rpc(self, data, p):
		# sp_executesql: statement, declarations, then one value a parameter.
		values = []
		while p < len(data):
			name = data[p + 1:p + 1 + 2 * data[p]].decode('utf-16le')
			p += 1 + 2 * data[p] + 2 + 2 + 5
			length = struct.unpack_from('<H', data, p)[0]
			p += 2
			value = None if length == 0xFFFF else data[p:p + length].decode('utf-16le')
			p += 0 if value is None else length
			values.append((name.lstrip('@'), value))
		return self.run(values[0][1], dict(values[2:]))

	def transaction(self, request):
		if request == 5:
			self.db.execute('BEGIN')
			self.descriptor = os.urandom(8)
			return envchange(8, self.descriptor) + done()
		self.db.execute('COMMIT' if request == 7 else 'ROLLBACK')
		return envchange(9 if request == 7 else 10, b'', self.descriptor) + done()

	def run(self, sql, values):
		# T-SQL allows DELETE without FROM; SQLite does not.
		sql = re.sub(r'^\s*DELETE\s+(?!FROM\b)', 'DELETE FROM ', sql, flags=re.I)
		try:
			cursor = self.db.execute(sql, values)
			rows = cursor.fetchall()
		except sqlite3.Error as e:
			message = str(e)
			error = struct.pack('<IBBH', 50000, 1, 16, len(message)) + message.encode('utf-16le')
			return token(0xAA, error + b_varchar('sqlserver.py') + b_varchar('') + struct.pack('<I', 1)) + done(2)
		if cursor.description is None:
			return done(0x10, 0, cursor.rowcount)
		reply = struct.pack('<BH', 0x81, len(cursor.description))
		for column in cursor.description:
			reply += struct.pack('<IHBH', 0, 1, 0xE7, 8000) + COLLATION + b_varchar(column[0])
		for row in rows:
			reply += b'\xd1'
			for value in row:
				text = None if value is None else str(value).encode('utf-16le')
				reply += b'\xff\xff' if text is None else struct.pack('<H', len(text)) + text
		return reply + done(0x10, 0xC1, len(rows))


with open(os.path.join(HERE, '..', 'src', 'northwind.sql')) as schema:
	sqlite3.connect(DB).executescript(schema.read())
socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer.daemon_threads = True
socketserver.ThreadingTCPServer(('localhost', 1433), Handler).serve_forever()
