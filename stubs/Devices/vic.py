"""Stands in for a payment terminal speaking VIC 1.07 as the till's VIC driver does. Frames are
STX, block number, body (02, 03 and 10 escaped with 10), ETX and a CRC-16 (polynomial A001, start
0, over block number to ETX, low byte first); each good frame is acknowledged with 06 and its
block number (15 for a bad CRC). A sale (body 01 07 "VD", 24-byte bitmap, field 3 = amount in
cents, 3 bytes) is answered with 01 07 "PD", a bitmap of fields 3, 4 and 145: the amount,
response code 0000 (approved) or 5014 (problem with the card) for amounts ending in 13 cents,
and the receipt (BCD length, 2 bytes, then the text). A cancel ("VC") is answered with 5006.

    python3 stubs/Devices/vic.py tcp:0     (or /tmp/dev0)"""
import time

import link

pending = b""
block = 0


def crc(data):
    value = 0
    for byte in data:
        value ^= byte
        for _ in range(8):
            value = (value >> 1) ^ 0xA001 if value & 1 else value >> 1
    return bytes([value & 0xFF, value >> 8])


def escape(body):
    return b"".join(b"\x10" + bytes([b]) if b in (2, 3, 0x10) else bytes([b]) for b in body)


def bitmap(*fields):
    bits = bytearray(24)
    for field in fields:
        bits[(field - 1) // 8] |= 0x80 >> ((field - 1) % 8)
    return bytes(bits)


def bcd(number, digits=4):
    return bytes.fromhex("%0*d" % (digits, number))


def answer(line, body):
    global block
    if body[2:4] == b"VD":
        cents = int.from_bytes(body[28:31], "big")
        code = 5014 if cents % 100 == 13 else 0
        receipt = ("SALE EUR %d.%02d\n%s" % (cents // 100, cents % 100,
                                              "REFUSED" if code else "APPROVED")).encode()
    elif body[2:4] == b"VC":
        cents, code, receipt = 0, 5006, b"CANCELLED"
    else:
        return
    link.say("answered", cents, code)
    reply = (b"\x01\x07PD" + bitmap(3, 4, 145) + cents.to_bytes(3, "big") + bcd(code) +
             bcd(len(receipt)) + receipt)
    time.sleep(0.3)  # the card is presented
    block = (block + 1) % 255
    framed = bytes([block]) + escape(reply) + b"\x03"
    line.write(b"\x02" + framed + crc(framed))


def received(line, data):
    global pending
    pending += data
    while pending:
        if pending[0] in (0x06, 0x15):
            if len(pending) < 2:
                return
            pending = pending[2:]
            continue
        if pending[0] != 0x02:
            pending = pending[1:]
            continue
        # The end is the first ETX in the body that no DLE escapes; two CRC bytes follow it.
        index, end = 2, None
        while index < len(pending):
            if pending[index] == 0x10:
                index += 2
                continue
            if pending[index] == 0x03:
                end = index
                break
            index += 1
        if end is None or len(pending) < end + 3:
            return
        framed, check, pending = pending[1:end + 1], pending[end + 1:end + 3], pending[end + 3:]
        if crc(framed) != check:
            line.write(b"\x15" + framed[:1])
            continue
        line.write(b"\x06" + framed[:1])
        body, raw, index = b"", framed[1:-1], 0
        while index < len(raw):
            if raw[index] == 0x10 and index + 1 < len(raw):
                index += 1
            body += raw[index:index + 1]
            index += 1
        answer(line, body)


link.run(received)
