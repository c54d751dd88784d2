/*
 * Stand-in for the native SSH tunnel library (lib\dordavel_api\dordavel_api64.dll) that
 * SshChecker imports. That library holds an SSH client and redirects the machine's TCP traffic
 * into it; it is not in the repository and can't be had. This stand-in only lets SshChecker's
 * code run: it keeps what it is given (server, identity files, forward rules, callbacks), reports
 * start and stop through the status callback, and turns sockaddrs into text. It connects nowhere,
 * redirects no traffic and never calls the log callback.
 * The struct layouts follow SshChecker's [StructLayout] types.
 * Build: gcc -shared -fPIC -o libdordavel_api64.so dordavel_api.c
 */
#include <arpa/inet.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122

#define SSH_STATUS_STOPPED 1
#define SSH_STATUS_RUNNING 2
#define SSH_ERROR_NO_ERROR 1
#define SSH_ERROR_EMPTY_SERVER_INFO 2

#define PROCESS_STATUS_RUNNING 2

#define MAX_IDENTITY_FILE_COUNT 100
#define MAX_FORWARD_COUNT 64

typedef struct { uint8_t bytes[128]; } sock_addr;

typedef struct {
    int32_t type;
    union {
        sock_addr single;
        struct { sock_addr from; sock_addr to; } range;
    } address;
} sock_addr_info;

typedef struct {
    uint32_t local_redirect_pid;
    uint8_t protocol;
    sock_addr proxy_addr;
    sock_addr_info proxy_target;
} proxy_info;

typedef struct {
    char host_name[1024 + 1];
    uint16_t port;
    char user_name[32];
    char user_password[1024];
    uint32_t alive_interval_sec;
    uint32_t alive_count_max;
    uint32_t ssh_server_connection_timeout_sec;
    uint32_t ssh_packet_read_timeout_sec;
} server_info;

typedef struct {
    char identity_file_path[260];
    char certificate_file_path[260];
} identity_file_info;

typedef struct {
    int32_t ssh_status_type;
    int32_t ssh_error;
} status_info;

typedef struct {
    char process_name[260];
    sock_addr remote_address;
    sock_addr forward_address;
} log_info;

typedef void (*status_callback)(status_info *status, int *context);
typedef void (*log_callback)(log_info *log, int *context);

static server_info server;
static int server_registered;
static identity_file_info identity_files[MAX_IDENTITY_FILE_COUNT];
static int identity_file_count;
static proxy_info forwards[MAX_FORWARD_COUNT];
static int forward_count;
static status_info status = { SSH_STATUS_STOPPED, SSH_ERROR_NO_ERROR };
static status_callback on_status;
static int status_context;
static log_callback on_log;
static int log_context;

uint32_t dordavel_ssh_callback_initialize(void)
{
    on_status = NULL;
    on_log = NULL;
    return 0;
}

uint32_t dordavel_ssh_callback_finalize(void)
{
    on_status = NULL;
    on_log = NULL;
    return 0;
}

uint32_t dordavel_ssh_status_callback_register(status_callback callback, int *context)
{
    on_status = callback;
    status_context = context ? *context : 0;
    return 0;
}

uint32_t dordavel_ssh_log_callback_register(log_callback callback, int *context)
{
    on_log = callback;
    log_context = context ? *context : 0;
    return 0;
}

uint32_t dordavel_ssh_server_register(server_info *info)
{
    server = *info;
    server_registered = 1;
    return 0;
}

uint32_t dordavel_ssh_server_unregister(void)
{
    memset(&server, 0, sizeof(server));
    server_registered = 0;
    return 0;
}

uint32_t dordavel_ssh_add_identity_file_info(identity_file_info *info)
{
    if (identity_file_count == MAX_IDENTITY_FILE_COUNT)
        return ERROR_NOT_ENOUGH_MEMORY;
    identity_files[identity_file_count++] = *info;
    return 0;
}

uint32_t dordavel_ssh_clear_identity_file_info(void)
{
    identity_file_count = 0;
    return 0;
}

uint32_t dordavel_ssh_add_local_forward_info(proxy_info *info)
{
    if (forward_count == MAX_FORWARD_COUNT)
        return ERROR_NOT_ENOUGH_MEMORY;
    forwards[forward_count++] = *info;
    return 0;
}

/* Removes the rules with the same protocol and target as the given part. */
uint32_t dordavel_ssh_remove_local_forward_info(proxy_info *part)
{
    int kept = 0;
    for (int i = 0; i < forward_count; i++) {
        if (forwards[i].protocol != part->protocol
            || memcmp(&forwards[i].proxy_target, &part->proxy_target, sizeof(sock_addr_info)) != 0)
            forwards[kept++] = forwards[i];
    }
    forward_count = kept;
    return 0;
}

uint32_t dordavel_ssh_clear_local_forward_info(void)
{
    forward_count = 0;
    return 0;
}

static void set_status(int32_t type, int32_t error)
{
    status.ssh_status_type = type;
    status.ssh_error = error;
    if (on_status) {
        status_info reported = status;
        int context = status_context;
        on_status(&reported, &context);
    }
}

uint32_t dordavel_ssh_start(void)
{
    if (server_registered)
        set_status(SSH_STATUS_RUNNING, SSH_ERROR_NO_ERROR);
    else
        set_status(SSH_STATUS_STOPPED, SSH_ERROR_EMPTY_SERVER_INFO);
    return 0;
}

uint32_t dordavel_ssh_stop(void)
{
    set_status(SSH_STATUS_STOPPED, SSH_ERROR_NO_ERROR);
    return 0;
}

uint32_t dordavel_ssh_get_status_info(status_info *info)
{
    *info = status;
    return 0;
}

/*
 * Family 2 (IPv4) gives "a.b.c.d:port", family 23 (IPv6, as on Windows) "[address]:port"; the
 * port is in network order. When *output_cch is too small for the text and its terminating zero,
 * the size needed goes into *output_cch and the result is ERROR_INSUFFICIENT_BUFFER.
 */
uint32_t dordavel_ssh_convert_sock_addr_to_string(char *output, uint32_t *output_cch, sock_addr *addr)
{
    char address[INET6_ADDRSTRLEN];
    char text[INET6_ADDRSTRLEN + 16];
    uint16_t family, port;

    memcpy(&family, addr->bytes, 2);
    memcpy(&port, addr->bytes + 2, 2);

    if (family == 2) {
        inet_ntop(AF_INET, addr->bytes + 4, address, sizeof(address));
        snprintf(text, sizeof(text), "%s:%u", address, ntohs(port));
    } else if (family == 23) {
        /* SOCKADDR_IN6: family, port, flowinfo, then the 16-byte address */
        inet_ntop(AF_INET6, addr->bytes + 8, address, sizeof(address));
        snprintf(text, sizeof(text), "[%s]:%u", address, ntohs(port));
    } else {
        return ERROR_INVALID_PARAMETER;
    }

    uint32_t needed = (uint32_t)strlen(text) + 1;
    if (*output_cch < needed) {
        *output_cch = needed;
        return ERROR_INSUFFICIENT_BUFFER;
    }
    memcpy(output, text, needed);
    return 0;
}

uint32_t dordavel_get_process_status_info(uint32_t *process_status, uint32_t timeout)
{
    (void)timeout;
    *process_status = PROCESS_STATUS_RUNNING;
    return 0;
}
