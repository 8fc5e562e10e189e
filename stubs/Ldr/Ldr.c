/*
 * Stand-in for the native plugin loader "Ldr.dll" and its messenger parsers. It serves two
 * parsers that read the plain chat-log format of the README: "Miranda" (a base is one file) and
 * "Skype" (a base is a folder; every file in it whose first line is "#CHATLOG Skype" is read).
 * Strings cross as UTF-16; callbacks run on the thread that called Parse. Memory handed back
 * stays valid until the next call. Built as libLdr.so (and libldr.so).
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct { uint8_t iid[16]; void *data; } Invokees;
typedef struct { uint8_t getChatBaseType[16], initialize[16], getProgressMax[16], getColumns[16], parse[16]; } ParserMarshal;
typedef struct {
	int32_t uin, nickName, email, firstName, lastName, age, gender, messages, text, richText,
		utf8Text, time, contactExport, messageExport, folderFlag;
	uint16_t fileExtension[8];
} ColumnsMarshal;
typedef struct { int32_t nDataSense; void *pData; } UniDataStruc;

typedef void (*ProgressFn)(int32_t max, int32_t curr, const uint16_t *desc);
typedef void (*ContactFn)(const uint16_t *uin, const uint16_t *nick, const uint16_t *password,
	const uint16_t *first, const uint16_t *last, const uint16_t *email, int32_t age, uint8_t gender,
	const uint16_t *allUin, const uint16_t *allNick);
typedef void (*MessageFn)(const uint16_t *uin, int8_t sent, int32_t time, const uint16_t *text,
	const uint16_t *rich, const uint16_t *utf8, const uint16_t *sender);
typedef void (*UniversalFn)(int32_t dataType, void *reserved, UniDataStruc **arr, int32_t count);

enum { JOURNAL = 1, PICTURE = 3 };
enum { DS_J_TIME, DS_J_CAPTION, DS_J_DESCRIPTION };
enum { DS_P_TIME, DS_P_INCOMING, DS_P_SENDER, DS_P_RECIPIENT, DS_P_FILENAME, DS_P_DESCRIPTION, DS_P_DATA, DS_P_SIZE };
enum { F_TYPE, F_INITIALIZE, F_PROGRESS_MAX, F_COLUMNS, F_PARSE, F_COUNT };

static ProgressFn progress_cb;
static ContactFn user_cb, contact_cb;
static MessageFn message_cb;
static UniversalFn universal_cb;

static const char *parser_names[2] = { "Miranda", "Skype" };
static char base_paths[2][4096];
static int record_counts[2];

static Invokees out_records[2];
static ParserMarshal parser_ids[2];
static uint16_t type_text[64];
static ColumnsMarshal columns;

static void make_id(uint8_t *id, int parser, int function)
{
	memset(id, 0, 16);
	id[0] = 'L'; id[1] = 'd'; id[2] = 'r';
	id[3] = (uint8_t)(parser + 1);
	id[4] = (uint8_t)(function + 1);
}

/* UTF-8 to a malloc'd, zero-terminated UTF-16 string */
static uint16_t *utf16(const char *s)
{
	size_t n = strlen(s);
	uint16_t *w = malloc((n + 1) * sizeof(uint16_t)), *o = w;
	const unsigned char *p = (const unsigned char *)s;
	while (*p) {
		uint32_t c = *p++;
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (more) c &= 0x3F >> more;
		while (more-- && (*p & 0xC0) == 0x80) c = (c << 6) | (*p++ & 0x3F);
		if (c >= 0x10000) {
			c -= 0x10000;
			*o++ = (uint16_t)(0xD800 + (c >> 10));
			*o++ = (uint16_t)(0xDC00 + (c & 0x3FF));
		} else
			*o++ = (uint16_t)c;
	}
	*o = 0;
	return w;
}

