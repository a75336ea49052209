/*
 * Stand-in for httpapi.dll, the HTTP Server API of Windows (an interface to the http.sys driver),
 * which these machines lack. It keeps the SSL certificate bindings of one process in memory,
 * keyed by the serialized end point, and answers the calls that CertificateHelpers.HttpServiceConfig
 * makes with the error codes of the real API. The build compiles it into libhttpapi.so beside the exe.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_NOT_SUPPORTED 50
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_ALREADY_EXISTS 183
#define SSL_CERT_INFO 0
#define QUERY_EXACT 0
#define AF_INET6_WINDOWS 23

typedef struct { uint16_t major, minor; } http_version;
typedef struct { unsigned char *ip_port; } ssl_key;
typedef struct {
    uint32_t hash_length;
    unsigned char *hash;
    unsigned char app_id[16];
    uint16_t *store_name;
    uint32_t check_mode, revocation_freshness, revocation_timeout;
    uint16_t *ctl_identifier, *ctl_store_name;
    uint32_t flags;
} ssl_param;
typedef struct { ssl_key key; ssl_param param; } ssl_set;
typedef struct { int32_t query_desc; ssl_key key; uint32_t token; } ssl_query;

typedef struct binding {
    unsigned char key[28];
    ssl_param param;
    struct binding *next;
} binding;

static binding *bindings;

/* A sockaddr as .NET serializes it: the family in its first two bytes, 28 bytes for IPv6, else 16. */
static size_t key_length(const unsigned char *ip_port)
{
    return (ip_port[0] | ip_port[1] << 8) == AF_INET6_WINDOWS ? 28 : 16;
}

static binding **find(const unsigned char *ip_port)
{
    binding **b = &bindings;
    while (*b && memcmp((*b)->key, ip_port, key_length(ip_port)) != 0) b = &(*b)->next;
    return b;
}

static size_t text_size(const uint16_t *text)
{
    size_t n = 0;
    if (!text) return 0;
    while (text[n]) n++;
    return (n + 1) * sizeof(uint16_t);
}

/* Copies a UTF-16 string to dest (or a new block when dest is NULL); returns the copy. */
static uint16_t *copy_text(const uint16_t *text, void *dest)
{
    size_t size = text_size(text);
    if (!size) return NULL;
    return memcpy(dest ? dest : malloc(size), text, size);
}

static void free_param(ssl_param *p)
{
    free(p->hash);
    free(p->store_name);
    free(p->ctl_identifier);
    free(p->ctl_store_name);
}

uint32_t HttpInitialize(http_version version, uint32_t flags, void *reserved)
{
    return ERROR_SUCCESS;
}

uint32_t HttpTerminate(uint32_t flags, void *reserved)
{
    return ERROR_SUCCESS;
}

uint32_t HttpSetServiceConfiguration(void *handle, int32_t config_id, ssl_set *set, uint32_t length, void *overlapped)
{
    binding *b;
    if (config_id != SSL_CERT_INFO) return ERROR_NOT_SUPPORTED;
    if (*find(set->key.ip_port)) return ERROR_ALREADY_EXISTS;
    b = calloc(1, sizeof *b);
    memcpy(b->key, set->key.ip_port, key_length(set->key.ip_port));
    b->param = set->param;
    b->param.hash = malloc(set->param.hash_length ? set->param.hash_length : 1);
    memcpy(b->param.hash, set->param.hash, set->param.hash_length);
    b->param.store_name = copy_text(set->param.store_name, NULL);
    b->param.ctl_identifier = copy_text(set->param.ctl_identifier, NULL);
    b->param.ctl_store_name = copy_text(set->param.ctl_store_name, NULL);
    b->next = bindings;
    bindings = b;
    return ERROR_SUCCESS;
}

uint32_t HttpDeleteServiceConfiguration(void *handle, int32_t config_id, ssl_set *set, uint32_t length, void *overlapped)
{
    binding **b, *gone;
    if (config_id != SSL_CERT_INFO) return ERROR_NOT_SUPPORTED;
    b = find(set->key.ip_port);
    if (!*b) return ERROR_FILE_NOT_FOUND;
    gone = *b;
    *b = gone->next;
    free_param(&gone->param);
    free(gone);
    return ERROR_SUCCESS;
}

/* The answer is an ssl_set followed by the data its pointers point at: strings, key, hash. */
uint32_t HttpQueryServiceConfiguration(void *handle, int32_t config_id, ssl_query *query, uint32_t query_length,
                                       void *output, uint32_t output_length, uint32_t *return_length, void *overlapped)
{
    binding *b;
    ssl_set *out;
    unsigned char *next;
    size_t key_size, size;
    if (config_id != SSL_CERT_INFO || query->query_desc != QUERY_EXACT) return ERROR_NOT_SUPPORTED;
    b = *find(query->key.ip_port);
    if (!b) return ERROR_FILE_NOT_FOUND;
    key_size = key_length(b->key);
    size = sizeof(ssl_set) + text_size(b->param.store_name) + text_size(b->param.ctl_identifier)
         + text_size(b->param.ctl_store_name) + key_size + b->param.hash_length;
    if (return_length) *return_length = (uint32_t)size;
    if (!output || output_length < size) return ERROR_INSUFFICIENT_BUFFER;
    out = output;
    out->param = b->param;
    next = (unsigned char *)(out + 1);
    out->param.store_name = copy_text(b->param.store_name, next);
    next += text_size(b->param.store_name);
    out->param.ctl_identifier = copy_text(b->param.ctl_identifier, next);
    next += text_size(b->param.ctl_identifier);
    out->param.ctl_store_name = copy_text(b->param.ctl_store_name, next);
    next += text_size(b->param.ctl_store_name);
    out->key.ip_port = memcpy(next, b->key, key_size);
    next += key_size;
    out->param.hash = memcpy(next, b->param.hash, b->param.hash_length);
    return ERROR_SUCCESS;
}
