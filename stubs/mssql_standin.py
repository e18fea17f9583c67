"""Stand-in for a SQL Server, for the tests: a SQL Server can't be had here.

It listens on the address and port given on its command line and speaks just enough TDS for a
login: PRELOGIN is answered with encryption not supported, LOGIN7 with an ENVCHANGE for the
database, LOGINACK and DONE, and any other request with DONE. It runs no SQL.
Usage: python3 stubs/mssql_standin.py ADDRESS PORT
"""
import socketserver
import struct
import sys

PRELOGIN, LOGIN7, REPLY = 0x12, 0x10, 0x04


def b_varchar(text):
    data = text.encode('utf-16-le')
    return bytes([len(text)]) + data


def token(kind, body):
    return bytes([kind]) + struct.pack('<H', len(body)) + body


def done():
    return bytes([0xFD]) + struct.pack('<HHQ', 0, 0, 0)


def prelogin_reply():
    options = [(0x00, bytes([15, 0, 0, 0, 0, 0])),  # VERSION
               (0x01, bytes([0x02])),               # ENCRYPTION: not supported
               (0x02, bytes([0x00])),               # INSTOPT
               (0x04, bytes([0x00]))]               # MARS off
    offset = len(options) * 5 + 1
    head, data = b'', b''
    for kind, value in options:
        head += struct.pack('>BHH', kind, offset + len(data), len(value))
        data += value
    return head + b'\xff' + data


def login_reply(login):
    version = login[4:8][::-1]  # LOGIN7 carries it little-endian, LOGINACK big-endian
    db_offset, db_length = struct.unpack_from('<HH', login, 68)
    database = login[db_offset:db_offset + db_length * 2].decode('utf-16-le') or 'master'
    env = bytes([1]) + b_varchar(database) + b_varchar('master')
    ack = bytes([1]) + version + b_varchar('standin') + bytes([15, 0, 0, 0])
    return token(0xE3, env) + token(0xAD, ack) + done()


class Handler(socketserver.BaseRequestHandler):
    def read(self, size):
        data = b''
        while len(data) < size:
            chunk = self.request.recv(size - len(data))
            if not chunk:
                raise EOFError
            data += chunk
        return data

    def handle(self):
        message = b''
        try:
            while True:
                kind, status, length = struct.unpack('>BBH', self.read(8)[:4])
                message += self.read(length - 8)
                if not status & 0x01:
                    continue
                if kind == PRELOGIN:
                    reply = prelogin_reply()
                elif kind == LOGIN7:
                    reply = login_reply(message)
                else:
                    reply = done()
                message = b''
                self.request.sendall(struct.pack('>BBHHBB', REPLY, 0x01, len(reply) + 8, 0, 1, 0) + reply)
        except (EOFError, ConnectionError):
            pass


if __name__ == '__main__':
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    server = socketserver.ThreadingTCPServer((sys.argv[1], int(sys.argv[2])), Handler)
    server.daemon_threads = True
    server.serve_forever()
