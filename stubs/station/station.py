#!/usr/bin/env python3
"""Stand-in for an RTU station (a device): connects to the RTU Center and sends, one packet a
send, an init packet (type 0) with its modules, realtime packets (type 1), heartbeats (type 2)
and an SD file list (type 3); plain, or SMS4-encrypted through the SMS4 stand-in library.

Example: station.py --id 2 --module "255:Local IO:8:8:2:2:2" --module "33:MB_33:8:8:2:2:2" \
             --di 5 --do 3 --ai 2048,100 --ao 1,2 --counter 7,8 --realtime 3 --hold 30
"""
import argparse
import ctypes
import datetime
import os
import socket
import struct
import time

FIX_HEADER = b'\x24' * 16
SMS4_HEADER = b'\x23' * 16
SD_FILE_NAME_SIZE = 32


def crc16(data):
    crc = 0xFFFF
    for b in data:
        crc ^= b
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return crc


def header(args, ptype, payload_len, mb_num, gps):
    now = datetime.datetime.now()
    return FIX_HEADER + struct.pack('<BHBBHB6BIHBHB7x', args.version, args.id, args.module_type, args.priority << 4 | args.link,
                                    47 + payload_len + 2, ptype, now.year - 2000, now.month, now.day, now.hour,
                                    now.minute, now.second, args.send_time, args.heartbeat_time, mb_num, gps, args.err)


def module_info(m):
    return struct.pack('<20s7B', m['name'].encode(), m['slave'], 1, m['di'], m['do'], m['ai'], m['ao'], m['cnt'])


def values(text, count):
    v = [int(x) for x in text.split(',')] if text else []
    return (v + [0] * count)[:count]


def packet(args, ptype):
    body = b''
    gps = 0
    for m in args.modules:
        body += module_info(m)
        if ptype == 0:
            if m['ai']:
                body += bytes([1] * m['ai']) + b'\x00'
            if m['ao']:
                body += bytes([1] * m['ao']) + b'\x00'
        elif ptype == 1:
            if m['di']:
                body += args.di.to_bytes(4, 'little')[:(m['di'] + 7) >> 3]
            if m['do']:
                body += args.do.to_bytes(4, 'little')[:(m['do'] + 7) >> 3]
            body += struct.pack('<%dH' % m['ai'], *values(args.ai, m['ai']))
            body += struct.pack('<%dH' % m['ao'], *values(args.ao, m['ao']))
            body += struct.pack('<%dI' % m['cnt'], *values(args.counter, m['cnt']))
    if ptype == 0:
        gps = 1 if args.gps else 0
    elif ptype == 1 and args.gps:
        body += args.gps.encode()
        gps = len(args.gps)
    elif ptype == 3:
        names = args.sd_files.split(',')
        body = struct.pack('<BIIIH', 0, 1, 0, len(names), len(names))
        body += b''.join(n.encode().ljust(SD_FILE_NAME_SIZE, b'\x00')[:SD_FILE_NAME_SIZE] for n in names)
    mb_num = len(args.modules) if ptype in (0, 1) else 0
    data = header(args, ptype, len(body), mb_num, gps) + body
    if args.encrypt:
        return encrypt(args, data)
    return data + struct.pack('<H', crc16(data))


def encrypt(args, data):
    fill = (16 - (len(data) + 2) % 16) % 16
    data = SMS4_HEADER[:15] + bytes([fill]) + data[16:]
    data += struct.pack('<H', crc16(data)) + b'\x00' * fill
    lib = ctypes.CDLL(args.sms4_lib)
    key = (ctypes.c_uint32 * 8)()
    out = bytearray(data[:16])
    for i in range(16, len(data), 16):
        block = (ctypes.c_uint32 * 4)(*struct.unpack('<4I', data[i:i + 16]))
        lib.sms4_encrypt(block, key, 2)
        out += struct.pack('<4I', *block)
    return bytes(out)


def parse_module(text):
    slave, name, di, do, ai, ao, cnt = text.split(':')
    return dict(slave=int(slave), name=name, di=int(di), do=int(do), ai=int(ai), ao=int(ao), cnt=int(cnt))


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    p = argparse.ArgumentParser(description=__doc__, formatter_class=argparse.RawDescriptionHelpFormatter)
    p.add_argument('--host', default='127.0.0.1')
    p.add_argument('--port', type=int, default=10000)
    p.add_argument('--id', type=int, default=2, help='station ID')
    p.add_argument('--version', type=int, default=5, help='packet version')
    p.add_argument('--module-type', type=int, default=1)
    p.add_argument('--priority', type=int, default=0)
    p.add_argument('--link', type=int, default=1, help='0 GPRS, 1 Ethernet, 2 WiFi')
    p.add_argument('--send-time', type=int, default=10, help='seconds between realtime packets')
    p.add_argument('--heartbeat-time', type=int, default=10)
    p.add_argument('--err', type=int, default=0, help='1 = SD card full')
    p.add_argument('--module', dest='modules', action='append', type=parse_module, default=[],
                   help='SLAVE:NAME:DI:DO:AI:AO:COUNTERS, once a module')
    p.add_argument('--gps', default='', help='GPRMC text; GPS is on when given')
    p.add_argument('--di', type=int, default=0, help='DI bits of every module')
    p.add_argument('--do', type=int, default=0, help='DO bits of every module')
    p.add_argument('--ai', default='', help='AI values, comma separated')
    p.add_argument('--ao', default='', help='AO values, comma separated')
    p.add_argument('--counter', default='', help='counter values, comma separated')
    p.add_argument('--realtime', type=int, default=1, help='realtime packets to send')
    p.add_argument('--heartbeats', type=int, default=0, help='heartbeat packets to send')
    p.add_argument('--sd-files', default='', help='SD file names to send as a file list')
    p.add_argument('--interval', type=float, default=1.0, help='seconds between packets')
    p.add_argument('--hold', type=float, default=0, help='seconds to keep the connection open at the end')
    p.add_argument('--encrypt', action='store_true', help='SMS4-encrypt the packets')
    p.add_argument('--sms4-lib', default=os.path.join(here, '..', '..', 'DTU_Center', 'bin', 'Debug', 'libSMS4_DLL.so'))
    args = p.parse_args()
    if not args.modules:
        args.modules = [parse_module('255:Local IO:8:8:2:2:2')]

    sock = socket.create_connection((args.host, args.port))
    kinds = [0] + [1] * args.realtime + [2] * args.heartbeats + ([3] if args.sd_files else [])
    for kind in kinds:
        sock.sendall(packet(args, kind))
        time.sleep(args.interval)
    time.sleep(args.hold)
    sock.close()


if __name__ == '__main__':
    main()
