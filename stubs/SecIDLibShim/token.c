/*
 * Token records of the LanveNex token library stand-in, shared by the library (secidlib.c) and
 * the token issuing stand-in (issue.c). These formats are this stand-in's own:
 *
 * Record, in token files and in the store: one "key=value" line each, then the line "end".
 *   name=<1 to 15 characters>  serial=<12 digits>  digits=<6 or 8>  pin=<0 or 1>
 *   device=<ID>                only when the token is bound to a device
 *   salt=<hex> check=<hex>     only when the seed is protected by a password
 *   seed=<32 hex digits>       the 128-bit seed, encrypted when protected
 * Token file (.sdtid): the line "LanveNexToken 1", then one record.
 * Protection: key = PBKDF2-HMAC-SHA256(password, salt, 4096 rounds, 32 bytes); the seed is
 *   encrypted with AES-256-CTR under that key (zero IV: each salt is new); check = the first
 *   4 bytes of HMAC-SHA256(key, plain seed), big-endian.
 * Numeric record: 81 digits, 16 groups of 5 and a Luhn check digit over the 80 before it:
 *   [0] version 1, [1-2] flags (1 PIN, 2 eight digits, 4 password, 8 bound to a device),
 *   [3-14] serial, [15-53] the seed as a 39-digit number (encrypted when protected),
 *   [54-59] salt, [60-63] check mod 10000, [64-67] device code (SHA-256 of the ID, mod 10000),
 *   [68-79] zeros. Its token is named after its serial.
 * Codes: TOTP as in RFC 6238, HMAC-SHA1 over the number of the 60-second step; a PIN's digits
 *   are added into the last digits of the code, each modulo 10.
 */
#include "token.h"

#include <ctype.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/evp.h>
#include <openssl/hmac.h>
#include <openssl/rand.h>
#include <openssl/sha.h>

void token_random(unsigned char *out, int length)
{
    if (RAND_bytes(out, length) != 1) {
        fprintf(stderr, "token: no random bytes\n");
        abort();
    }
}

void token_new(token_t *t, const char *name, int digits, int pin, const char *device)
{
    unsigned char r[12];
    int i;
    memset(t, 0, sizeof *t);
    snprintf(t->name, sizeof t->name, "%s", name);
    token_random(r, sizeof r);
    for (i = 0; i < 12; i++)
        t->serial[i] = (char)('0' + r[i] % 10);
    t->digits = digits;
    t->pin = pin;
    snprintf(t->device, sizeof t->device, "%s", device ? device : "");
    token_random(t->seed, TOKEN_SEED_LEN);
}

static void derive(const char *password, const char *salt, unsigned char *key)
{
    PKCS5_PBKDF2_HMAC(password, (int)strlen(password), (const unsigned char *)salt,
                      (int)strlen(salt), 4096, EVP_sha256(), 32, key);
}

static void crypt_seed(const unsigned char *key, const unsigned char *in, unsigned char *out)
{
    unsigned char iv[16] = {0};
    int length;
    EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
    EVP_EncryptInit_ex(ctx, EVP_aes_256_ctr(), NULL, key, iv);
    EVP_EncryptUpdate(ctx, out, &length, in, TOKEN_SEED_LEN);
    EVP_CIPHER_CTX_free(ctx);
}

static unsigned long check_of(const unsigned char *key, const unsigned char *seed)
{
    unsigned char mac[EVP_MAX_MD_SIZE];
    unsigned int length;
    HMAC(EVP_sha256(), key, 32, seed, TOKEN_SEED_LEN, mac, &length);
    return ((unsigned long)mac[0] << 24) | ((unsigned long)mac[1] << 16) | (mac[2] << 8) | mac[3];
}

