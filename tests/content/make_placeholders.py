#!/usr/bin/env python3
"""Writes the blank placeholder content under src/MatchWords/Content (not Data/): plain images,
sprite-sheet and animation frame lists, bitmap fonts drawn from DejaVu as the XNB files NorreTo's
BitmapFontReader reads, silent sounds and songs. Needs python3, sox (for .ogg), ImageMagick (for .jpg
and the fonts) and fonts-dejavu-core.
Run from the repository root: python3 tests/content/make_placeholders.py"""
import os, re, struct, subprocess, zlib

ROOT = 'src/MatchWords/Content'

def path(name):
    p = os.path.join(ROOT, name)
    os.makedirs(os.path.dirname(p), exist_ok=True)
    return p

def png(name, w, h, rgb):
    def chunk(tag, data):
        return struct.pack('>I', len(data)) + tag + data + struct.pack('>I', zlib.crc32(tag + data))
    rows = (b'\0' + bytes(rgb) * w) * h
    with open(path(name), 'wb') as f:
        f.write(b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', w, h, 8, 2 if len(rgb) == 3 else 6, 0, 0, 0))
                + chunk(b'IDAT', zlib.compress(rows, 9)) + chunk(b'IEND', b''))

def jpg(name, w, h, rgb):
    subprocess.run(['/usr/bin/convert', '-size', f'{w}x{h}', 'xc:rgb(%d,%d,%d)' % rgb, '-strip', path(name)], check=True)

def wav(name, seconds, rate=8000):
    data = bytes(2 * int(seconds * rate))
    fmt = struct.pack('<HHIIHH', 1, 1, rate, 2 * rate, 2, 16)
    with open(path(name + '.wav'), 'wb') as f:
        f.write(b'RIFF' + struct.pack('<I', 36 + len(data)) + b'WAVE' + b'fmt ' + struct.pack('<I', 16) + fmt
                + b'data' + struct.pack('<I', len(data)) + data)

def ogg(name, seconds):
    subprocess.run(['sox', '-n', '-r', '22050', '-c', '1', path(name + '.ogg'), 'trim', '0', str(seconds)], check=True)

def text(name, lines):
    with open(path(name), 'w') as f:
        f.write(''.join(line + '\n' for line in lines))

def xnb(name, readers, body):
    def string(s):
        b = s.encode()
        return bytes([len(b)]) + b  # every string here is shorter than 128 bytes
    payload = bytes([len(readers)]) + b''.join(string(r) + struct.pack('<i', 0) for r in readers) + b'\0\1' + body
    with open(path(name + '.xnb'), 'wb') as f:
        f.write(b'XNBd\5\0' + struct.pack('<i', 10 + len(payload)) + payload)

# Every character the game draws: printable ASCII, Latin-1 (no-break space, currency signs), the euro
# sign, typographic quotes, dashes, ellipsis and the narrow no-break space of some number formats.
CHARS = list(range(32, 127)) + list(range(160, 256)) + [0x2013, 0x2014, 0x2018, 0x2019, 0x201C, 0x201D, 0x2026, 0x202F, 0x20AC]

