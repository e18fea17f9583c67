/*
 * Stand-in for the two Windows Sockets pieces that UdpSocket needs and Linux lacks.
 *  1. WSAJoinLeaf: joins the IPv4 multicast group named in the sockaddr (IP_ADD_MEMBERSHIP).
 *  2. An ioctl interposer: Mono hands IOControl(SIO_UDP_CONNRESET) straight to ioctl, which
 *     Linux refuses. That one code is accepted (an unconnected UDP socket on Linux already
 *     ignores ICMP resets); every other code goes to the real ioctl.
 * Build: gcc -shared -fPIC -Wl,-soname,libWs2_32.so -o stubs/libWs2_32.so stubs/ws2_32.c -ldl
 * Run with LD_PRELOAD=<absolute path>/stubs/libWs2_32.so.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <stdint.h>
#include <netinet/in.h>
#include <sys/socket.h>

#define SIO_UDP_CONNRESET 0x9800000CU

intptr_t WSAJoinLeaf(intptr_t s, const struct sockaddr_in *name, int namelen,
                     void *callerData, void *calleeData, void *sqos, void *gqos, int flags)
{
    struct ip_mreq mreq;
    mreq.imr_multiaddr = name->sin_addr;
    mreq.imr_interface.s_addr = htonl(INADDR_ANY);
    if (setsockopt((int)s, IPPROTO_IP, IP_ADD_MEMBERSHIP, &mreq, sizeof(mreq)) != 0)
        return -1;
    return s;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);

    if ((unsigned int)request == SIO_UDP_CONNRESET)
        return 0;
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    return real_ioctl(fd, request, arg);
}
