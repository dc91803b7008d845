/*
 * Stand-in for Windows' kernel32 on Linux, loaded by Mono as libkernel32.so for the DllImport
 * calls of FrameWork's INIConfig and ServiceHelper and Logging's DebugConsole. It has only the
 * called names: an INI file reader and writer (GetPrivateProfileString, WritePrivateProfileString),
 * the console calls (GetConsoleWindow, AllocConsole) and GetCurrentThreadId. Strings are the
 * ANSI char* that Mono passes.
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <sys/syscall.h>

#define LINE_MAX_LEN 4096

static char *trim(char *s)
{
    char *end;
    while (*s == ' ' || *s == '\t') s++;
    end = s + strlen(s);
    while (end > s && (end[-1] == ' ' || end[-1] == '\t' || end[-1] == '\r' || end[-1] == '\n')) *--end = '\0';
    return s;
}

/* Is line "[section]"? */
static int is_section(const char *line, const char *section)
{
    size_t n = strlen(section);
    return line[0] == '[' && strncasecmp(line + 1, section, n) == 0 && line[n + 1] == ']';
}

/* If line is "key=value" for key, gives the value. */
static char *key_value(char *line, const char *key)
{
    char *eq = strchr(line, '=');
    if (line[0] == '[' || eq == NULL) return NULL;
    *eq = '\0';
    if (strcasecmp(trim(line), key) != 0) { *eq = '='; return NULL; }
    return trim(eq + 1);
}

/* Copies the key names of [section] into ret, each ending in '\0' and the list in one more '\0'. */
static int key_names(FILE *f, const char *section, char *ret, int size)
{
    char line[LINE_MAX_LEN];
    int in_section = 0, len = 0;
    while (f != NULL && fgets(line, sizeof line, f))
    {
        char *text = trim(line), *eq = strchr(text, '=');
        if (text[0] == '[') { in_section = is_section(text, section); continue; }
        if (!in_section || eq == NULL) continue;
        *eq = '\0';
        text = trim(text);
        if (len + (int)strlen(text) + 2 > size) break;
        strcpy(ret + len, text);
        len += (int)strlen(text) + 1;
    }
    if (size > 0) ret[len] = '\0';
    return len;
}

/* Reads key's value from [section], else def; a null key gives the section's key names. */
int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *file)
{
    char line[LINE_MAX_LEN];
    const char *value = def ? def : "";
    int in_section = 0;
    FILE *f = fopen(file, "r");
    if (key == NULL)
    {
        int len = key_names(f, section, ret, size);
        if (f != NULL) fclose(f);
        return len;
    }
    if (f != NULL)
    {
        while (fgets(line, sizeof line, f))
        {
            char *text = trim(line), *found;
            if (text[0] == '[') { in_section = is_section(text, section); continue; }
            if (in_section && (found = key_value(text, key)) != NULL) { value = found; break; }
        }
    }
    snprintf(ret, size, "%s", value);
    if (f != NULL) fclose(f);
    return (int)strlen(ret);
}

/* Writes key=val under [section], making the file and the section when missing; a null val deletes the key, a null key the whole section. */
int WritePrivateProfileString(const char *section, const char *key, const char *val, const char *file)
{
    char line[LINE_MAX_LEN], copy[LINE_MAX_LEN];
    char *out = NULL;
    size_t out_len = 0;
    FILE *mem = open_memstream(&out, &out_len);
    FILE *f = fopen(file, "r");
    int in_section = 0, seen_section = 0, done = key == NULL;
    if (f != NULL)
    {
        while (fgets(line, sizeof line, f))
        {
            char *text;
            strcpy(copy, line);
            text = trim(copy);
            if (text[0] == '[')
            {
                if (in_section && !done && val != NULL) { fprintf(mem, "%s=%s\n", key, val); done = 1; }
                in_section = is_section(text, section);
                seen_section |= in_section;
            }
            else if (in_section && !done && key_value(text, key) != NULL)
            {
                if (val != NULL) fprintf(mem, "%s=%s\n", key, val);
                done = 1;
                continue;
            }
            if (key == NULL && in_section) continue;
            fputs(line, mem);
            if (line[strlen(line) - 1] != '\n') fputc('\n', mem);
        }
        fclose(f);
    }
    if (!done && val != NULL)
    {
        if (!seen_section) fprintf(mem, "[%s]\n", section);
        fprintf(mem, "%s=%s\n", key, val);
    }
    fclose(mem);
    f = fopen(file, "w");
    if (f == NULL) { free(out); return 0; }
    fwrite(out, 1, out_len, f);
    fclose(f);
    free(out);
    return 1;
}

static int console_allocated = 0;

/* The console window: there is one when stdout is a terminal or after AllocConsole. */
void *GetConsoleWindow(void)
{
    return (isatty(1) || console_allocated) ? (void *)(long)getpid() : NULL;
}

int AllocConsole(void)
{
    console_allocated = 1;
    return 1;
}

void *GetCurrentThreadId(void)
{
    return (void *)(long)syscall(SYS_gettid);
}