/* Stores the seed in t, protected by the password; an empty password leaves it plain. */
void token_seal(token_t *t, const unsigned char *seed, const char *password)
{
    unsigned char key[32], r[8], plain[TOKEN_SEED_LEN];
    int i;
    memcpy(plain, seed, sizeof plain);
    t->salt[0] = 0;
    t->check = 0;
    if (!password || !*password) {
        memcpy(t->seed, plain, sizeof plain);
        return;
    }
    token_random(r, sizeof r);
    for (i = 0; i < 8; i++)
        sprintf(t->salt + 2 * i, "%02x", r[i]);
    derive(password, t->salt, key);
    t->check = check_of(key, plain);
    crypt_seed(key, plain, t->seed);
}

/* The plain seed, when the password opens it (modulus 0 compares the whole check). */
static int unseal(const token_t *t, const char *password, unsigned char *seed, unsigned long modulus)
{
    unsigned char key[32], plain[TOKEN_SEED_LEN];
    unsigned long check;
    if (!t->salt[0]) {
        memcpy(seed, t->seed, TOKEN_SEED_LEN);
        return 0;
    }
    if (!password || !*password)
        return -1;
    derive(password, t->salt, key);
    crypt_seed(key, t->seed, plain);
    check = check_of(key, plain);
    if ((modulus ? check % modulus : check) != t->check)
        return -1;
    memcpy(seed, plain, TOKEN_SEED_LEN);
    return 0;
}

int token_unseal(const token_t *t, const char *password, unsigned char *seed)
{
    return unseal(t, password, seed, 0);
}

void token_code(const unsigned char *seed, int digits, long long step, const char *pin, char *out)
{
    unsigned char message[8], mac[EVP_MAX_MD_SIZE];
    unsigned int length;
    unsigned long binary, modulus = 1;
    int i, offset, pinLength = pin ? (int)strlen(pin) : 0;
    for (i = 7; i >= 0; i--) {
        message[i] = (unsigned char)(step & 0xff);
        step >>= 8;
    }
    HMAC(EVP_sha1(), seed, TOKEN_SEED_LEN, message, sizeof message, mac, &length);
    offset = mac[19] & 0x0f;
    binary = ((unsigned long)(mac[offset] & 0x7f) << 24) | ((unsigned long)mac[offset + 1] << 16) |
             ((unsigned long)mac[offset + 2] << 8) | mac[offset + 3];
    for (i = 0; i < digits; i++)
        modulus *= 10;
    sprintf(out, "%0*lu", digits, binary % modulus);
    for (i = 0; i < pinLength && i < digits; i++) {
        char *digit = out + digits - 1 - i;
        if (isdigit((unsigned char)pin[pinLength - 1 - i]))
            *digit = (char)('0' + (*digit - '0' + pin[pinLength - 1 - i] - '0') % 10);
    }
}

void token_write(FILE *f, const token_t *t)
{
    int i;
    fprintf(f, "name=%s\nserial=%s\ndigits=%d\npin=%d\n", t->name, t->serial, t->digits, t->pin);
    if (t->device[0])
        fprintf(f, "device=%s\n", t->device);
    if (t->salt[0])
        fprintf(f, "salt=%s\ncheck=%08lx\n", t->salt, t->check);
    fprintf(f, "seed=");
    for (i = 0; i < TOKEN_SEED_LEN; i++)
        fprintf(f, "%02x", t->seed[i]);
    fprintf(f, "\nend\n");
}

static int copy_field(char *to, size_t size, const char *value, size_t minimum)
{
    size_t length = strlen(value);
    if (length < minimum || length >= size)
        return -1;
    memcpy(to, value, length + 1);
    return 0;
}

