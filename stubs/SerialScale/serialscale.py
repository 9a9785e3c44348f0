#!/usr/bin/env python3
# Stand-in for the serial scales (Mettler, Radwag, Sartorius Entris, Kern, Bacsa BS1100) that
# ZalbeTro's scale classes talk to. It makes a pseudo-terminal pair with socat, prints
# "READY <port>" (the end the scale class opens through its Port.PortName) and plays the model's
# line protocol on the other end: a line every 100 ms with the model's steady/unsteady marks,
# built from the weight it holds. Commands on stdin, one a line:
#   load G      put G grams (gross) on the scale; the reading is unsteady for 0.5 s
#   flow G      dispensing: the weight grows by G grams a second (0 stops); unsteady meanwhile
#   follow FILE the weight grows by what the grams in FILE (poured by the GARDENIA board stand-in)
#               grow; unsteady for 0.5 s after each change
#   silent / talk   stop / go on sending
#   error N     send N error lines (no weight, or the model's error mark)
#   droptare N  ignore the next N tare commands
#   status      answer "gross=.. tare=.. tares=N sir=0/1" on stdout
#   quit
import os, shutil, subprocess, sys, tempfile, termios, threading, time

MODELS = {  # baud, data bits, parity, stop bits, tare command
    'mettler': (9600, 7, 'E', 1, b'T'),
    'radwag': (9600, 8, 'N', 1, b'T'),
    'sartorius': (9600, 7, 'O', 1, b'\x1bT'),
    'kern': (4800, 8, 'N', 2, b'T '),
    'bacsa': (2400, 8, 'N', 1, None),
}


def line(model, net, steady, error):
    w = '%10.2f' % net
    if model == 'mettler':
        return 'S I' if error else 'S %s %s g' % ('S' if steady else 'D', w)
    if model == 'radwag':
        return '%s %s g' % ('^' if error else ('?' if not steady else ' '), w)
    if model == 'sartorius':
        return 'Err 02' if error else '%s%10.2f %s' % ('-' if net < 0 else '+', abs(net), 'g' if steady else '  ')
    if model == 'kern':
        return 'Err' if error else ' %s %s' % (w, 'S' if steady else 'g')
    # Bacsa BS1100, the documented frame
    return ',T,T,ERR,,' if error else ',T,T,%s,WNET,%s%s ,kg,' % ('WTST' if steady else 'WTUS', '-' if net < 0 else '+', '%10.2f' % abs(net))


def main():
    model = sys.argv[1]
    baud, bits, parity, stop, tare_cmd = MODELS[model]
    d = tempfile.mkdtemp(prefix='scale')
    dev, port = os.path.join(d, 'scale'), os.path.join(d, 'com')
    socat = subprocess.Popen(['socat', 'pty,raw,echo=0,link=' + dev, 'pty,raw,echo=0,link=' + port],
                             stderr=subprocess.DEVNULL)
    while not (os.path.exists(dev) and os.path.exists(port)):
        time.sleep(0.02)
    fd = os.open(dev, os.O_RDWR | os.O_NOCTTY | os.O_NONBLOCK)
    a = termios.tcgetattr(fd)  # the model's serial settings on the scale's end
    a[2] = (a[2] & ~(termios.CSIZE | termios.PARENB | termios.PARODD | termios.CSTOPB)) | termios.CREAD | \
        (termios.CS7 if bits == 7 else termios.CS8) | (termios.PARENB if parity != 'N' else 0) | \
        (termios.PARODD if parity == 'O' else 0) | (termios.CSTOPB if stop == 2 else 0)
    a[4] = a[5] = getattr(termios, 'B%d' % baud)
    termios.tcsetattr(fd, termios.TCSANOW, a)

    st = {'gross': 0.0, 'tare': 0.0, 'flow': 0.0, 'settle': 0.0, 'silent': False, 'errors': 0,
          'drop': 0, 'tares': 0, 'sir': model != 'mettler', 'follow': None, 'poured': 0.0}
    lock = threading.Lock()

    def commands():
        for cmd in sys.stdin:
            c = cmd.split()
            with lock:
                if not c:
                    continue
                if c[0] == 'load':
                    st['gross'], st['settle'] = float(c[1]), time.time() + 0.5
                elif c[0] == 'follow':
                    st['follow'] = c[1]
                elif c[0] == 'flow':
                    st['flow'] = float(c[1])
                elif c[0] in ('silent', 'talk'):
                    st['silent'] = c[0] == 'silent'
                elif c[0] == 'error':
                    st['errors'] = int(c[1])
                elif c[0] == 'droptare':
                    st['drop'] = int(c[1])
                elif c[0] == 'status':
                    print('gross=%.2f tare=%.2f tares=%d sir=%d' % (st['gross'], st['tare'], st['tares'], st['sir']), flush=True)
                elif c[0] == 'quit':
                    break
        st['quit'] = True

    threading.Thread(target=commands, daemon=True).start()
    print('READY ' + port, flush=True)
    rx, last = b'', time.time()
    try:
        while not st.get('quit'):
            time.sleep(0.1)
            try:
                rx += os.read(fd, 1024)
            except (BlockingIOError, OSError):
                pass
            with lock:
                now = time.time()
                st['gross'] += st['flow'] * (now - last)
                try:
                    poured = float(open(st['follow']).read()) if st['follow'] else st['poured']
                except (OSError, ValueError):
                    poured = st['poured']
                if poured != st['poured']:
                    st['gross'], st['poured'], st['settle'] = st['gross'] + poured - st['poured'], poured, now + 0.5
                last = now
                while b'\r\n' in rx:
                    cmd, rx = rx.split(b'\r\n', 1)
                    if cmd == b'SIR' and model == 'mettler':
                        st['sir'] = True
                    elif tare_cmd is not None and cmd == tare_cmd:
                        st['tares'] += 1
                        if st['drop'] > 0:
                            st['drop'] -= 1
                        else:
                            st['tare'], st['settle'] = st['gross'], now + 0.3
                if st['silent'] or not st['sir']:
                    continue
                error = st['errors'] > 0
                st['errors'] -= 1 if error else 0
                steady = st['flow'] == 0 and now >= st['settle']
                out = line(model, st['gross'] - st['tare'], steady, error) + '\r\n'
            try:
                os.write(fd, out.encode('ascii'))
            except OSError:
                pass
    finally:
        socat.terminate()
        socat.wait()
        shutil.rmtree(d, ignore_errors=True)


if __name__ == '__main__':
    main()
