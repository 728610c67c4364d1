/*
 * Stand-in for the two ini-file calls of Windows' kernel32 that the programs import
 * ([DllImport("kernel32")]): GetPrivateProfileString and WritePrivateProfileString.
 * Built by gcc into libkernel32.so beside each exe, where Mono finds it.
 * Reads and writes real ini files: [section] lines, key=value lines, names compared
 * without case, blanks around names and values trimmed, a default for what is missing.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define LINE_MAX_LEN 4096

static char *trim(char *s)
{
	char *end;
	while (*s && isspace((unsigned char)*s))
		s++;
	end = s + strlen(s);
	while (end > s && isspace((unsigned char)end[-1]))
		*--end = '\0';
	return s;
}

/* Returns the section name when the line is "[name]", else NULL. */
static char *section_of(char *line)
{
	char *s = trim(line), *close;
	if (*s != '[' || (close = strchr(s, ']')) == NULL)
		return NULL;
	*close = '\0';
	return trim(s + 1);
}

/* Splits "key=value"; returns the key and sets *value, else NULL. */
static char *key_of(char *line, char **value)
{
	char *eq = strchr(line, '=');
	if (eq == NULL)
		return NULL;
	*eq = '\0';
	*value = trim(eq + 1);
	return trim(line);
}

static int copy_out(const char *text, char *out, int size)
{
	int n;
	if (out == NULL || size <= 0)
		return 0;
	n = (int)strlen(text);
	if (n > size - 1)
		n = size - 1;
	memcpy(out, text, n);
	out[n] = '\0';
	return n;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
	char *out, int size, const char *path)
{
	char line[LINE_MAX_LEN], *name, *value;
	int in_section = 0;
	FILE *f = (section && key && path) ? fopen(path, "r") : NULL;
	if (f != NULL) {
		while (fgets(line, sizeof line, f)) {
			if ((name = section_of(line)) != NULL) {
				in_section = strcasecmp(name, section) == 0;
				continue;
			}
			if (in_section && (name = key_of(line, &value)) != NULL && strcasecmp(name, key) == 0) {
				fclose(f);
				return copy_out(value, out, size);
			}
		}
		fclose(f);
	}
	return copy_out(def ? def : "", out, size);
}

/* Writes key=val into [section]: replaces the key's line, or adds it (and the section). */
long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
	char line[LINE_MAX_LEN], copy[LINE_MAX_LEN], *name, *value, *text = NULL;
	size_t len = 0;
	int in_section = 0, found_section = 0, written = 0;
	FILE *f;
	if (section == NULL || key == NULL || val == NULL || path == NULL)
		return 0;
	if ((f = fopen(path, "r")) != NULL) {
		FILE *mem = open_memstream(&text, &len);
		while (fgets(line, sizeof line, f)) {
			strcpy(copy, line);
			if ((name = section_of(copy)) != NULL) {
				if (in_section && !written) {
					fprintf(mem, "%s=%s\n", key, val);
					written = 1;
				}
				in_section = strcasecmp(name, section) == 0;
				found_section |= in_section;
			} else if (in_section && (name = key_of(copy, &value)) != NULL && strcasecmp(name, key) == 0) {
				if (!written)
					fprintf(mem, "%s=%s\n", key, val);
				written = 1;
				continue;
			}
			fputs(line, mem);
			if (line[strlen(line) - 1] != '\n')
				fputc('\n', mem);
		}
		fclose(f);
		fclose(mem);
	}
	if ((f = fopen(path, "w")) == NULL) {
		free(text);
		return 0;
	}
	if (text)
		fputs(text, f);
	if (!written) {
		if (!found_section)
			fprintf(f, "[%s]\n", section);
		fprintf(f, "%s=%s\n", key, val);
	}
	fclose(f);
	free(text);
	return 1;
}
