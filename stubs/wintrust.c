/*
 * Stand-in for wintrust.dll's WinVerifyTrust, which Mono lacks: CertificateUtility calls it to check a file's
 * Authenticode signature. This one reads the file path from the WINTRUST_FILE_INFO (UTF-16) and runs
 * "osslsigncode verify -in <file> -CAfile <bundle>", with the CA bundle named by env WINTRUST_CAFILE, else the
 * system's. It returns 0 when the signature verifies, and TRUST_E_SUBJECT_NOT_TRUSTED otherwise.
 * Built into libwintrust.so beside the assemblies that call it, where Mono finds it.
 */
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <sys/wait.h>
#include <unistd.h>

#define TRUST_E_SUBJECT_NOT_TRUSTED ((int32_t)0x800B0004)
#define WTD_CHOICE_FILE 1

typedef struct {
    int32_t cbStruct;
    const uint16_t *pcwszFilePath;
    void *hFile;
    void *pgKnownSubject;
} WINTRUST_FILE_INFO;

typedef struct {
    int32_t cbStruct;
    void *pPolicyCallbackData;
    void *pSIPClientData;
    int32_t dwUIChoice;
    int32_t fdwRevocationChecks;
    int32_t dwUnionChoice;
    WINTRUST_FILE_INFO *pFile;
} WINTRUST_DATA;

/* UTF-16 to UTF-8; the caller frees the result. */
static char *to_utf8(const uint16_t *text)
{
    size_t length = 0;
    while (text[length]) {
        length++;
    }
    char *result = malloc(length * 3 + 1), *out = result;
    for (size_t i = 0; i < length; i++) {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        }
        if (c < 0x80) {
            *out++ = (char)c;
        } else if (c < 0x800) {
            *out++ = (char)(0xC0 | c >> 6);
            *out++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *out++ = (char)(0xE0 | c >> 12);
            *out++ = (char)(0x80 | (c >> 6 & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        } else {
            *out++ = (char)(0xF0 | c >> 18);
            *out++ = (char)(0x80 | (c >> 12 & 0x3F));
            *out++ = (char)(0x80 | (c >> 6 & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *out = 0;
    return result;
}

int32_t WinVerifyTrust(void *hwnd, const void *action, WINTRUST_DATA *data)
{
    (void)hwnd;
    (void)action;
    if (!data || data->dwUnionChoice != WTD_CHOICE_FILE || !data->pFile || !data->pFile->pcwszFilePath) {
        return TRUST_E_SUBJECT_NOT_TRUSTED;
    }

    const char *bundle = getenv("WINTRUST_CAFILE");
    if (!bundle || !*bundle) {
        bundle = "/etc/ssl/certs/ca-certificates.crt";
    }

    char *path = to_utf8(data->pFile->pcwszFilePath);
    int status = -1;
    pid_t child = fork();
    if (child == 0) {
        int devnull = open("/dev/null", O_WRONLY);
        dup2(devnull, STDOUT_FILENO);
        dup2(devnull, STDERR_FILENO);
        execlp("osslsigncode", "osslsigncode", "verify", "-in", path, "-CAfile", bundle, (char *)NULL);
        _exit(127);
    }
    if (child > 0) {
        while (waitpid(child, &status, 0) < 0) {
        }
    }
    free(path);

    return child > 0 && WIFEXITED(status) && WEXITSTATUS(status) == 0 ? 0 : TRUST_E_SUBJECT_NOT_TRUSTED;
}
