/* Stand-in for the Windows kernel32 calls the project makes (loaded through a dllmap in the
 * programs' config): GenerateConsoleCtrlEvent, and GetPrivateProfileString /
 * WritePrivateProfileString doing real INI reading and writing. A path is read as Windows
 * reads it, with backslashes as folder separators. */
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define CTRL_C_EVENT 0

/* Group 0 is every process of the caller's console group, the caller included. */
int GenerateConsoleCtrlEvent(int ctrl_event, int group)
{
    return kill(group == 0 ? 0 : -group, ctrl_event == CTRL_C_EVENT ? SIGINT : SIGQUIT) == 0;
}

static char *unix_path(const char *path)
{
    char *p = strdup(path);
    for (char *c = p; *c; c++)
        if (*c == '\\') *c = '/';
    return p;
}

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *buf = malloc(n + 1);
    buf[fread(buf, 1, n, f)] = 0;
    fclose(f);
    return buf;
}

static void trim(const char **b, const char **e)
{
    while (*b < *e && (**b == ' ' || **b == '\t')) (*b)++;
    while (*e > *b && ((*e)[-1] == ' ' || (*e)[-1] == '\t' || (*e)[-1] == '\r')) (*e)--;
}

static int same(const char *b, const char *e, const char *name)
{
    return (size_t)(e - b) == strlen(name) && strncasecmp(b, name, e - b) == 0;
}

/* Finds key in section: sets line_b..line_e to the key's line, val_b..val_e to its value,
 * and *sec_end to where the section ends (the end of the text if it is missing, NULL then). */
static int find_key(const char *text, const char *section, const char *key, const char **line_b, const char **line_e,
                    const char **val_b, const char **val_e, const char **sec_end)
{
    int in = 0;
    *sec_end = NULL;
    for (const char *p = text; *p;) {
        const char *e = strchr(p, '\n');
        const char *next = e ? e + 1 : p + strlen(p);
        if (!e) e = next;
        const char *b = p, *t = e;
        trim(&b, &t);
        if (b < t && *b == '[') {
            if (in) { *sec_end = p; return 0; }
            const char *c = memchr(b, ']', t - b);
            if (c) { const char *nb = b + 1, *ne = c; trim(&nb, &ne); in = same(nb, ne, section); }
            if (in) *sec_end = next;
        } else if (in && b < t && *b != ';') {
            const char *eq = memchr(b, '=', t - b);
            if (eq) {
                const char *kb = b, *ke = eq;
                trim(&kb, &ke);
                if (same(kb, ke, key)) {
                    *line_b = p; *line_e = next; *val_b = eq + 1; *val_e = t;
                    trim(val_b, val_e);
                    return 1;
                }
            }
            *sec_end = next;
        } else if (in) {
            *sec_end = next;
        }
        p = next;
    }
    return 0;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *path)
{
    char *p = unix_path(path);
    char *text = read_file(p);
    const char *lb, *le, *vb, *ve, *se;
    const char *src = def ? def : "";
    size_t n = strlen(src);
    free(p);
    if (text && find_key(text, section, key, &lb, &le, &vb, &ve, &se)) {
        src = vb;
        n = ve - vb;
    }
    if (size <= 0) { free(text); return 0; }
    if (n > (size_t)size - 1) n = size - 1;
    memcpy(ret, src, n);
    ret[n] = 0;
    free(text);
    return (int)n;
}

int64_t WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
    char *p = unix_path(path);
    char *text = read_file(p);
    const char *lb, *le, *vb, *ve, *se;
    if (!text) text = strdup("");
    FILE *f = fopen(p, "wb");
    free(p);
    if (!f) { free(text); return 0; }
    if (find_key(text, section, key, &lb, &le, &vb, &ve, &se)) {
        fwrite(text, 1, lb - text, f);
        if (val) fprintf(f, "%s=%s\n", key, val);
        fputs(le, f);
    } else if (se) {
        fwrite(text, 1, se - text, f);
        if (se > text && se[-1] != '\n') fputc('\n', f);
        if (val) fprintf(f, "%s=%s\n", key, val);
        fputs(se, f);
    } else {
        fputs(text, f);
        if (*text && text[strlen(text) - 1] != '\n') fputc('\n', f);
        if (val) fprintf(f, "[%s]\n%s=%s\n", section, key, val);
    }
    fclose(f);
    free(text);
    return 1;
}
