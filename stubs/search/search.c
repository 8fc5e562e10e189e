/*
 * Stand-in for the native "search" library of the auto-search: CallBase(type, path) tells
 * whether the file at path is a chat log of that messenger type, that is whether its first line
 * is "#CHATLOG <type>". Built as libsearch.so.
 */
#include <stdio.h>
#include <string.h>

int CallBase(const char *type, const char *path)
{
	char file[4096], line[256], head[256];
	snprintf(file, sizeof file, "%s", path);
	for (char *p = file; *p; p++)
		if (*p == '\\') *p = '/';
	FILE *f = fopen(file, "rb");
	if (!f) return 0;
	int found = 0;
	if (fgets(line, sizeof line, f)) {
		line[strcspn(line, "\r\n")] = 0;
		snprintf(head, sizeof head, "#CHATLOG %s", type);
		found = strcmp(line, head) == 0;
	}
	fclose(f);
	return found;
}
