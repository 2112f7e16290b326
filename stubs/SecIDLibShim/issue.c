/*
 * Token issuing stand-in: makes what a token administrator's server would issue to a LanveNex
 * user, with the token library stand-in's own record code (token.c). It is not the maker's
 * server.
 *
 *   lanvenex-issue file -o FILE -n NAME [-p PASSWORD] [-P] [-d DEVICEID] [-6]
 *       a token file with a new serial and seed: -p protects the file, -P makes a PIN token,
 *       -d binds it to a device ID, -6 gives 6-digit codes (default 8)
 *   lanvenex-issue numeric FILE [-k FILEPASSWORD] [-p PASSWORD]
 *       prints the numeric string of the token in FILE, protected by -p when given
 *   lanvenex-issue serve PORT CODE...
 *       provisioning server on 127.0.0.1:PORT until stopped: a POST whose body starts with one
 *       of the activation codes, then a line break, is answered once with a new token file
 *       (named "Web" and the last digits of its serial); any other code gets 403
 */
#include "token.h"

#include <arpa/inet.h>
#include <netinet/in.h>
#include <signal.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

static int usage(void)
{
    fprintf(stderr, "usage: lanvenex-issue file -o FILE -n NAME [-p PASSWORD] [-P] [-d DEVICEID] [-6]\n"
                    "       lanvenex-issue numeric FILE [-k FILEPASSWORD] [-p PASSWORD]\n"
                    "       lanvenex-issue serve PORT CODE...\n");
    return 2;
}

static int issue_file(int argc, char **argv)
{
    const char *out = NULL, *name = NULL, *password = "", *device = "";
    int digits = 8, pin = 0, option;
    unsigned char seed[TOKEN_SEED_LEN];
    token_t t;
    FILE *f;
    while ((option = getopt(argc, argv, "o:n:p:Pd:6")) != -1) {
        switch (option) {
        case 'o': out = optarg; break;
        case 'n': name = optarg; break;
        case 'p': password = optarg; break;
        case 'P': pin = 1; break;
        case 'd': device = optarg; break;
        case '6': digits = 6; break;
        default: return usage();
        }
    }
    if (!out || !name || !*name || strlen(name) > TOKEN_NAME_MAX)
        return usage();
    token_new(&t, name, digits, pin, device);
    memcpy(seed, t.seed, sizeof seed);
    token_seal(&t, seed, password);
    if (!(f = fopen(out, "w"))) {
        perror(out);
        return 1;
    }
    token_write_file(f, &t);
    fclose(f);
    printf("%s serial %s\n", out, t.serial);
    return 0;
}

static int numeric(int argc, char **argv)
{
    const char *filePassword = "", *password = "";
    char *text, record[2 * TSF_DIGITS];
    unsigned char seed[TOKEN_SEED_LEN];
    token_t t;
    int option;
    while ((option = getopt(argc, argv, "k:p:")) != -1) {
        if (option == 'k')
            filePassword = optarg;
        else if (option == 'p')
            password = optarg;
        else
            return usage();
    }
    if (optind != argc - 1)
        return usage();
    if (!(text = token_read_all(argv[optind])) || token_read_file(text, &t) != OK) {
        fprintf(stderr, "%s: not a token file\n", argv[optind]);
        return 1;
    }
    free(text);
    if (token_unseal(&t, filePassword, seed)) {
        fprintf(stderr, "%s: wrong file password\n", argv[optind]);
        return 1;
    }
    tsf_make(&t, seed, password, record);
    puts(record);
    return 0;
}

static void answer(int client, char **codes, int count, char *used)
{
    char request[8192], *body, *reply = NULL;
    size_t length = 0, replyLength = 0;
    ssize_t got;
    int i;
    while (length < sizeof request - 1 && (got = read(client, request + length, sizeof request - 1 - length)) > 0) {
        length += (size_t)got;
        request[length] = 0;
        if ((body = strstr(request, "\r\n\r\n")) && strstr(body + 4, "\n"))
            break;
    }
    request[length] = 0;
    body = strstr(request, "\r\n\r\n");
    for (i = 0; body && i < count; i++) {
        size_t codeLength = strlen(codes[i]);
        if (!used[i] && strncmp(body + 4, codes[i], codeLength) == 0 && body[4 + codeLength] == '\n')
            break;
    }
    if (body && i < count) {
        token_t t;
        FILE *f = open_memstream(&reply, &replyLength);
        used[i] = 1;
        token_new(&t, "Web", 8, 0, "");
        snprintf(t.name, sizeof t.name, "Web%.4s", t.serial + 8);
        token_write_file(f, &t);
        fclose(f);
        dprintf(client, "HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: %zu\r\n\r\n%s",
                replyLength, reply);
        fprintf(stderr, "lanvenex-issue: code %s redeemed for %s (serial %s)\n", codes[i], t.name, t.serial);
        free(reply);
    } else {
        dprintf(client, "HTTP/1.0 403 Forbidden\r\nContent-Length: 0\r\n\r\n");
        fprintf(stderr, "lanvenex-issue: refused an unknown or used activation code\n");
    }
}

static int serve(int argc, char **argv)
{
    struct sockaddr_in address;
    char *used;
    int s, yes = 1;
    if (argc < 3)
        return usage();
    used = calloc((size_t)argc, 1);
    memset(&address, 0, sizeof address);
    address.sin_family = AF_INET;
    address.sin_port = htons((unsigned short)atoi(argv[1]));
    address.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    s = socket(AF_INET, SOCK_STREAM, 0);
    setsockopt(s, SOL_SOCKET, SO_REUSEADDR, &yes, sizeof yes);
    if (!used || bind(s, (struct sockaddr *)&address, sizeof address) != 0 || listen(s, 8) != 0) {
        perror("lanvenex-issue serve");
        return 1;
    }
    signal(SIGPIPE, SIG_IGN);
    fprintf(stderr, "lanvenex-issue: serving on http://127.0.0.1:%s/\n", argv[1]);
    for (;;) {
        int client = accept(s, NULL, NULL);
        if (client < 0)
            continue;
        answer(client, argv + 2, argc - 2, used);
        close(client);
    }
}

int main(int argc, char **argv)
{
    if (argc < 2)
        return usage();
    if (strcmp(argv[1], "file") == 0)
        return issue_file(argc - 1, argv + 1);
    if (strcmp(argv[1], "numeric") == 0)
        return numeric(argc - 1, argv + 1);
    if (strcmp(argv[1], "serve") == 0)
        return serve(argc - 1, argv + 1);
    return usage();
}
