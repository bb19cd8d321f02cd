/* Stand-in for Windows' user32 system colours, built as libuser32.so beside CameraStudio.exe so that
   night vision's GetSysColor and SetSysColors run here: the 31 colour slots (0x00BBGGRR) are kept in
   memory, starting from the Windows defaults. */
static int colors[31] = {
    0xC8C8C8, 0x000000, 0xD1B499, 0xDBCDBF, 0xF0F0F0, 0xFFFFFF, 0x646464, 0x000000,
    0x000000, 0x000000, 0xB4B4B4, 0xFCF7F4, 0xABABAB, 0xFF9933, 0xFFFFFF, 0xF0F0F0,
    0xA0A0A0, 0x6D6D6D, 0x000000, 0x000000, 0xFFFFFF, 0x696969, 0xE3E3E3, 0x000000,
    0xE1FFFF, 0xB5B5B5, 0xCC6600, 0xEAD1B9, 0xF2E4D7, 0xFF9933, 0xF0F0F0
};

int GetSysColor(int index)
{
    return index >= 0 && index < 31 ? colors[index] : 0;
}

int SetSysColors(int count, const int *elements, const int *values)
{
    int i;
    for (i = 0; i < count; i++)
        if (elements[i] >= 0 && elements[i] < 31)
            colors[elements[i]] = values[i];
    return 1;
}
