/*
 * Stand-in for the game's native plugin "nativeplugin" (NetworkUtil, DynamicScriptMng).
 *
 * The request/reply encoding of the protocol passes text through in plain form, so that the game
 * talks to a server on this machine in plain JSON:
 *   _EncodeHex          the plain text as hex (two lowercase digits per UTF-8 byte);
 *   _DecodeResponceText / _DecodeResponceTextCommonKey
 *                       a hex body back to its text, any other body as it is; the reply's
 *                       top-level fields "vp", "handling", "cipher", "cav", "time" and "dd" are
 *                       kept for _GetLast* and _GetDD. _GetError is true when the reply is not a
 *                       JSON object or its "status" is not "0";
 *   _DecodeFile         for slot 16 (the save data the game writes with _EncodeHex) the bytes as
 *                       they are;
 *   _RSAEncryptPublicKey the data as it is; _GenerateRoomKey a random key of 32 hex digits.
 * What hides the game's own resources decodes nothing: _DecodeFile for any other slot,
 * _DecodeStringFromBytes and the assembly key/IV getters answer failure (0 or less, no buffer).
 *
 * Buffers handed out through an out pointer are malloc'd and released by the caller with
 * _NativeFree; returned strings are malloc'd and freed by the .NET marshaller (free()).
 * The size arguments count characters on the C# side, not UTF-8 bytes, so strings are measured
 * with strlen here.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define SLOT_SAVEDATA 16

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int slot;
static int last_error;
static int last_vp;
static int last_handling;
static int last_cipher;
static int last_cav;
static int64_t last_time;
static char *dd;

static char *dup_n(const char *s, size_t n)
{
	char *p = (char *)malloc(n + 1);
	if (p == NULL) {
		return NULL;
	}
	memcpy(p, s, n);
	p[n] = '\0';
	return p;
}

static void *copy_out(const void *data, int size, void **out)
{
	void *p = malloc(size > 0 ? (size_t)size : 1);
	if (p != NULL && size > 0) {
		memcpy(p, data, (size_t)size);
	}
	*out = p;
	return p;
}

void _NativeFree(void *ptr)
{
	free(ptr);
}

void _InitEncryptor(void)
{
	pthread_mutex_lock(&lock);
	slot = 0;
	last_error = 0;
	last_vp = last_handling = last_cipher = last_cav = 0;
	last_time = 0;
	pthread_mutex_unlock(&lock);
}

void _SetSlot(int s)
{
	pthread_mutex_lock(&lock);
	slot = s;
	pthread_mutex_unlock(&lock);
}

/* ---------------------------------------------------------------- hex */

static int hexval(char c)
{
	if (c >= '0' && c <= '9') return c - '0';
	if (c >= 'a' && c <= 'f') return c - 'a' + 10;
	if (c >= 'A' && c <= 'F') return c - 'A' + 10;
	return -1;
}

static int is_hex(const char *s, size_t n)
{
	size_t i;
	if (n == 0 || (n % 2) != 0) {
		return 0;
	}
	for (i = 0; i < n; ++i) {
		if (hexval(s[i]) < 0) {
			return 0;
		}
	}
	return 1;
}

char *_EncodeHex(const char *plainText, int size, int useCommonKey, int s)
{
	static const char digits[] = "0123456789abcdef";
	size_t n, i;
	char *out;
	(void)size;
	(void)useCommonKey;
	(void)s;
	n = (plainText == NULL) ? 0 : strlen(plainText);
	out = (char *)malloc(n * 2 + 1);
	if (out == NULL) {
		return NULL;
	}
	for (i = 0; i < n; ++i) {
		unsigned char c = (unsigned char)plainText[i];
		out[i * 2] = digits[c >> 4];
		out[i * 2 + 1] = digits[c & 15];
	}
	out[n * 2] = '\0';
	return out;
}

/* ---------------------------------------------------------------- reply fields */

static const char *skip_ws(const char *p)
{
	while (*p == ' ' || *p == '\t' || *p == '\r' || *p == '\n') {
		++p;
	}
	return p;
}

