/* Stand-in for Windows' kernel32 INI calls that IniFile imports: WritePrivateProfileString and
   GetPrivateProfileString, reading and writing real INI files ([section] lines, key=value lines,
   names matched case-insensitively). Mono marshals their strings as UTF-8 char* and the
   StringBuilder as a char buffer. Mono loads it for "kernel32" as libkernel32.so from LD_LIBRARY_PATH.
   Build: gcc -shared -fPIC -o stubs/libkernel32.so stubs/kernel32.c */
#define _GNU_SOURCE
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

/* 1 if line (trimmed) is a section header; *match tells whether it names section. */
static int header(char *line, const char *section, int *match)
{
    char *end;
    if (line[0] != '[' || !(end = strchr(line, ']'))) return 0;
    *end = 0;
    *match = strcasecmp(trim(line + 1), section) == 0;
    return 1;
}

/* The value of key in line (trimmed), or NULL if line is not that key's. */
static char *value_of(char *line, const char *key)
{
    char *eq = strchr(line, '=');
    if (!eq) return NULL;
    *eq = 0;
    return strcasecmp(trim(line), key) == 0 ? trim(eq + 1) : NULL;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *path)
{
    char line[4096], *t, *v = NULL;
    int in = 0, n;
    FILE *f = section && key ? fopen(path, "r") : NULL;
    while (f && !v && fgets(line, sizeof line, f)) {
        t = trim(line);
        if (!header(t, section, &in) && in) v = value_of(t, key);
    }
    if (!v) v = (char *)(def ? def : "");
    if (size <= 0) n = 0;
    else {
        n = (int)strlen(v) < size - 1 ? (int)strlen(v) : size - 1;
        memcpy(ret, v, n);
        ret[n] = 0;
    }
    if (f) fclose(f);
    return n;
}

/* Sets key=val in section (adding the section or key if missing); a NULL val deletes the key,
   a NULL key the whole section. Returns nonzero on success. */
long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
    char line[4096], copy[4096], *buf = NULL, *t;
    size_t len = 0;
    int in = 0, done = 0, is_header;
    FILE *f, *out = open_memstream(&buf, &len);
    if (!section || !out) return 0;
    if ((f = fopen(path, "r"))) {
        while (fgets(line, sizeof line, f)) {
            strcpy(copy, line);
            t = trim(copy);
            int was_in = in;
            is_header = header(t, section, &in);
            if (is_header && was_in && !done && key && val) {
                fprintf(out, "%s=%s\n", key, val);
                done = 1;
            }
            if (in && (!key || (!is_header && value_of(t, key)))) {
                if (key && val && !done) fprintf(out, "%s=%s\n", key, val);
                if (key) done = 1;
                continue;
            }
            fputs(line, out);
            if (line[strlen(line) - 1] != '\n') fputc('\n', out);
        }
        fclose(f);
    }
    if (!done && key && val) {
        if (!in) fprintf(out, "[%s]\n", section);
        fprintf(out, "%s=%s\n", key, val);
    }
    fclose(out);
    f = fopen(path, "w");
    done = f && fwrite(buf, 1, len, f) == len;
    if (f) fclose(f);
    free(buf);
    return done;
}
