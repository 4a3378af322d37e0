/*
 * Stand-in for wininet.dll's InternetCheckConnection under Mono (loaded as libwininet.so through
 * LD_LIBRARY_PATH): answers whether a TCP connection opens to the URL's host and port, or to the
 * proxy that http_proxy names when it is set.
 */
#include <netdb.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

int InternetCheckConnection(const char *lpszUrl, int dwFlags, int dwReserved)
{
    char host[256] = "", port[16] = "80";
    const char *url = getenv("http_proxy"), *p;
    struct addrinfo hints = {0}, *res, *ai;
    int ok = 0;
    if (url == NULL || *url == '\0')
        url = lpszUrl;
    if (url == NULL)
        return 0;
    if ((p = strstr(url, "://")) != NULL)
    {
        if (strncmp(url, "https", 5) == 0)
            strcpy(port, "443");
        url = p + 3;
    }
    sscanf(url, "%255[^:/]:%15[0-9]", host, port);
    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(host, port, &hints, &res) != 0)
        return 0;
    for (ai = res; ai != NULL && !ok; ai = ai->ai_next)
    {
        int s = socket(ai->ai_family, ai->ai_socktype, ai->ai_protocol);
        if (s < 0)
            continue;
        ok = connect(s, ai->ai_addr, ai->ai_addrlen) == 0;
        close(s);
    }
    freeaddrinfo(res);
    return ok;
}