def font(name, line_height, face):
    # Every glyph drawn white from a DejaVu face at 7/8 of the line height, first each in a cell of
    # its own to find its ink, then packed on one page, premultiplied, a pixel apart.
    cell, cols, size = 2 * line_height, 16, line_height * 7 // 8
    args = ['/usr/bin/convert', '-debug', 'annotate', '-size', '%dx%d' % (cols * cell, -(-len(CHARS) // cols) * cell), 'xc:none',
            '-font', '/usr/share/fonts/truetype/dejavu/%s.ttf' % face, '-pointsize', str(size), '-fill', 'white']
    for i, c in enumerate(CHARS):
        # ImageMagick measures no text that is only a space; the no-break space is as wide.
        args += ['-annotate', '+%d+%d' % (i % cols * cell + line_height // 2, i // cols * cell + line_height),
                 chr(160 if c == 32 else c).replace('\\', '\\\\').replace('%', '%%').replace('@', '\\@')]
    run = subprocess.run(args + ['-depth', '8', 'rgba:-'], capture_output=True, check=True)
    ascent = int(re.search(rb'ascent: (\d+)', run.stderr).group(1))
    advances = [round(float(a)) for a in re.findall(rb'origin: ([-\d.]+),', run.stderr)]
    stride, width = 4 * cols * cell, 16 * line_height
    glyphs, x, y, row = [], 1, 1, 0
    for i, c in enumerate(CHARS):
        left, top = i % cols * cell, i // cols * cell
        lines = [run.stdout[(top + j) * stride + 4 * left + 3:(top + j) * stride + 4 * (left + cell):4] for j in range(cell)]
        ink = [j for j, a in enumerate(lines) if a.strip(b'\0')]
        if not ink:
            glyphs.append((c, 0, 0, 0, 0, 0, 0, advances[i], []))
            continue
        l = min(len(lines[j]) - len(lines[j].lstrip(b'\0')) for j in ink)
        r = max(len(lines[j].rstrip(b'\0')) for j in ink)
        w, h = r - l, ink[-1] + 1 - ink[0]
        if x + w + 1 > width:
            x, y, row = 1, y + row + 1, 0
        glyphs.append((c, x, y, w, h, l - line_height // 2, ink[0] - line_height + ascent, advances[i], [a[l:r] for a in lines[ink[0]:ink[-1] + 1]]))
        x, row = x + w + 1, max(row, h)
    height = y + row + 1
    pixels = bytearray(4 * width * height)
    for c, x, y, w, h, _, _, _, alpha in glyphs:
        for j, a in enumerate(alpha):
            pixels[4 * ((y + j) * width + x):4 * ((y + j) * width + x + w)] = bytes(v for v in a for _ in range(4))
    page = name + '_0'
    xnb('Fonts/' + page, ['Microsoft.Xna.Framework.Content.Texture2DReader'],
        struct.pack('<iIIii', 0, width, height, 1, len(pixels)) + pixels)
    body = struct.pack('<i', 1) + bytes([len(page) + 4]) + (page + '.png').encode() + struct.pack('<ii', line_height, len(CHARS))
    for g in glyphs:
        body += struct.pack('<9i', g[0], 0, *g[1:8])
    xnb('Fonts/' + name, ['NorreTo.Game.Fonts.BitmapFontReader, NorreTo'], body)

font('basefont', 16, 'DejaVuSans-Bold')
font('screenfont', 16, 'DejaVuSansMono-Bold')
font('cardfont', 24, 'DejaVuSans-Bold')
font('titlefont', 48, 'DejaVuSans-Bold')

# The sprite sheet is white (the game tints it) and a third opaque, so what lies beneath shows; every
# frame is a region at its top-left corner.
SPRITES = dict(
    wheel_background=(440, 440), icon_shuffle=(64, 64), selectedletter_background=(96, 96), icon_help=(64, 64),
    badge_background=(40, 40), icon_hint=(64, 64), progressbutton_background=(128, 128), progress_arc=(128, 128),
    roundbutton_background=(112, 112), roundbutton_off=(112, 112), icon_menu=(64, 64), gameover_star=(96, 96),
    icon_checkmark=(48, 48), icon_plus=(48, 48), rating_bar=(400, 40), rating_star_empty=(64, 64),
    rating_star_filled=(64, 64), title_logo=(560, 240), icon_arrow=(64, 64), icon_hand=(96, 96), line_dashed=(16, 8),
    hint_background=(96, 96), touchpoint=(64, 64), icon_gift=(64, 64), icon_store=(64, 64), icon_settings=(64, 64),
    icon_back=(64, 64), icon_leaderboard=(64, 64), flipview_selected=(20, 20), flipview_unselected=(20, 20),
    icon_add=(48, 48), icon_remove=(48, 48), icon_social=(64, 64), icon_profile=(64, 64), icon_report=(64, 64),
    icon_news=(64, 64), icon_highfive=(64, 64), icon_history=(64, 64), icon_history_off=(64, 64), console=(720, 420),
    console_base=(720, 200), console_still=(720, 420), fuelpipe=(60, 300), monitor=(480, 300), monitor_pipe=(60, 200),
    icon_daily=(96, 96), icon_daily_2=(96, 96), rating_background=(480, 120), selection_background=(400, 80),
    hintmeter_background=(200, 40), hintmeter_bar=(200, 40), button_connector=(40, 60), card_background=(140, 180),
    nextmeter_background=(400, 40), nextmeter_progress=(400, 40), star_holder=(96, 96), grape_collected=(48, 48),
    console_button=(160, 100), console_button_off=(160, 100), store_glass=(400, 300), store_controls=(400, 160),
    store_change=(160, 80), monitor_location=(400, 200), icon_promozone=(64, 64), icon_demozone=(64, 64),
    icon_award=(64, 64), progress_screen=(480, 300), card_length=(140, 180), card_exact=(140, 180), icon_exact=(48, 48),
    card_plus=(140, 180), card_corner=(140, 180), card_pair=(140, 180), card_firstlast=(140, 180),
    # Nine-slice regions: each holds its cap insets and a middle of 2 pixels.
    roundedlabel_background=(82, 82), popover_background=(410, 362), textbutton_background=(178, 98),
    button_monitor=(491, 142), leaderboard=(426, 542), console_textbutton=(178, 112), store=(434, 455),
    store_item=(338, 236), activity=(374, 268), dialog_screen=(372, 162), dialog_background=(366, 302),
    menu_background=(358, 352))
png('Textures/spritesheet.png', max(w for w, h in SPRITES.values()), max(h for w, h in SPRITES.values()), (255, 255, 255, 85))
text('Textures/spritesheet.txt', ['$ name,x,y,w,h,offsetX,offsetY,fullWidth,fullHeight']
     + ['%s,0,0,%d,%d,0,0,%d,%d' % (n, w, h, w, h) for n, (w, h) in SPRITES.items()])

# Bingo's frames are lavender and a third opaque; unlike the sheet they load as stored, so they are
# stored premultiplied.
for n in ['idle0', 'idle1', 'touch', 'push', 'look', 'celebration']:
    png('Animations/bingo_%s.png' % n, 240, 270, (67, 47, 85, 85))
    text('Animations/bingo_%s.txt' % n, ['0,0,240,270,0,0'] * 30)

SCENE = (64, 96, 128)
png('Backgrounds/background_title.png', 36, 64, SCENE)
jpg('Backgrounds/background_001.jpg', 36, 64, SCENE)
for i in range(1, 42):
    if i > 1:
        with open(path('Backgrounds/background_001.jpg'), 'rb') as f, open(path('Backgrounds/background_%03d.jpg' % i), 'wb') as g:
            g.write(f.read())
    png('Backgrounds/thumbnail_%03d.png' % i, 64, 64, SCENE)

SOUNDS = (['select_%d' % i for i in range(1, 9)] + ['unselect_%d' % i for i in range(1, 9)]
          + ['combo_%d' % i for i in range(1, 5)] + ['bingo_%d' % i for i in range(1, 5)]
          + ['menu_popup', 'menu_select', 'shuffle', 'deselect_word', 'incorrect_word', 'page_turn', 'page_flip',
             'level_start', 'daily_countdown', 'score', 'high_five', 'vending_button', 'vending_complete',
             'vending_confirm', 'victory_grape_1', 'victory_grape_2', 'quota_met', 'factory_announcement']
          + ['%s_%d' % (s, i) for s in ['bingo_tickle', 'bingo_start', 'bingo_bingo', 'bingo_grapes', 'grape_chimes'] for i in range(1, 4)])
for s in SOUNDS:
    wav('Sound/' + s, 0.05)
wav('Sound/factory_loop', 1.0)

for s in ['opening', 'level_complete_1', 'level_complete_2', 'level_complete_3']:
    ogg('Music/' + s, 1.0)