/* Reads one record; returns the text after it, or NULL (result ERR_FILE_FORMAT). */
const char *token_read(const char *text, token_t *t, int *result)
{
    char line[512], *value;
    int have = 0, i;
    memset(t, 0, sizeof *t);
    *result = ERR_FILE_FORMAT;
    while (*text) {
        const char *end = strchr(text, '\n');
        size_t length = end ? (size_t)(end - text) : strlen(text);
        if (length >= sizeof line)
            return NULL;
        memcpy(line, text, length);
        line[length] = 0;
        text += length + (end ? 1 : 0);
        if (length && line[length - 1] == '\r')
            line[length - 1] = 0;
        if (strcmp(line, "end") == 0) {
            if (have != 15)
                return NULL;
            *result = (t->digits == 6 || t->digits == 8) ? OK : ERR_UNSUPPORTED;
            return text;
        }
        if (!(value = strchr(line, '=')))
            return NULL;
        *value++ = 0;
        if (strcmp(line, "name") == 0) {
            if (copy_field(t->name, sizeof t->name, value, 1))
                return NULL;
            have |= 1;
        } else if (strcmp(line, "serial") == 0) {
            if (strlen(value) != 12 || strspn(value, "0123456789") != 12)
                return NULL;
            memcpy(t->serial, value, 13);
            have |= 2;
        } else if (strcmp(line, "digits") == 0) {
            t->digits = atoi(value);
            have |= 4;
        } else if (strcmp(line, "pin") == 0) {
            t->pin = atoi(value) != 0;
        } else if (strcmp(line, "device") == 0) {
            if (copy_field(t->device, sizeof t->device, value, 0))
                return NULL;
        } else if (strcmp(line, "salt") == 0) {
            if (copy_field(t->salt, sizeof t->salt, value, 0))
                return NULL;
        } else if (strcmp(line, "check") == 0) {
            t->check = strtoul(value, NULL, 16);
        } else if (strcmp(line, "seed") == 0) {
            if (strlen(value) != 2 * TOKEN_SEED_LEN || strspn(value, "0123456789abcdefABCDEF") != 2 * TOKEN_SEED_LEN)
                return NULL;
            for (i = 0; i < TOKEN_SEED_LEN; i++) {
                unsigned int byte;
                sscanf(value + 2 * i, "%2x", &byte);
                t->seed[i] = (unsigned char)byte;
            }
            have |= 8;
        }
    }
    return NULL;
}

int token_read_file(const char *text, token_t *t)
{
    int result;
    const char *header = "LanveNexToken ";
    if (strncmp(text, header, strlen(header)) != 0)
        return ERR_FILE_FORMAT;
    text += strlen(header);
    if (strncmp(text, "1\n", 2) != 0 && strncmp(text, "1\r\n", 3) != 0)
        return isdigit((unsigned char)*text) ? ERR_UNSUPPORTED : ERR_FILE_FORMAT;
    token_read(strchr(text, '\n') + 1, t, &result);
    return result;
}

void token_write_file(FILE *f, const token_t *t)
{
    fprintf(f, "LanveNexToken 1\n");
    token_write(f, t);
}

static void put_number(char *out, unsigned long value, int width)
{
    int i;
    for (i = width - 1; i >= 0; i--) {
        out[i] = (char)('0' + value % 10);
        value /= 10;
    }
}

static unsigned long get_number(const char *digits, int width)
{
    unsigned long value = 0;
    int i;
    for (i = 0; i < width; i++)
        value = value * 10 + (unsigned long)(digits[i] - '0');
    return value;
}

static int luhn(const char *digits, int count)
{
    int sum = 0, i, twice = 1;
    for (i = count - 1; i >= 0; i--, twice = !twice) {
        int d = digits[i] - '0';
        if (twice && (d *= 2) > 9)
            d -= 9;
        sum += d;
    }
    return (10 - sum % 10) % 10;
}

static unsigned long device_code(const char *device)
{
    unsigned char hash[SHA256_DIGEST_LENGTH];
    SHA256((const unsigned char *)device, strlen(device), hash);
    return (((unsigned long)hash[0] << 24) | ((unsigned long)hash[1] << 16) | (hash[2] << 8) | hash[3]) % 10000;
}

