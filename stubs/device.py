#!/usr/bin/env python3
"""Stand-in for the devices on the serial line (TI M4 board, output cards behind the RS-232
switch box, Valens chip, BeagleBone): the hardware can't be had here. It opens a
pseudo-terminal, keeps its slave side open, links the slave's name at LINK for the tool to open
as its serial port, and plays one device on the master side, for as many updates as the tool
runs. Received images are written to OUTDIR.

    python3 stubs/device.py m4|outputcard|valens|beaglebone LINK OUTDIR [options]
"""
import argparse
import os
import sys
import time
import tty

SWITCH_CMD = bytes([0x06, ord('S'), ord('W'), 0x1F, ord('F'), ord('U')])
ACK = bytes([0x00, 0xCC])
NAK = bytes([0x00, 0x33])
SUCCESS = 0x40


class Line:
    def __init__(self, fd):
        self.fd = fd

    def read(self, count):
        data = b''
        while len(data) < count:
            data += os.read(self.fd, count - len(data))
        return data

    def write(self, data):
        os.write(self.fd, bytes(data))

    def packet(self):
        """The next boot loader packet as (size, checksum, data); None for the 55 55 autobaud."""
        first = 0x00
        while first in (0x00, 0xCC):
            first = self.read(1)[0]
        header = self.read(1)[0]
        if first == 0x55 and header == 0x55:
            return None
        return first, header, self.read(first - 2)

    def wait_for(self, frame):
        """Reads until the last bytes received are the frame."""
        seen = b''
        while seen != frame:
            seen = (seen + self.read(1))[-len(frame):]


class BootLoader:
    """The TI serial boot loader: packets of size, checksum, data."""

    def __init__(self, line, outdir, name):
        self.line = line
        self.outdir = outdir
        self.name = name
        self.address = 0
        self.size = 0
        self.image = bytearray()

    def packet(self, size, checksum, data):
        """Answers one packet; True when the image is complete (reset)."""
        if size < 3 or sum(data) & 0xFF != checksum:
            self.line.write(NAK)
            return False
        self.line.write(ACK)
        command = data[0]
        if command == 0x21:
            self.address = int.from_bytes(data[1:5], 'big')
            self.size = int.from_bytes(data[5:9], 'big')
            self.image = bytearray()
        elif command == 0x23:
            self.line.write([0x03, SUCCESS, SUCCESS])
        elif command == 0x24:
            self.image += data[1:]
        elif command == 0x25:
            self.save()
            return True
        return False

    def save(self):
        path = os.path.join(self.outdir, '%s_0x%08X.bin' % (self.name, self.address))
        with open(path, 'wb') as f:
            f.write(self.image)
        matched = 'matches' if len(self.image) == self.size else 'does not match'
        print('%s: 0x%08X %d bytes, %s the announced %d'
              % (self.name, self.address, len(self.image), matched, self.size), flush=True)


def run_m4(line, args):
    boot = BootLoader(line, args.outdir, 'm4')
    while True:
        # The running firmware: the FlashBoot frame switches to the boot loader.
        line.wait_for(SWITCH_CMD)
        line.write([0x03, ord('A'), ord('C')])
        done = False
        while not done:
            packet = line.packet()
            if packet is None:
                line.write(ACK)
            else:
                done = boot.packet(*packet)


SWITCH_FRAME = bytes([0x0A, 0x56, 0x57, 0x11, 0x09, 0xFF, 0x55, 0x01])


def run_outputcard(line, args):
    fitted = [int(card) for card in args.cards.split(',') if card]
    cards = dict((card, BootLoader(line, args.outdir, 'card%d' % card)) for card in fitted)
    current = None
    while True:
        packet = line.packet()
        frame = packet and bytes(packet[:2]) + packet[2]
        if frame and frame[:8] == SWITCH_FRAME and len(frame) == 10:
            if sum(frame[:9]) & 0xFF == frame[9]:
                current = cards.get(frame[8] - 1)
        elif current and packet is None:
            line.write(ACK)
        elif current:
            current.packet(*packet)


def run_valens(line, args):
    while True:
        line.wait_for(SWITCH_CMD)
        line.write([0xAA])
        pages = int.from_bytes(line.read(2), 'big')
        line.write([0xAA])
        image = bytearray(pages * 128)
        for number in range(pages):
            offset = int.from_bytes(line.read(2), 'big')
            line.write([0xAA])
            page = bytearray(line.read(128))
            if number == args.corrupt:
                page[0] ^= 0xFF
            line.write([0xDD, sum(page) & 0xFF])
            if line.read(1)[0] != 0xAA:
                print('valens: checksum refused, update abandoned', flush=True)
                break
            image[offset:offset + 128] = page
            line.write([0xAA])
        else:
            with open(os.path.join(args.outdir, 'valens.bin'), 'wb') as f:
                f.write(image)
            print('valens: %d bytes' % len(image), flush=True)


def run_beaglebone(line, args):
    while True:
        line.wait_for(SWITCH_CMD)
        line.write([0xAA])
        time.sleep(args.seconds)
        line.write([0xEE if args.fail else 0xAA])
        print('beaglebone: update %s' % ('failed' if args.fail else 'finished'), flush=True)


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument('mode', choices=['m4', 'outputcard', 'valens', 'beaglebone'])
    parser.add_argument('link', help='path at which the pseudo-terminal is linked')
    parser.add_argument('outdir', help='folder for the received images')
    parser.add_argument('--cards', default='1,3', help='outputcard: the fitted cards, 1..12')
    parser.add_argument('--corrupt', type=int, nargs='?', const=0,
                        help='valens: corrupt a byte of this page (default the first)')
    parser.add_argument('--fail', action='store_true', help='beaglebone: end with a failure byte')
    parser.add_argument('--seconds', type=float, default=3, help='beaglebone: update time')
    args = parser.parse_args()

    master, slave = os.openpty()
    tty.setraw(slave)
    os.makedirs(args.outdir, exist_ok=True)
    if os.path.lexists(args.link):
        os.remove(args.link)
    os.symlink(os.ttyname(slave), args.link)
    print('%s: port %s' % (args.mode, args.link), flush=True)
    modes = {'m4': run_m4, 'outputcard': run_outputcard, 'valens': run_valens,
             'beaglebone': run_beaglebone}
    try:
        modes[args.mode](Line(master), args)
    except KeyboardInterrupt:
        pass


if __name__ == '__main__':
    sys.exit(main())
