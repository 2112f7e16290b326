/*
 * Token records of the LanveNex token library stand-in (stubs/SecIDLibShim), shared by the
 * library (secidlib.c) and the token issuing stand-in (issue.c). The formats are described in
 * token.c.
 */
#ifndef TOKEN_H
#define TOKEN_H

#include <stdio.h>

#define TOKEN_NAME_MAX 15
#define TOKEN_SEED_LEN 16
#define TSF_DIGITS 81

/* Return codes, as SecIDWrapper/SecIDLib.cs names them. */
#define OK 0
#define ERR_INVALID_ARGS 2
#define ERR_FILE_NOT_FOUND 4
#define ERR_FILE_FORMAT 5
#define ERR_FILE_IO 6
#define ERR_INDEX_OUT_OF_RANGE 7
#define ERR_DECRYPT 9
#define ERR_DB_FULL 10
#define ERR_WRONG_DEVICE_ID 11
#define ERR_DUPLICATE_TOKEN 12
#define ERR_DUPLICATE_NICKNAME 13
#define ERR_UNSUPPORTED 14
#define PARSETSF_ERR -1
#define PARSETSF_ERR_PASSPHRASE_REQUIRED -2
#define PARSETSF_ERR_TYPO -5
#define PARSETSF_ERR_DEVID -7
#define PARSETSF_ERR_DECRYPT -9
#define CTKIP_ERROR 1
#define CTKIP_ERROR_CERTAUTH 2

typedef struct {
    char name[TOKEN_NAME_MAX + 1];
    char serial[13];
    int digits;               /* 6 or 8 */
    int pin;                  /* 1 when the code needs a PIN */
    char device[128];         /* device ID the token is bound to; "" for none */
    char salt[33];            /* "" when the seed is not protected by a password */
    unsigned long check;      /* password check of a protected seed */
    unsigned char seed[TOKEN_SEED_LEN]; /* encrypted under the password when salt is set */
} token_t;

void token_random(unsigned char *out, int length);
void token_new(token_t *t, const char *name, int digits, int pin, const char *device);
void token_seal(token_t *t, const unsigned char *seed, const char *password);
int token_unseal(const token_t *t, const char *password, unsigned char *seed);
void token_code(const unsigned char *seed, int digits, long long step, const char *pin, char *out);
void token_write(FILE *f, const token_t *t);
const char *token_read(const char *text, token_t *t, int *result);
int token_read_file(const char *text, token_t *t);
void token_write_file(FILE *f, const token_t *t);
void tsf_make(const token_t *t, const unsigned char *seed, const char *password, char *out);
int tsf_parse(const char *record, const char *password, const char *device, token_t *t,
              unsigned char *seed);

char *token_read_all(const char *path);

#endif
