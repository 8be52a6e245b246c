/* Stand-in for the host application's C runtime: only rb_keyboard_read_character(), the one
   runtime call that AwkCore's C generator emits by itself for KEYBOARD_READ_CHARACTER(). */
#include <stdio.h>

/* Returns the next character of standard input as a one-character string, or "" at its end. Each
   character has its own storage, so two results can be compared with each other. */
static const char *rb_keyboard_read_character(void)
{
    static char characters[256][2];
    int character = fgetc(stdin);
    if (character == EOF) return "";
    characters[character][0] = (char)character;
    return characters[character];
}
