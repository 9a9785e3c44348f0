#!/usr/bin/env python3
# Stand-in for the GARDENIA pump board (ModBus RTU slave 1, 9600 8E1) that 014 TelbeLia's
# GARDENIAMasterDrv talks to. It makes a pseudo-terminal pair with socat, prints "READY <port>"
# (the end the driver opens) and answers FC03 reads, FC16 writes and the FC05 coil 9149 (save to
# EEPROM: the register map is written to the file given as argv[2] and loaded from it at start)
# from its register map, CRC16 (0xA001) checked both ways. Register numbers on the wire are the
# driver's minus one; AECV double word a sits at wire register 1000 + 2a (see
# GARDENIAModBusAddressConversion), its high word first.
# Writing 1 to the start command (AECV 21) dispenses the components of the volumetric blocks
# (AECV 9: count + control words, AECV 30: steps): the status word (AECV 8) shows AutomaticDosing,
# the running pump's bit (AECV 1) and step counter (AECV 136 on) run, each canister's level (steps left) falls and its level bit (AECV 2) is set
# when it runs low; an alarm or clearing the start command (the driver's abort) stops the pumps.
# A reverse component or a suck-back draws the paint back into the nozzle, the next forward steps
# refill it first. stdin commands: "alarm" (DispenserInStop alarm), "reg A"
# (prints AECV double word A), "pour FILE G" (the paint leaving the nozzles weighs G grams a step:
# the grams poured so far are kept in FILE, which the scale stand-in follows), "quit".
import json, os, subprocess, sys, tempfile, termios, threading, time

STATUS, PUMPS, LEVELS, ACTCOMP, ACTSTEPS, PUMPSTEPS = 8, 1, 2, 6, 7, 136
START, SETTINGS, BLOCK_CW, BLOCK_STEPS = 21, 22, 9, 30
B_AUTODOSING, B_INSTOP, B_PRESENCE24 = 12, 15, 17
STEPS_A_SECOND, LOW_LEVEL = 20000, 1000


def crc16(data):
    c = 0xFFFF
    for b in data:
        c ^= b
        for _ in range(8):
            c = (c >> 1) ^ 0xA001 if c & 1 else c >> 1
    return bytes([c & 0xFF, c >> 8])