/* zero-terminated UTF-16 to a malloc'd UTF-8 string, '\' turned into '/' */
static char *utf8_path(const uint16_t *w)
{
	size_t n = 0;
	while (w[n]) n++;
	char *s = malloc(n * 3 + 1), *o = s;
	for (size_t i = 0; i < n; i++) {
		uint32_t c = w[i];
		if (c >= 0xD800 && c < 0xDC00 && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
		if (c == '\\') c = '/';
		if (c < 0x80) *o++ = (char)c;
		else if (c < 0x800) { *o++ = (char)(0xC0 | c >> 6); *o++ = (char)(0x80 | (c & 0x3F)); }
		else if (c < 0x10000) { *o++ = (char)(0xE0 | c >> 12); *o++ = (char)(0x80 | (c >> 6 & 0x3F)); *o++ = (char)(0x80 | (c & 0x3F)); }
		else { *o++ = (char)(0xF0 | c >> 18); *o++ = (char)(0x80 | (c >> 12 & 0x3F)); *o++ = (char)(0x80 | (c >> 6 & 0x3F)); *o++ = (char)(0x80 | (c & 0x3F)); }
	}
	*o = 0;
	return s;
}

/* turns the escapes \n, \t and \\ of a text field into their characters, in place */
static void unescape(char *s)
{
	char *o = s;
	for (; *s; s++) {
		if (*s == '\\' && (s[1] == 'n' || s[1] == 't' || s[1] == '\\')) {
			s++;
			*o++ = *s == 'n' ? '\n' : *s == 't' ? '\t' : '\\';
		} else
			*o++ = *s;
	}
	*o = 0;
}

static char *read_file(const char *path, long *size)
{
	FILE *f = fopen(path, "rb");
	if (!f) return NULL;
	fseek(f, 0, SEEK_END);
	long n = ftell(f);
	fseek(f, 0, SEEK_SET);
	char *buf = malloc(n + 1);
	if (fread(buf, 1, n, f) != (size_t)n) { free(buf); fclose(f); return NULL; }
	buf[n] = 0;
	fclose(f);
	if (size) *size = n;
	return buf;
}

/* a log's lines, split in place; returns the count, 0 when the first line is not "#CHATLOG type" */
static int log_lines(char *text, const char *type, char ***lines)
{
	int cap = 64, n = 0;
	char **v = malloc(cap * sizeof(char *));
	char *p = text;
	while (*p) {
		char *e = strchr(p, '\n');
		if (e) *e = 0;
		size_t len = strlen(p);
		if (len && p[len - 1] == '\r') p[len - 1] = 0;
		if (n == cap) v = realloc(v, (cap *= 2) * sizeof(char *));
		v[n++] = p;
		if (!e) break;
		p = e + 1;
	}
	char head[128];
	snprintf(head, sizeof head, "#CHATLOG %s", type);
	if (n == 0 || strcmp(v[0], head) != 0) { free(v); return 0; }
	*lines = v;
	return n;
}

/* splits a line on TAB; returns the field count */
static int fields(char *line, char **f, int max)
{
	int n = 0;
	f[n++] = line;
	for (char *p = line; *p && n < max; p++)
		if (*p == '\t') { *p = 0; f[n++] = p + 1; }
	return n;
}

static int record_fields(const char *kind)
{
	if (!strcmp(kind, "owner") || !strcmp(kind, "contact")) return 8;
	if (!strcmp(kind, "message")) return 5;
	if (!strcmp(kind, "journal")) return 4;
	if (!strcmp(kind, "picture")) return 7;
	return 0;
}

/* the log files of a base: the file itself, or the matching files of a folder */
static int base_files(int parser, char ***files)
{
	int n = 0;
	char **v = NULL;
	const char *path = base_paths[parser];
	struct stat st;
	if (stat(path, &st) != 0) return 0;
	if (parser == 0) {
		if (!S_ISREG(st.st_mode)) return 0;
		v = malloc(sizeof(char *));
		v[n++] = strdup(path);
	} else {
		if (!S_ISDIR(st.st_mode)) return 0;
		struct dirent **list;
		int count = scandir(path, &list, NULL, alphasort);
		for (int i = 0; i < count; i++) {
			char full[8192];
			snprintf(full, sizeof full, "%s/%s", path, list[i]->d_name);
			if (stat(full, &st) == 0 && S_ISREG(st.st_mode)) {
				v = realloc(v, (n + 1) * sizeof(char *));
				v[n++] = strdup(full);
			}
			free(list[i]);
		}
		if (count > 0) free(list);
	}
	*files = v;
	return n;
}

/* reads every record of the base; with parse set, makes the callbacks, else only counts */
static int walk(int parser, int parse)
{
	char **files = NULL;
	int nfiles = base_files(parser, &files), records = 0, done = 0, owner_seen = 0;
	char owner[256] = "";
	for (int pass = 0; pass < (parse ? 2 : 1); pass++) {
		for (int fi = 0; fi < nfiles; fi++) {
			char *text = read_file(files[fi], NULL), **lines = NULL;
			if (!text) continue;
			int n = log_lines(text, parser_names[parser], &lines);
			char dir[4096];
			snprintf(dir, sizeof dir, "%s", files[fi]);
			char *slash = strrchr(dir, '/');
			if (slash) slash[1] = 0; else dir[0] = 0;
			for (int i = 1; i < n; i++) {
				char *f[16];
				int nf = fields(lines[i], f, 16);
				int want = record_fields(f[0]);
				if (!want || nf < want) continue;
				if (pass == 0) { records++; continue; }
				for (int k = 1; k < nf; k++) unescape(f[k]);
				if (!strcmp(f[0], "owner") || !strcmp(f[0], "contact")) {
					int is_owner = f[0][0] == 'o';
					if (is_owner && owner_seen) continue;
					uint16_t *w[6];
					for (int k = 0; k < 5; k++) w[k] = utf16(f[k + 1]);
					w[5] = utf16("");
					ContactFn cb = is_owner ? user_cb : contact_cb;
					if (cb) cb(w[0], w[1], w[5], w[2], w[3], w[4], atoi(f[6]), (uint8_t)atoi(f[7]), w[0], w[1]);
					for (int k = 0; k < 6; k++) free(w[k]);
					if (is_owner) { owner_seen = 1; snprintf(owner, sizeof owner, "%s", f[1]); }
				} else if (!strcmp(f[0], "message")) {
					int sent = atoi(f[2]);
					int rtf = !strncmp(f[4], "{\\rtf", 5);
					uint16_t *uin = utf16(f[1]), *empty = utf16(""), *body = utf16(f[4]);
					uint16_t *sender = utf16(sent ? owner : f[1]);
					if (message_cb)
						message_cb(uin, (int8_t)sent, (int32_t)atol(f[3]), rtf ? empty : body, rtf ? body : empty, empty, sender);
					free(uin); free(empty); free(body); free(sender);
				} else if (!strcmp(f[0], "journal")) {
					int32_t time = (int32_t)atol(f[1]);
					uint16_t *caption = utf16(f[2]), *description = utf16(f[3]);
					UniDataStruc rec[3] = { { DS_J_TIME, &time }, { DS_J_CAPTION, caption }, { DS_J_DESCRIPTION, description } };
					UniDataStruc *arr = rec;
					if (universal_cb) universal_cb(JOURNAL, NULL, &arr, 3);
					free(caption); free(description);
				} else {
					int32_t time = (int32_t)atol(f[1]), incoming = atoi(f[2]) ? 0 : 1;
					char image[8192];
					snprintf(image, sizeof image, "%s%s", f[5][0] == '/' ? "" : dir, f[5]);
					for (char *p = image; *p; p++) if (*p == '\\') *p = '/';
					long size = 0;
					char *bytes = read_file(image, &size);
					int32_t size32 = bytes ? (int32_t)size : 0;
					const char *name = strrchr(f[5], '/') ? strrchr(f[5], '/') + 1 : f[5];
					uint16_t *sender = utf16(f[3]), *recipient = utf16(f[4]), *file = utf16(name), *description = utf16(f[6]);
					UniDataStruc rec[8] = { { DS_P_TIME, &time }, { DS_P_INCOMING, &incoming }, { DS_P_SENDER, sender },
						{ DS_P_RECIPIENT, recipient }, { DS_P_FILENAME, file }, { DS_P_DESCRIPTION, description },
						{ DS_P_DATA, bytes }, { DS_P_SIZE, &size32 } };
					UniDataStruc *arr = rec;
					if (universal_cb) universal_cb(PICTURE, NULL, &arr, bytes ? 8 : 6);
					free(sender); free(recipient); free(file); free(description); free(bytes);
				}
				done++;
				if (progress_cb) {
					uint16_t *desc = utf16(f[0]);
					progress_cb(records, done, desc);
					free(desc);
				}
			}
			if (n) free(lines);
			free(text);
		}
	}
	for (int fi = 0; fi < nfiles; fi++) free(files[fi]);
	free(files);
	return records;
}

int Initialize(const uint16_t *pluginFolder, ProgressFn *progress, ContactFn *userInfo, ContactFn *contact,
	MessageFn *message, UniversalFn *universal, Invokees **out)
{
	progress_cb = *progress;
	user_cb = *userInfo;
	contact_cb = *contact;
	message_cb = *message;
	universal_cb = *universal;
	for (int p = 0; p < 2; p++) {
		make_id(parser_ids[p].getChatBaseType, p, F_TYPE);
		make_id(parser_ids[p].initialize, p, F_INITIALIZE);
		make_id(parser_ids[p].getProgressMax, p, F_PROGRESS_MAX);
		make_id(parser_ids[p].getColumns, p, F_COLUMNS);
		make_id(parser_ids[p].parse, p, F_PARSE);
	}
	make_id(out_records[0].iid, -1, F_COUNT);
	out_records[0].data = NULL;
	*out = out_records;
	return 0;
}

int Invoke(Invokees *in, int32_t inCount, Invokees **out, int32_t *outCount)
{
	const uint8_t *id = in[0].iid;
	*outCount = 0;
	if (id[0] != 'L' || id[1] != 'd' || id[2] != 'r') return 0;
	int parser = id[3] - 1, function = id[4] - 1;
	if (parser == -1) {
		for (int p = 0; p < 2; p++) {
			memset(out_records[p].iid, 0, 16);
			out_records[p].data = &parser_ids[p];
		}
		*out = out_records;
		*outCount = 2;
		return 0;
	}
	if (parser < 0 || parser > 1) return 0;
	switch (function) {
	case F_TYPE: {
		uint16_t *w;
		char text[64];
		snprintf(text, sizeof text, "%s;", parser_names[parser]);
		w = utf16(text);
		memcpy(type_text, w, (strlen(text) + 1) * sizeof(uint16_t));
		free(w);
		out_records[0].data = type_text;
		*out = out_records;
		*outCount = 1;
		return 0;
	}
	case F_COLUMNS:
		memset(&columns, 0, sizeof columns);
		columns.uin = 80; columns.nickName = 100; columns.email = 120; columns.firstName = 100;
		columns.lastName = 100; columns.age = 40; columns.gender = 60; columns.messages = 70;
		columns.text = 300; columns.richText = 300; columns.time = 120;
		columns.contactExport = 50; columns.messageExport = 50;
		columns.folderFlag = parser;
		if (parser == 0) {
			const char *ext = "*.log";
			for (int i = 0; ext[i]; i++) columns.fileExtension[i] = (uint16_t)ext[i];
		}
		out_records[0].data = &columns;
		*out = out_records;
		*outCount = 1;
		return 0;
	case F_INITIALIZE: {
		base_paths[parser][0] = 0;
		if (inCount > 1 && in[1].data) {
			char *path = utf8_path(in[1].data);
			snprintf(base_paths[parser], sizeof base_paths[parser], "%s", path);
			free(path);
		}
		record_counts[parser] = walk(parser, 0);
		return 0;
	}
	case F_PROGRESS_MAX:
		return record_counts[parser];
	case F_PARSE:
		walk(parser, 1);
		return 0;
	}
	return 0;
}

void Deinitialize(void)
{
	progress_cb = NULL;
	user_cb = contact_cb = NULL;
	message_cb = NULL;
	universal_cb = NULL;
}
