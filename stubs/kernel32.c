/* Stand-in for kernel32.dll's INI calls, GetPrivateProfileStringA and WritePrivateProfileStringA,
   which MainForm and the dialog stand-in make. It reads and writes real INI files. A bare file
   name lives in the folder that the WINDIR environment variable names, or else in the current
   folder. This is not the system's code; see README.md. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static void ini_path(const char *file, char *path, size_t size)
{
	const char *dir = getenv("WINDIR");
	if (strchr(file, '/') || !dir)
		snprintf(path, size, "%s", file);
	else
		snprintf(path, size, "%s/%s", dir, file);
}

/* The whole file, or an empty text when there is none */
static char *load(const char *path)
{
	FILE *f = fopen(path, "rb");
	char *text;
	long n = 0;
	if (f && fseek(f, 0, SEEK_END) == 0)
		n = ftell(f);
	text = calloc(n + 1, 1);
	if (f)
	{
		rewind(f);
		n = fread(text, 1, n, f);
		fclose(f);
	}
	return text;
}

static const char *line_end(const char *line)
{
	const char *end = strchr(line, '\n');
	return end ? end : line + strlen(line);
}

/* Whether s[0..n), spaces around it trimmed, reads name, ignoring case */
static int same(const char *s, size_t n, const char *name)
{
	while (n && isspace((unsigned char)*s))
		s++, n--;
	while (n && isspace((unsigned char)s[n - 1]))
		n--;
	return n == strlen(name) && !strncasecmp(s, name, n);
}

/* Sets *found to the line of key in section (NULL when it is missing) and *insert to where a new
   key of the section goes (NULL when the section is missing) */
static void find(const char *text, const char *section, const char *key, const char **found, const char **insert)
{
	const char *line, *end, *s, *close, *eq;
	int in = 0;
	*found = *insert = NULL;
	for (line = text; *line; line = *end ? end + 1 : end)
	{
		end = line_end(line);
		for (s = line; s < end && isspace((unsigned char)*s); s++)
			;
		if (s < end && *s == '[')
		{
			close = memchr(s, ']', end - s);
			in = close && same(s + 1, close - s - 1, section);
			if (in)
				*insert = *end ? end + 1 : end;
		}
		else if (in && s < end)
		{
			eq = memchr(line, '=', end - line);
			if (eq && same(line, eq - line, key))
			{
				*found = line;
				return;
			}
			*insert = *end ? end + 1 : end;
		}
	}
}

int GetPrivateProfileStringA(const char *app, const char *key, const char *def, char *out, int size, const char *file)
{
	char path[4096];
	char *text;
	const char *found, *insert, *value = def ? def : "";
	size_t n;
	ini_path(file, path, sizeof path);
	text = load(path);
	find(text, app, key, &found, &insert);
	if (found)
	{
		for (value = strchr(found, '=') + 1; *value == ' ' || *value == '\t'; value++)
			;
		for (n = line_end(value) - value; n && isspace((unsigned char)value[n - 1]); n--)
			;
	}
	else
		n = strlen(value);
	if (size <= 0)
		n = 0;
	else
	{
		if (n > (size_t)size - 1)
			n = size - 1;
		memcpy(out, value, n);
		out[n] = 0;
	}
	free(text);
	return (int)n;
}

int WritePrivateProfileStringA(const char *app, const char *key, const char *value, const char *file)
{
	char path[4096];
	char *text;
	const char *found, *insert, *rest;
	FILE *f;
	ini_path(file, path, sizeof path);
	text = load(path);
	find(text, app, key, &found, &insert);
	if (!(f = fopen(path, "wb")))
	{
		free(text);
		return 0;
	}
	/* The text before the key's place, the key, then the text after it */
	rest = found ? found : insert ? insert : text + strlen(text);
	fwrite(text, 1, rest - text, f);
	if (rest > text && rest[-1] != '\n')
		fputc('\n', f);
	if (!found && !insert)
		fprintf(f, "[%s]\n", app);
	fprintf(f, "%s=%s\n", key, value);
	if (found)
		rest = *line_end(found) ? line_end(found) + 1 : line_end(found);
	fputs(rest, f);
	free(text);
	return fclose(f) == 0;
}
