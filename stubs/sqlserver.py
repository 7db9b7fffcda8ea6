#!/usr/bin/env python3
"""Substituto do Microsoft SQL Server para esta máquina: fala a parte do TDS que o SqlClient do programa usa
e entrega cada comando ao SQLite. Uso: python3 sqlserver.py SCRIPT.sql [PORTA]  (padrão 1433; 0 = porta livre).
Serve um único banco, criado do zero a partir do SCRIPT e com o nome do arquivo; usuário e senha não são checados."""
import os, re, socket, sqlite3, struct, sys, threading

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
# Só o T-SQL que o projeto envia e o SQLite não conhece; o resto passa sem mudança
RULES = [(r"Varchar\s*\(\s*Max\s*\)", "text"),
         (r"INFORMATION_SCHEMA\.COLUMNS", "(Select m.name As Table_Name, p.name As Column_Name"
          " From sqlite_master m, pragma_table_info(m.name) p Where m.type = 'table')"),
         (r"Exec\s+sp_MSforeachtable\s+'Alter Table \? NoCheck Constraint All'", "PRAGMA foreign_keys = OFF"),
         (r"Exec\s+sp_MSforeachtable\s+'Alter Table \? Check Constraint All'", "PRAGMA foreign_keys = ON")]


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def nvarchar(value):
    if value is None:
        return b"\xff\xff"
    data = str(value).encode("utf-16-le")
    return struct.pack("<H", len(data)) + data


def token(kind, body):
    return struct.pack("<BH", kind, len(body)) + body


def done(status=0, command=0, count=0):
    return struct.pack("<BHHQ", 0xFD, status, command, count)


def error(message, number=50000):
    body = struct.pack("<IBBH", number, 1, 16, len(message)) + message.encode("utf-16-le")
    return token(0xAA, body + b_varchar("") + b_varchar("") + struct.pack("<I", 1)) + done(0x02)


def prelogin():
    options = [(0, bytes([14, 0, 0, 0, 0, 0])), (1, b"\x02"), (2, b"\x00"), (3, b""), (4, b"\x00")]
    head, data = b"", b""
    for kind, value in options:
        head += struct.pack(">BHH", kind, 5 * len(options) + 1 + len(data), len(value))
        data += value
    return head + b"\xff" + data


def login(message):
    offset, count = struct.unpack("<HH", message[68:72])
    database = message[offset:offset + 2 * count].decode("utf-16-le")
    if database.lower() != NAME.lower():
        return error('Não é possível abrir o banco de dados "%s" solicitado pelo logon. Falha no logon.' % database, 4060)
    ack = token(0xAD, b"\x01\x74\x00\x00\x04" + b_varchar("stubs") + b"\x01\x00\x00\x00")
    return ack + token(0xE3, b"\x07\x05" + COLLATION + b"\x00") + done()


def rpc(message):
    pos, values = struct.unpack("<I", message[:4])[0] + 6, []
    while pos < len(message):
        name = message[pos + 1:pos + 1 + 2 * message[pos]].decode("utf-16-le")
        pos += 1 + 2 * message[pos] + 1 + 1 + 2 + 5  # nome, status, tipo NVARCHAR, tamanho máximo, collation
        size = struct.unpack("<H", message[pos:pos + 2])[0]
        pos += 2
        values.append((name, None if size == 0xFFFF else message[pos:pos + size].decode("utf-16-le")))
        pos += 0 if size == 0xFFFF else size
    return values[0][1], {name.lstrip("@"): value for name, value in values[2:]}


def execute(sql, parameters):
    for pattern, replacement in RULES:
        sql = re.sub(pattern, replacement, sql, flags=re.I)
    with LOCK:
        try:
            cursor = DB.execute(sql, parameters)
            rows = cursor.fetchall()
        except sqlite3.Error as ex:
            return error(str(ex))
    if cursor.description is None:
        return done(0x10, 0, max(cursor.rowcount, 0))
    answer = struct.pack("<BH", 0x81, len(cursor.description))
    for column in cursor.description:
        answer += struct.pack("<IHBH", 0, 1, 0xE7, 8000) + COLLATION + b_varchar(column[0])
    for row in rows:
        answer += b"\xd1" + b"".join(nvarchar(value) for value in row)
    return answer + done(0x10, 0xC1, len(rows))


def receive(conn, size):
    data = b""
    while len(data) < size:
        chunk = conn.recv(size - len(data))
        if not chunk:
            raise EOFError
        data += chunk
    return data


def serve(conn):
    with conn:
        try:
            while True:
                message = b""
                while True:
                    head = receive(conn, 8)
                    message += receive(conn, struct.unpack(">H", head[2:4])[0] - 8)
                    if head[1] & 0x01:
                        break
                kind = head[0]
                if kind == 0x12:
                    answer = prelogin()
                elif kind == 0x10:
                    answer = login(message)
                elif kind == 0x01:
                    answer = execute(message[struct.unpack("<I", message[:4])[0]:].decode("utf-16-le"), {})
                else:
                    answer = execute(*rpc(message))
                chunks = [answer[i:i + 4088] for i in range(0, len(answer), 4088)]
                for number, chunk in enumerate(chunks, 1):
                    last = 1 if number == len(chunks) else 0
                    conn.sendall(struct.pack(">BBHHBB", 0x04, last, len(chunk) + 8, 0, number & 0xFF, 0) + chunk)
        except (EOFError, OSError):
            pass


SCRIPT = sys.argv[1]
NAME = os.path.splitext(os.path.basename(SCRIPT))[0]
LOCK = threading.Lock()
DB = sqlite3.connect(":memory:", isolation_level=None, check_same_thread=False)
DB.execute("PRAGMA foreign_keys = ON")
with open(SCRIPT, encoding="utf-8") as script:
    DB.executescript(script.read())
server = socket.create_server(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 1433))
print("127.0.0.1,%d - banco %s (substituto do SQL Server)" % (server.getsockname()[1], NAME), flush=True)
while True:
    threading.Thread(target=serve, args=(server.accept()[0],), daemon=True).start()
