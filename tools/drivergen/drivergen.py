#!/usr/bin/env python3
"""Writes a binary table driver, in the format 008's TableReader reads, from a .def file.

    python3 tools/drivergen/drivergen.py [DEF] [OUT]

Defaults: tools/drivergen/ats.classic.def -> DalvaVan.MasterPanel.Integration/drivers/ats.classic.drv.
The .def file says what its lines mean. The binary, as TableReader, TableHeader(2), BitRecord,
PackedFieldMask, ScanResult and ByteStreamReader read it:
  bytes 0..3 "ACTB", 4..7 ProtocolType, 8..11 format code 1 (MessageDriverLoader), 16..18 revision
  record, 19..21 string table, 22..24 message table, 25..27 decode tree, 28..30 largest message.
  Integers are varints (header byte: bit 7 negative, bits 4-6 extra bytes, bits 0-3 high nibble).
  Every reference is written in the 3-byte form, so table slots can be binary-searched.
"""
import os
import re
import sys

# FieldKind2 and Opcode values, in the order of TableReader.CreateAccessor and BitRecord.Evaluate.
RANGE, BOOLEAN, TRIMMED_BYTES = 0, 2, 4
STOP, LONG, SIZE, PLUS = 0, 2, 3, 14
IN, OUT = 0, 1               # ResultCode of the message's direction
ROW = 0x7F << 24             # mask kind of a row field
NULL_VALUE = {'n8': 0xFF, 'n16': 0xFFFF}


def varint(value, width=None):
    magnitude = abs(value)
    extra = 0 if width is None else width - 1
    while width is None and magnitude >> (4 + 8 * extra):
        extra += 1
    if magnitude >> (4 + 8 * extra) or extra > 7:
        raise ValueError('%d does not fit' % value)
    out = bytes([(0x80 if value < 0 else 0) | extra << 4 | magnitude >> (8 * extra)])
    return out + (magnitude & ((1 << 8 * extra) - 1)).to_bytes(extra, 'big')


class Ref:
    def __init__(self, record):
        self.record = record


class Image:
    """Records (lists of ints, Refs and bytes) laid out one after another from byte 32."""

    def __init__(self):
        self.records, self.known = [], {}

    def add(self, *items, share=True):
        key = tuple(id(i.record) if isinstance(i, Ref) else i for i in items)
        if share and key in self.known:
            return self.known[key]
        record = list(items)
        self.records.append(record)
        self.known[key] = record
        return record

    def build(self, header):
        def size(item):
            return 3 if isinstance(item, Ref) else len(item) if isinstance(item, bytes) else len(varint(item))
        offsets, position = {}, 32
        for record in self.records:
            offsets[id(record)] = position
            position += sum(size(i) for i in record)
        body = b''.join(varint(offsets[id(i.record)], 3) if isinstance(i, Ref) else i if isinstance(i, bytes)
                        else varint(i) for record in self.records for i in record)
        fields = [header['protocol'].to_bytes(4, 'big'), (1).to_bytes(4, 'big'), bytes(4)]
        fields += [offsets[id(header[k])].to_bytes(3, 'big') for k in ('revision', 'strings', 'messages', 'tree')]
        fields += [header['max-size'].to_bytes(3, 'big'), bytes(1)]
        return b'ACTB' + b''.join(fields) + body, offsets


def expand(fields, defines):
    out = []
    for field in fields:
        if field.startswith('@'):
            out += expand(defines[field[1:]], defines)
            continue
        m = re.fullmatch(r'(.*)\{(\d+)\.\.(\d+)\}(.*)', field)
        out += ['%s%d%s' % (m[1], n, m[4]) for n in range(int(m[2]), int(m[3]) + 1)] if m else [field]
    return out


def layout(fields, start):
    """Places fields from byte `start`: (name, type, [(offset, bits)] least significant first), size."""
    placed, position, bit_byte, bit = [], start, None, 8
    for field in fields:
        name, kind = field.split(':')
        if kind == 'bit':
            if bit == 8:
                bit_byte, bit, position = position, 0, position + 1
            placed.append((name, kind, [(bit_byte, 1 << bit)]))
            bit += 1
        elif kind in ('u8', 'n8'):
            placed.append((name, kind, [(position, 0xFF)]))
            position += 1
        elif kind in ('u16', 'n16'):
            placed.append((name, kind, [(position + 1, 0xFF), (position, 0xFF)]))
            position += 2
        elif kind.startswith('str'):
            placed.append((name, 'str', [(position, int(kind[3:]))]))
            position += int(kind[3:])
        else:
            raise ValueError('unknown type in ' + field)
    return placed, position