/* p at '"'; returns the character after the closing quote, or NULL. */
static const char *skip_string(const char *p)
{
	for (++p; *p != '\0'; ++p) {
		if (*p == '\\') {
			if (p[1] == '\0') return NULL;
			++p;
		} else if (*p == '"') {
			return p + 1;
		}
	}
	return NULL;
}

/* p at the start of a value; returns the character after it, or NULL. */
static const char *skip_value(const char *p)
{
	int depth = 0;
	if (*p != '{' && *p != '[') {
		if (*p == '"') return skip_string(p);
		while (*p != '\0' && *p != ',' && *p != '}' && *p != ']' && *p != ' ' && *p != '\t' && *p != '\r' && *p != '\n') ++p;
		return p;
	}
	while (*p != '\0') {
		if (*p == '"') {
			p = skip_string(p);
			if (p == NULL) return NULL;
			continue;
		}
		if (*p == '{' || *p == '[') ++depth;
		if (*p == '}' || *p == ']') {
			if (--depth == 0) return p + 1;
		}
		++p;
	}
	return NULL;
}

/*
 * Finds a top-level field of a JSON object. Gives a malloc'd copy of its value (a string without
 * its quotes, escapes \" and \\ undone; anything else as written), or NULL if it is missing.
 * *is_object tells whether the text is a JSON object at all.
 */
static char *field(const char *json, const char *key, int *is_object)
{
	const char *p = skip_ws(json);
	size_t klen = strlen(key);
	*is_object = 0;
	if (*p != '{') return NULL;
	p = skip_ws(p + 1);
	if (*p == '}') { *is_object = 1; return NULL; }
	while (*p == '"') {
		const char *k = p + 1;
		const char *kend = skip_string(p);
		const char *v, *vend;
		int match;
		if (kend == NULL) return NULL;
		match = ((size_t)(kend - 1 - k) == klen && memcmp(k, key, klen) == 0);
		p = skip_ws(kend);
		if (*p != ':') return NULL;
		v = skip_ws(p + 1);
		vend = skip_value(v);
		if (vend == NULL) return NULL;
		if (match) {
			*is_object = 1;
			if (*v == '"') {
				char *out = (char *)malloc((size_t)(vend - v));
				size_t n = 0;
				const char *q;
				if (out == NULL) return NULL;
				for (q = v + 1; q < vend - 1; ++q) {
					if (*q == '\\' && (q[1] == '"' || q[1] == '\\' || q[1] == '/')) ++q;
					out[n++] = *q;
				}
				out[n] = '\0';
				return out;
			}
			return dup_n(v, (size_t)(vend - v));
		}
		p = skip_ws(vend);
		if (*p == ',') {
			p = skip_ws(p + 1);
			continue;
		}
		if (*p == '}') *is_object = 1;
		return NULL;
	}
	return NULL;
}

static int64_t field_num(const char *json, const char *key)
{
	int obj;
	char *v = field(json, key, &obj);
	int64_t n = 0;
	if (v != NULL) {
		n = (int64_t)strtod(v, NULL);
		free(v);
	}
	return n;
}

static char *decode_reply(const char *text)
{
	size_t n = (text == NULL) ? 0 : strlen(text);
	char *plain;
	char *status;
	char *newdd;
	int obj;

	if (is_hex(text, n)) {
		size_t i;
		plain = (char *)malloc(n / 2 + 1);
		if (plain == NULL) return NULL;
		for (i = 0; i < n / 2; ++i) {
			plain[i] = (char)(hexval(text[i * 2]) * 16 + hexval(text[i * 2 + 1]));
		}
		plain[n / 2] = '\0';
	} else {
		plain = dup_n(text == NULL ? "" : text, n);
		if (plain == NULL) return NULL;
	}

	pthread_mutex_lock(&lock);
	status = field(plain, "status", &obj);
	if (!obj) {
		/* field() answers is_object only up to the key; look at the text itself */
		const char *p = skip_ws(plain);
		obj = (*p == '{');
	}
	last_error = !obj || (status != NULL && strcmp(status, "0") != 0);
	free(status);
	last_vp = (int)field_num(plain, "vp");
	last_handling = (int)field_num(plain, "handling");
	last_cipher = (int)field_num(plain, "cipher");
	last_cav = (int)field_num(plain, "cav");
	last_time = field_num(plain, "time");
	newdd = field(plain, "dd", &obj);
	if (newdd != NULL) {
		free(dd);
		dd = newdd;
	}
	pthread_mutex_unlock(&lock);
	return plain;
}