/* The numeric record of the token with this plain seed, in groups of five. */
void tsf_make(const token_t *t, const unsigned char *seed, const char *password, char *out)
{
    char d[TSF_DIGITS];
    token_t sealed = *t;
    unsigned __int128 value = 0;
    int i, o = 0, protect = password && *password;
    memset(d, '0', sizeof d);
    d[0] = '1';
    put_number(d + 1, (t->pin ? 1 : 0) | (t->digits == 8 ? 2 : 0) | (protect ? 4 : 0) | (t->device[0] ? 8 : 0), 2);
    memcpy(d + 3, t->serial, 12);
    if (protect) {
        unsigned char r[6], key[32];
        for (token_random(r, 6), i = 0; i < 6; i++)
            sealed.salt[i] = (char)('0' + r[i] % 10);
        sealed.salt[6] = 0;
        derive(password, sealed.salt, key);
        put_number(d + 60, check_of(key, seed) % 10000, 4);
        crypt_seed(key, seed, sealed.seed);
        memcpy(d + 54, sealed.salt, 6);
    } else {
        memcpy(sealed.seed, seed, TOKEN_SEED_LEN);
    }
    for (i = 0; i < TOKEN_SEED_LEN; i++)
        value = (value << 8) | sealed.seed[i];
    for (i = 53; i >= 15; i--, value /= 10)
        d[i] = (char)('0' + (int)(value % 10));
    if (t->device[0])
        put_number(d + 64, device_code(t->device), 4);
    d[80] = (char)('0' + luhn(d, 80));
    for (i = 0; i < TSF_DIGITS; i++) {
        if (i && i % 5 == 0)
            out[o++] = ' ';
        out[o++] = d[i];
    }
    out[o] = 0;
}

int tsf_parse(const char *record, const char *password, const char *device, token_t *t,
              unsigned char *seed)
{
    char d[TSF_DIGITS];
    unsigned __int128 value = 0, most = ~(unsigned __int128)0;
    int n = 0, i, flags;
    for (; record && *record; record++) {
        if (isspace((unsigned char)*record))
            continue;
        if (!isdigit((unsigned char)*record) || n == TSF_DIGITS)
            return PARSETSF_ERR_TYPO;
        d[n++] = *record;
    }
    if (n != TSF_DIGITS || d[80] - '0' != luhn(d, 80))
        return PARSETSF_ERR_TYPO;
    flags = (int)get_number(d + 1, 2);
    if (d[0] != '1' || flags > 15)
        return PARSETSF_ERR;
    for (i = 15; i < 54; i++) {
        if (value > (most - (unsigned)(d[i] - '0')) / 10)
            return PARSETSF_ERR;
        value = value * 10 + (unsigned)(d[i] - '0');
    }
    memset(t, 0, sizeof *t);
    for (i = TOKEN_SEED_LEN - 1; i >= 0; i--, value >>= 8)
        t->seed[i] = (unsigned char)(value & 0xff);
    memcpy(t->serial, d + 3, 12);
    memcpy(t->name, t->serial, 13);
    t->digits = (flags & 2) ? 8 : 6;
    t->pin = flags & 1;
    if (flags & 4) {
        if (!password || !*password)
            return PARSETSF_ERR_PASSPHRASE_REQUIRED;
        memcpy(t->salt, d + 54, 6);
        t->check = get_number(d + 60, 4);
        if (unseal(t, password, seed, 10000) != 0)
            return PARSETSF_ERR_DECRYPT;
        t->salt[0] = 0;
        t->check = 0;
    } else {
        memcpy(seed, t->seed, TOKEN_SEED_LEN);
    }
    if ((flags & 8) && get_number(d + 64, 4) != device_code(device))
        return PARSETSF_ERR_DEVID;
    memcpy(t->seed, seed, TOKEN_SEED_LEN);
    return OK;
}

char *token_read_all(const char *path)
{
    FILE *f = fopen(path, "rb");
    char *text;
    long size;
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    rewind(f);
    text = malloc((size_t)(size < 0 ? 0 : size) + 1);
    if (text && size >= 0 && fread(text, 1, (size_t)size, f) == (size_t)size) {
        text[size] = 0;
    } else {
        free(text);
        text = NULL;
    }
    fclose(f);
    return text;
}
