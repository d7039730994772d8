"""Stands in for a serial barcode scanner answering as the Datalogic driver expects: each line
typed on its standard input is a scan, sent as typed (label identifier first, e.g.
F5412345000013 for an EAN-13) and ended with CR; while disabled, scans are not sent. It prints
the commands it gets: enabled (E), disabled (D), beep (0x01).

    python3 stubs/Devices/scanner.py /tmp/dev0     (or tcp:PORT)"""
import link

enabled = True


def received(line, data):
    global enabled
    for byte in data:
        if byte in b"ED":
            enabled = byte == ord("E")
            link.say("enabled" if enabled else "disabled")
        elif byte == 1:
            link.say("beep")


def scanned(line, label):
    if enabled and label:
        line.write(label.encode("ascii") + b"\r")


link.run(received, scanned)
