/*
 * Stand-in for SecIDLibShim.dll, the token library that SecIDWrapper/SecIDLib.cs declares. It
 * is not the maker's library: it keeps its own token store and does the work that the program
 * asks of it, with its own formats (token.c).
 *
 * Settings (environment):
 *   LANVENEX_STORE     the token store file (default $HOME/.lanvenex-store), made on first use
 *   LANVENEX_DEVICEID  this device's ID (default: /etc/machine-id, else the host name)
 *
 * Store: the line "LanveNexStore 1", then "license=<0|1>" and "active=<index>", then one record
 * per token in index order (token.c). Index 0 is the demo token, named "demo", with its own
 * random seed; installed tokens take 1..8. A token's seed is protected by its token password.
 * Strings arrive as UTF-8 (NULL counts as ""); name, serial and code buffers have room for 15
 * characters and the NUL.
 */
#include "token.h"

#include <netdb.h>
#include <openssl/ssl.h>
#include <openssl/x509v3.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

#define STORE_TOKENS 9

static struct {
    int license, active, count;
    token_t tokens[STORE_TOKENS];
} store;

static const char *store_path(void)
{
    static char path[4096];
    const char *set = getenv("LANVENEX_STORE");
    const char *home = getenv("HOME");
    if (set && *set)
        return set;
    snprintf(path, sizeof path, "%s/.lanvenex-store", home ? home : "/tmp");
    return path;
}

static int store_save(void)
{
    char temporary[4200];
    FILE *f;
    int i;
    snprintf(temporary, sizeof temporary, "%s.new", store_path());
    if (!(f = fopen(temporary, "w")))
        return ERR_FILE_IO;
    fprintf(f, "LanveNexStore 1\nlicense=%d\nactive=%d\n", store.license, store.active);
    for (i = 0; i < store.count; i++)
        token_write(f, &store.tokens[i]);
    if (fclose(f) != 0 || rename(temporary, store_path()) != 0)
        return ERR_FILE_IO;
    return OK;
}

static int store_load(void)
{
    char *text = token_read_all(store_path());
    const char *next;
    int result = OK;
    memset(&store, 0, sizeof store);
    if (!text) {
        store.count = 1;
        token_new(&store.tokens[0], "demo", 8, 0, "");
        return store_save();
    }
    next = strchr(text, '\n');
    if (strncmp(text, "LanveNexStore 1\n", 16) != 0 ||
        sscanf(next + 1, "license=%d\nactive=%d\n", &store.license, &store.active) != 2 ||
        !(next = strchr(next + 1, '\n')) || !(next = strchr(next + 1, '\n'))) {
        free(text);
        return ERR_FILE_FORMAT;
    }
    next++;
    while (*next && store.count < STORE_TOKENS && result == OK) {
        next = token_read(next, &store.tokens[store.count++], &result);
        if (!next)
            break;
    }
    free(text);
    return (next && result == OK && store.count > 0) ? OK : ERR_FILE_FORMAT;
}

#define LOAD_STORE()                 \
    do {                             \
        int loaded = store_load();   \
        if (loaded != OK)            \
            return loaded;           \
    } while (0)

#define CHECK_INDEX(index)                           \
    do {                                             \
        if ((index) < 0 || (index) >= store.count)   \
            return ERR_INDEX_OUT_OF_RANGE;           \
    } while (0)

static const char *device_id(void)
{
    static char id[128];
    const char *set = getenv("LANVENEX_DEVICEID");
    FILE *f;
    if (set && *set) {
        snprintf(id, sizeof id, "%s", set);
        return id;
    }
    id[0] = 0;
    if ((f = fopen("/etc/machine-id", "r"))) {
        if (!fgets(id, sizeof id, f))
            id[0] = 0;
        fclose(f);
    }
    id[strcspn(id, "\r\n")] = 0;
    if (!id[0])
        gethostname(id, sizeof id - 1);
    return id;
}

/* Adds an imported token with its plain seed and no password; the store is loaded. */
static int store_add(token_t *t, const unsigned char *seed, int *index)
{
    int i;
    for (i = 0; i < store.count; i++)
        if (strcmp(store.tokens[i].serial, t->serial) == 0)
            return ERR_DUPLICATE_TOKEN;
    for (i = 0; i < store.count; i++)
        if (strcmp(store.tokens[i].name, t->name) == 0)
            return ERR_DUPLICATE_NICKNAME;
    if (store.count == STORE_TOKENS)
        return ERR_DB_FULL;
    t->device[0] = 0;
    token_seal(t, seed, "");
    store.tokens[store.count] = *t;
    *index = store.count++;
    return store_save();
}

int SecIDAPI_GetLicenseStatus(int *status)
{
    LOAD_STORE();
    *status = store.license;
    return OK;
}