char *_DecodeResponceTextCommonKey(const char *responceText, int size)
{
	(void)size;
	return decode_reply(responceText);
}

char *_DecodeResponceText(const char *responceText, int size)
{
	(void)size;
	return decode_reply(responceText);
}

int _GetError(void)			{ int v; pthread_mutex_lock(&lock); v = last_error; pthread_mutex_unlock(&lock); return v; }
int _GetLastVp(void)		{ int v; pthread_mutex_lock(&lock); v = last_vp; pthread_mutex_unlock(&lock); return v; }
int _GetLastHandling(void)	{ int v; pthread_mutex_lock(&lock); v = last_handling; pthread_mutex_unlock(&lock); return v; }
int _GetLastCipher(void)	{ int v; pthread_mutex_lock(&lock); v = last_cipher; pthread_mutex_unlock(&lock); return v; }
int _GetLastCav(void)		{ int v; pthread_mutex_lock(&lock); v = last_cav; pthread_mutex_unlock(&lock); return v; }
int64_t _GetLastUnixTime(void)	{ int64_t v; pthread_mutex_lock(&lock); v = last_time; pthread_mutex_unlock(&lock); return v; }

void _SetDD(const char *text, int size)
{
	(void)size;
	pthread_mutex_lock(&lock);
	free(dd);
	dd = (text == NULL) ? NULL : dup_n(text, strlen(text));
	pthread_mutex_unlock(&lock);
}

int _GetDD(char **text)
{
	int n = 0;
	*text = NULL;
	pthread_mutex_lock(&lock);
	if (dd != NULL && dd[0] != '\0') {
		n = (int)strlen(dd);
		copy_out(dd, n, (void **)text);
	}
	pthread_mutex_unlock(&lock);
	return n;
}

/* ---------------------------------------------------------------- files and keys */

int _DecodeFile(const unsigned char *data, int size, void **decodeBinaryAddr, int binary)
{
	int s;
	(void)binary;
	*decodeBinaryAddr = NULL;
	pthread_mutex_lock(&lock);
	s = slot;
	pthread_mutex_unlock(&lock);
	if (s != SLOT_SAVEDATA || data == NULL || size <= 0) {
		return -1;
	}
	copy_out(data, size, decodeBinaryAddr);
	return size;
}

int _DecodeStringFromBytes(const unsigned char *data, int size, void **ptr)
{
	(void)data;
	(void)size;
	*ptr = NULL;
	return -1;
}

int _GetAssemblyGainedIV(void **ptr)
{
	*ptr = NULL;
	return 0;
}

int _GetAssemblyGainedKey(void **ptr)
{
	*ptr = NULL;
	return 0;
}

int _RSAEncryptPublicKey(const unsigned char *data, int data_size, const unsigned char *pubkey, int pubkey_size,
	const unsigned char *exponent, int exponent_size, void **outputAddr)
{
	(void)pubkey;
	(void)pubkey_size;
	(void)exponent;
	(void)exponent_size;
	*outputAddr = NULL;
	if (data == NULL || data_size <= 0) {
		return 0;
	}
	copy_out(data, data_size, outputAddr);
	return data_size;
}

int _GenerateRoomKey(void **outputAddr)
{
	static const char digits[] = "0123456789abcdef";
	unsigned char raw[16];
	char key[32];
	int i;
	FILE *f = fopen("/dev/urandom", "rb");
	if (f == NULL || fread(raw, 1, sizeof(raw), f) != sizeof(raw)) {
		unsigned int seed = (unsigned int)time(NULL) ^ (unsigned int)(uintptr_t)&raw;
		for (i = 0; i < 16; ++i) raw[i] = (unsigned char)rand_r(&seed);
	}
	if (f != NULL) fclose(f);
	for (i = 0; i < 16; ++i) {
		key[i * 2] = digits[raw[i] >> 4];
		key[i * 2 + 1] = digits[raw[i] & 15];
	}
	copy_out(key, 32, outputAddr);
	return 32;
}