def generate(text):
    settings, defines, messages = {}, {}, []
    for line in text.splitlines():
        words = line.split('#')[0].split()
        if not words:
            continue
        if words[0] in ('protocol', 'max-size'):
            settings[words[0]] = int(words[1], 0)
        elif words[0] == 'revision':
            settings['revision'] = [int(w) for w in words[1:4]]
        elif words[0] == 'define':
            defines[words[1]] = words[2:]
        else:
            code = None if words[0] == '--' else int(words[0], 16)
            rest = ' '.join(words[3:]).split('|')
            messages.append((words[1], words[2], code, expand(rest[0].split(), defines),
                             expand(rest[1].split(), defines) if len(rest) > 1 else None))

    image = Image()
    header = {'protocol': settings['protocol'], 'max-size': settings['max-size']}
    header['revision'] = image.add(*settings['revision'])
    names = sorted({m[0] for m in messages} | {f.split(':')[0] for m in messages for f in m[3] + (m[4] or [])},
                   key=lambda s: s.encode('ascii'))
    strings = {name: image.add(name.encode('ascii') + b'\0') for name in names}
    header['strings'] = image.add(len(names), *[Ref(strings[n]) for n in names])

    always = image.add(LONG, 1, STOP)
    length_action = image.add(Ref(image.add(LONG, 3, SIZE, 0, PLUS, STOP)), Ref(image.add(0x1FF, 0)))
    types = {'u8': image.add(RANGE, 0, 10, 0, 0), 'bit': image.add(BOOLEAN, 0), 'str': image.add(TRIMMED_BYTES)}
    types['u16'] = types['u8']
    for kind, value in NULL_VALUE.items():
        types[kind] = image.add(RANGE, Ref(image.add(value)), 10, 0, 0)

    entries, codes = {}, {}
    for name, direction, code, head_fields, row_fields in messages:
        if name in entries or code in codes:
            raise ValueError('%s: name or code used twice' % name)
        head, head_size = layout(head_fields, 0 if code is None else 2)
        rows, row_size = layout(row_fields or [], 0)
        properties = [(n, k, masks, 0) for n, k, masks in head] + [(n, k, masks, ROW) for n, k, masks in rows]
        pairs = []
        for prop, kind, masks, mask_kind in sorted(properties, key=lambda p: p[0].encode('ascii')):
            mask_list = image.add(*[mask_kind | offset << 8 | bits for offset, bits in masks], 0)
            pairs += [Ref(strings[prop]), Ref(image.add(0, Ref(types[kind]), Ref(mask_list), 0, 0, 0, 0))]
        definition = image.add(1, head_size, row_size, 0, 1 if row_fields is not None else 0)
        entry_list = image.add(len(properties), *pairs) if properties else None
        triggers = None
        if code is not None:
            code_action = image.add(Ref(image.add(LONG, code, STOP)), Ref(image.add(0xFF, 0)))
            triggers = image.add(Ref(always), Ref(image.add(Ref(code_action), Ref(length_action), 0)), 0)
        entries[name] = image.add(Ref(strings[name]), 0, IN if direction == 'in' else OUT, Ref(definition),
                                  Ref(entry_list) if entry_list else 0, 0, Ref(triggers) if triggers else 0,
                                  share=False)
        codes[code] = entries[name]

    header['messages'] = image.add(len(entries), *[Ref(entries[n]) for n in names if n in entries])
    by_code = sorted(c for c in codes if c is not None)
    # Decode tree: the length first (1 = the status frame), then byte 0, the message code.
    by_first_byte = [Ref(image.add(0xFF, 0)), 0, len(by_code)]
    for c in by_code:
        by_first_byte += [c, Ref(codes[c]), 0]
    node = image.add(*by_first_byte)
    root = [0, Ref(node), -2]
    root += [1, 1, Ref(codes[None]), 0] if None in codes else [0]
    header['tree'] = image.add(*root)
    return image.build(header)[0]


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    source = sys.argv[1] if len(sys.argv) > 1 else os.path.join(here, 'ats.classic.def')
    target = sys.argv[2] if len(sys.argv) > 2 else os.path.normpath(os.path.join(
        here, '..', '..', 'DalvaVan.MasterPanel.Integration', 'drivers', 'ats.classic.drv'))
    with open(source, encoding='ascii') as f:
        data = generate(f.read())
    os.makedirs(os.path.dirname(os.path.abspath(target)), exist_ok=True)
    with open(target, 'wb') as f:
        f.write(data)
    print('%s: %d bytes' % (target, len(data)))


if __name__ == '__main__':
    main()