int SecIDAPI_SetLicenseStatus(int status)
{
    LOAD_STORE();
    store.license = status;
    return store_save();
}

int SecIDAPI_GetActiveToken(int *index)
{
    LOAD_STORE();
    *index = store.active;
    return OK;
}

int SecIDAPI_SetActiveToken(int index)
{
    LOAD_STORE();
    CHECK_INDEX(index);
    store.active = index;
    return store_save();
}

int SecIDAPI_TokenGetInfo(int index, char *name, char *serial, int *flags)
{
    LOAD_STORE();
    CHECK_INDEX(index);
    strcpy(name, store.tokens[index].name);
    strcpy(serial, store.tokens[index].serial);
    *flags = store.tokens[index].pin ? 1 : 0;
    return OK;
}

int SecIDAPI_TestPassphrase(int index, const char *passphrase)
{
    unsigned char seed[TOKEN_SEED_LEN];
    LOAD_STORE();
    CHECK_INDEX(index);
    return token_unseal(&store.tokens[index], passphrase, seed) ? ERR_DECRYPT : OK;
}

int SecIDAPI_GetPasscode(int index, const char *passphrase, int offset, const char *pin,
                         char *passcode, int *secondsRemaining)
{
    unsigned char seed[TOKEN_SEED_LEN];
    time_t now = time(NULL);
    token_t *t;
    LOAD_STORE();
    CHECK_INDEX(index);
    t = &store.tokens[index];
    if (token_unseal(t, passphrase, seed))
        return ERR_DECRYPT;
    token_code(seed, t->digits, (long long)(now / 60) + offset, t->pin ? pin : NULL, passcode);
    *secondsRemaining = 59 - (int)(now % 60);
    return OK;
}

int SecIDAPI_TokenDelete(int index)
{
    LOAD_STORE();
    if (index == 0)
        return ERR_INVALID_ARGS;
    CHECK_INDEX(index);
    memmove(&store.tokens[index], &store.tokens[index + 1], (size_t)(store.count - index - 1) * sizeof(token_t));
    store.count--;
    if (store.active == index)
        store.active = 0;
    else if (store.active > index)
        store.active--;
    return store_save();
}

int SecIDAPI_TokenSetName(int index, const char *newName)
{
    int i;
    LOAD_STORE();
    CHECK_INDEX(index);
    if (!newName || !*newName || strlen(newName) > TOKEN_NAME_MAX)
        return ERR_INVALID_ARGS;
    for (i = 0; i < store.count; i++)
        if (i != index && strcmp(store.tokens[i].name, newName) == 0)
            return ERR_DUPLICATE_NICKNAME;
    strcpy(store.tokens[index].name, newName);
    return store_save();
}

int SecIDAPI_TokenSetPassphrase(int index, const char *oldPass, const char *newPass)
{
    unsigned char seed[TOKEN_SEED_LEN];
    LOAD_STORE();
    CHECK_INDEX(index);
    if (token_unseal(&store.tokens[index], oldPass, seed))
        return ERR_DECRYPT;
    token_seal(&store.tokens[index], seed, newPass);
    return store_save();
}

int SecIDAPI_GetDeviceId(char *id)
{
    snprintf(id, 255, "%s", device_id());
    return OK;
}