class Board:
    def __init__(self, eeprom):
        self.eeprom = eeprom
        self.reg = {}
        if eeprom and os.path.exists(eeprom):
            self.reg = {int(k): v for k, v in json.load(open(eeprom)).items()}
        self.reg[242], self.reg[243] = 1, 0x0203       # hardware 1 (MSM01), firmware 2.3
        self.levels = [200000] * 16                      # steps left in each canister
        self.back = [0] * 16                             # steps drawn back into each nozzle
        self.pour, self.poured = None, 0.0               # [file, grams a step], grams poured
        self.lock = threading.Lock()
        self.set_dw(STATUS, 1 << B_PRESENCE24)

    def block(self, aecv, ndw):  # logical double words of a block
        r = lambda i: self.reg.get(1000 + 2 * aecv + i, 0)
        return [(r(2 * k) << 16) | r(2 * k + 1) for k in range(ndw)]

    def set_dw(self, aecv, value):
        value &= 0xFFFFFFFF
        self.reg[1000 + 2 * aecv], self.reg[1001 + 2 * aecv] = value >> 16, value & 0xFFFF

    def status_bit(self, bit, on):
        s = self.block(STATUS, 1)[0]
        self.set_dw(STATUS, s | (1 << bit) if on else s & ~(1 << bit))

    def written(self, start, count):
        a0, a1 = (start - 1000) // 2, (start + count - 1 - 1000) // 2
        if a0 <= SETTINGS <= a1 and self.block(SETTINGS, 1)[0] & (1 << 7):   # AlarmReset
            self.status_bit(B_INSTOP, False)
        if a0 <= START <= a1 and self.block(START, 1)[0] == 1:
            threading.Thread(target=self.dispense, daemon=True).start()

    def dispense(self):
        with self.lock:
            n = min(self.block(BLOCK_CW, 11)[0], 10)
            cws, steps = self.block(BLOCK_CW, 11)[1:], self.block(BLOCK_STEPS, 30)[:10]
            sucks = [(v ^ 0x80000000) - 0x80000000 for v in self.block(BLOCK_STEPS, 30)[20:]]
            self.status_bit(B_AUTODOSING, True)
        for i in range(n):
            pump, done = cws[i] & 0xF, 0
            with self.lock:
                self.set_dw(ACTCOMP, i)
            while done < steps[i]:
                time.sleep(0.05)
                with self.lock:
                    if self.block(STATUS, 1)[0] & (1 << B_INSTOP) or self.block(START, 1)[0] != 1:
                        break
                    d = min(STEPS_A_SECOND // 20, steps[i] - done)
                    done += d
                    self.levels[pump] = max(0, self.levels[pump] - d)
                    self.set_dw(ACTSTEPS, done)
                    self.set_dw(PUMPSTEPS + pump, self.block(PUMPSTEPS + pump, 1)[0] + d)
                    self.set_dw(PUMPS, 1 << pump)
                    lv = sum(1 << p for p in range(16) if self.levels[p] < LOW_LEVEL)
                    self.set_dw(LEVELS, lv)
                    self.flow(pump, -d if cws[i] & (1 << 16) else d)
            with self.lock:
                self.flow(pump, -max(0, sucks[i]))
        with self.lock:
            self.set_dw(START, 0)
            self.set_dw(PUMPS, 0)
            self.status_bit(B_AUTODOSING, False)

    def flow(self, pump, d):  # d steps forward (paint leaves once the nozzle is full) or back
        refill = min(d, self.back[pump]) if d > 0 else d
        self.back[pump] -= refill
        if self.pour and d > refill:
            self.poured += (d - refill) * self.pour[1]
            with open(self.pour[0] + '.new', 'w') as f:
                f.write('%.6f' % self.poured)
            os.replace(self.pour[0] + '.new', self.pour[0])

    def answer(self, f):
        fn = f[1]
        with self.lock:
            if fn == 3:
                start, count = int.from_bytes(f[2:4], 'big'), int.from_bytes(f[4:6], 'big')
                data = b''.join(self.reg.get(start + i, 0).to_bytes(2, 'big') for i in range(count))
                return bytes([1, 3, len(data)]) + data
            if fn == 16:
                start, count = int.from_bytes(f[2:4], 'big'), int.from_bytes(f[4:6], 'big')
                for i in range(count):
                    self.reg[start + i] = int.from_bytes(f[7 + 2 * i:9 + 2 * i], 'big')
                self.written(start, count)
                return bytes(f[:6])
            if fn == 5 and int.from_bytes(f[2:4], 'big') == 9148 and f[4] == 0xFF:
                if self.eeprom:
                    json.dump({str(k): v for k, v in self.reg.items()}, open(self.eeprom, 'w'))
                return bytes(f[:6])
            return bytes([1, fn | 0x80, 1])


def main():
    board = Board(sys.argv[2] if len(sys.argv) > 2 else None)
    d = tempfile.mkdtemp(prefix='gardenia')
    dev, port = os.path.join(d, 'board'), os.path.join(d, 'com')
    socat = subprocess.Popen(['socat', 'pty,raw,echo=0,link=' + dev, 'pty,raw,echo=0,link=' + port],
                             stderr=subprocess.DEVNULL)
    while not (os.path.exists(dev) and os.path.exists(port)):
        time.sleep(0.02)
    fd = os.open(dev, os.O_RDWR | os.O_NOCTTY)
    # The port's end is held open too (never read), so socat does not end when the driver closes it.
    keep = os.open(port, os.O_RDWR | os.O_NOCTTY)
    a = termios.tcgetattr(fd)  # 9600 8E1 on the board's end
    a[2] = (a[2] & ~(termios.CSIZE | termios.PARODD | termios.CSTOPB)) | termios.CREAD | termios.CS8 | termios.PARENB
    a[4] = a[5] = termios.B9600
    a[6][termios.VMIN], a[6][termios.VTIME] = 0, 1  # a frame ends after 0.1 s of silence
    termios.tcsetattr(fd, termios.TCSANOW, a)

    def serve():
        buf = b''
        while True:
            chunk = os.read(fd, 256)
            if chunk:
                buf += chunk
                continue
            if len(buf) >= 4 and buf[0] == 1 and crc16(buf[:-2]) == buf[-2:]:
                reply = board.answer(buf[:-2])
                os.write(fd, reply + crc16(reply))
            buf = b''
    threading.Thread(target=serve, daemon=True).start()
    print('READY ' + port, flush=True)
    for cmd in sys.stdin:
        cmd = cmd.strip()
        if cmd == 'alarm':
            with board.lock:
                board.status_bit(B_INSTOP, True)
        elif cmd.startswith('reg '):
            with board.lock:
                print(board.block(int(cmd[4:]), 1)[0], flush=True)
        elif cmd.startswith('pour '):
            with board.lock:
                board.pour = [cmd.split()[1], float(cmd.split()[2])]
        elif cmd == 'quit':
            break
    socat.terminate()


if __name__ == '__main__':
    main()
