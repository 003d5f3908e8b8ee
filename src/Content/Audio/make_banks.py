#!/usr/bin/env python3
# Writes the blank XACT banks the game plays through (Music_Archive.xgs, Sound.xsb, BGM.xwb,
# SFX.xwb): one silent wave in each wave bank, and a cue for every name the code and the data
# play. The layout follows MonoGame's readers (AudioEngine, SoundBank, WaveBank, XactSound).
# Run it from this folder after a map's music or a weapon's fire sound changes.
import struct

MUSIC = ["Keep Moving", "Wonder Land"]
EFFECTS = ["cursor", "decision", "cancel", "powerup", "Laser"]


def data_cues():
    import glob
    music, effects = list(MUSIC), list(EFFECTS)
    for path in sorted(glob.glob("../../Data/Maps/*.txt")):
        music.append(open(path).read().split("\n")[7])
    for line in open("../../Data/Database/Weapons.txt").read().splitlines():
        effects.append(line.split("\t")[10])
    return list(dict.fromkeys(music)), list(dict.fromkeys(effects))


def settings():
    # Header, then one category ("Default": no instance limit, 0 dB) and its name.
    header_size = 4 + 2 * 3 + 4 * 2 + 1 + 2 * 7 + 4 * 11
    category = struct.pack("<BHHBHBB", 0xFF, 0, 0, 0, 0, 0xB4, 0x02)
    names_offset = header_size + len(category)
    header = b"XGSF" + struct.pack("<HHHIIB", 46, 42, 0, 0, 0, 3)
    header += struct.pack("<7H", 1, 0, 0, 0, 0, 0, 0)
    header += struct.pack("<11I", header_size, names_offset, 0, 0, 0, 0, names_offset, names_offset, 0, 0, 0)
    return header + category + b"Default\0"


def sound_bank(music, effects):
    cues = [(name, 0) for name in music] + [(name, 1) for name in effects]
    banks = [b"BGM", b"SFX"]
    names = b"".join(name.encode() + b"\0" for name, _ in cues)
    header_size = 4 + 2 * 3 + 4 * 2 + 1 + 2 * 4 + 1 + 2 * 3 + 4 * 10
    bank_names = header_size
    cue_names = bank_names + 64 * len(banks)
    simple_cues = cue_names + len(names)
    sounds = simple_cues + 5 * len(cues)
    header = b"SDBK" + struct.pack("<HHHIIB", 46, 43, 0, 0, 0, 1)
    header += struct.pack("<HHHHBHHH", len(cues), 0, 0, len(cues), len(banks), len(cues), len(names), 0)
    header += struct.pack("<10I", simple_cues, 0, cue_names, 0, 0, 0, bank_names, 0, 0, sounds)
    body = b"".join(name.ljust(64, b"\0") for name in banks) + names
    # A simple cue is a flags byte and the offset of its sound; the sound plays one track.
    body += b"".join(struct.pack("<BI", 0, sounds + 12 * i) for i in range(len(cues)))
    body += b"".join(struct.pack("<BHBhBHHB", 0, 0, 0xB4, 0, 0, 0, 0, bank) for _, bank in cues)
    return header + body


def wave_bank(name, seconds):
    rate, align = 22050, 2
    wave = bytes(int(rate * seconds) * align)
    fmt = 0 | (1 << 2) | (rate << 5) | (align << 23) | (1 << 31)
    bank_data, meta = 52, 52 + 84
    play = meta + 24
    header = b"WBND" + struct.pack("<iI", 46, 44)
    header += struct.pack("<10I", bank_data, 84, meta, 24, 0, 0, 0, 0, play, len(wave))
    data = struct.pack("<ii", 0, 1) + name.ljust(64, b"\0") + struct.pack("<iii", 24, 64, 4)
    entry = struct.pack("<IIiiii", 0, fmt, 0, len(wave), 0, 0)
    return header + data + entry + wave


if __name__ == "__main__":
    music, effects = data_cues()
    open("Music_Archive.xgs", "wb").write(settings())
    open("Sound.xsb", "wb").write(sound_bank(music, effects))
    open("BGM.xwb", "wb").write(wave_bank(b"BGM", 1.0))
    open("SFX.xwb", "wb").write(wave_bank(b"SFX", 0.1))
    print("cues:", ", ".join(music + effects))