int SecIDAPI_TokenImport(int *index, const char *fileName, const char *password, char *nickname)
{
    char path[4096], *text, *c;
    unsigned char seed[TOKEN_SEED_LEN];
    token_t t;
    int result;
    snprintf(path, sizeof path, "%s", fileName ? fileName : "");
    for (c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    if (!(text = token_read_all(path)))
        return ERR_FILE_NOT_FOUND;
    result = token_read_file(text, &t);
    free(text);
    if (result != OK)
        return result;
    if (token_unseal(&t, password, seed))
        return ERR_DECRYPT;
    if (t.device[0] && strcmp(t.device, device_id()) != 0)
        return ERR_WRONG_DEVICE_ID;
    LOAD_STORE();
    result = store_add(&t, seed, index);
    if (result == OK && nickname)
        strcpy(nickname, t.name);
    return result;
}

int SecIDAPI_TokenImportTSF(int *index, const char *tsfRecord, const char *password)
{
    unsigned char seed[TOKEN_SEED_LEN];
    token_t t;
    int result = tsf_parse(tsfRecord, password, device_id(), &t, seed);
    if (result != OK)
        return result;
    LOAD_STORE();
    return store_add(&t, seed, index);
}

/* Sends the request to host:port, over TLS when tls is set, and gives back the whole reply, or
 * NULL with *error set: CTKIP_ERROR_CERTAUTH when the server's certificate fails verification. */
static char *http_post(const char *host, const char *port, const char *path, const char *body, int tls,
                       int *error)
{
    struct addrinfo hints, *found, *a;
    struct timeval timeout = {10, 0};
    char *reply = NULL, request[512];
    size_t length = 0;
    int got, s = -1;
    SSL_CTX *context = NULL;
    SSL *ssl = NULL;
    BIO *io, *secure;
    memset(&hints, 0, sizeof hints);
    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(host, port, &hints, &found) != 0)
        return NULL;
    for (a = found; a && s < 0; a = a->ai_next) {
        s = socket(a->ai_family, a->ai_socktype, a->ai_protocol);
        if (s >= 0) {
            setsockopt(s, SOL_SOCKET, SO_RCVTIMEO, &timeout, sizeof timeout);
            setsockopt(s, SOL_SOCKET, SO_SNDTIMEO, &timeout, sizeof timeout);
            if (connect(s, a->ai_addr, a->ai_addrlen) != 0) {
                close(s);
                s = -1;
            }
        }
    }
    freeaddrinfo(found);
    if (s < 0 || !(io = BIO_new_socket(s, BIO_CLOSE))) {
        if (s >= 0)
            close(s);
        return NULL;
    }
    if (tls) {
        /* The system's trusted certificates; the URL's host must be named in the server's. */
        if (!(context = SSL_CTX_new(TLS_client_method())) || !SSL_CTX_set_default_verify_paths(context))
            goto done;
        SSL_CTX_set_verify(context, SSL_VERIFY_PEER, NULL);
        if (!(secure = BIO_new_ssl(context, 1)))
            goto done;
        io = BIO_push(secure, io);
        BIO_get_ssl(secure, &ssl);
        if (!X509_VERIFY_PARAM_set1_ip_asc(SSL_get0_param(ssl), host) &&
            !(SSL_set1_host(ssl, host) && SSL_set_tlsext_host_name(ssl, host)))
            goto done;
        if (BIO_do_handshake(io) <= 0) {
            if (SSL_get_verify_result(ssl) != X509_V_OK)
                *error = CTKIP_ERROR_CERTAUTH;
            goto done;
        }
    }
    snprintf(request, sizeof request,
             "POST %s HTTP/1.0\r\nHost: %s\r\nContent-Type: text/plain\r\nContent-Length: %zu\r\n\r\n",
             path, host, strlen(body));
    if (BIO_puts(io, request) <= 0 || BIO_puts(io, body) < 0 || BIO_flush(io) <= 0)
        goto done;
    while ((reply = realloc(reply, length + 4097)) && (got = BIO_read(io, reply + length, 4096)) > 0 && length < 65536)
        length += (size_t)got;
    if (reply)
        reply[length] = 0;
done:
    BIO_free_all(io);
    SSL_CTX_free(context);
    return reply;
}

int SecIDAPI_TokenImportCTKIP(const char *authData, const char *provData, const char *ctkipURL, int *index)
{
    char host[256], port[16], *reply, *body, *colon;
    const char *start, *path;
    unsigned char seed[TOKEN_SEED_LEN];
    size_t length;
    token_t t;
    int result = CTKIP_ERROR, tls;
    if (!ctkipURL)
        return CTKIP_ERROR;
    tls = strncasecmp(ctkipURL, "https://", 8) == 0;
    if (!tls && strncasecmp(ctkipURL, "http://", 7) != 0)
        return CTKIP_ERROR;
    start = ctkipURL + 7 + tls;
    path = strchr(start, '/');
    length = path ? (size_t)(path - start) : strlen(start);
    if (length == 0 || length >= sizeof host)
        return CTKIP_ERROR;
    memcpy(host, start, length);
    host[length] = 0;
    strcpy(port, tls ? "443" : "80");
    if ((colon = strchr(host, ':'))) {
        *colon = 0;
        snprintf(port, sizeof port, "%s", colon + 1);
    }
    body = malloc(strlen(authData ? authData : "") + strlen(provData ? provData : "") + 2);
    if (!body)
        return CTKIP_ERROR;
    sprintf(body, "%s\n%s", authData ? authData : "", provData ? provData : "");
    reply = http_post(host, port, path ? path : "/", body, tls, &result);
    free(body);
    if (!reply)
        return result;
    body = strstr(reply, "\r\n\r\n");
    result = (strncmp(reply, "HTTP/1.", 7) == 0 && strncmp(reply + 8, " 200", 4) == 0 && body)
                 ? token_read_file(body + 4, &t) : CTKIP_ERROR;
    free(reply);
    if (result != OK || token_unseal(&t, "", seed))
        return CTKIP_ERROR;
    LOAD_STORE();
    return store_add(&t, seed, index) == OK ? OK : CTKIP_ERROR;
}
