/* STAND-IN for the Ethernet HD camera: the stand-in camera of camera.c behind a TCP
 * listener on the command port (23), for the tests' own network namespace.
 * Usage: camera_tcp [port]. A new connection replaces the one before it; the camera's
 * state lasts across connections, as a real camera's does. */
#include "camera.h"

#include <netinet/in.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

int main(int argc, char **argv)
{
    static camera cam;
    unsigned char buf[65536];
    struct sockaddr_in addr;
    int one = 1, client = -1;
    int listener = socket(AF_INET, SOCK_STREAM, 0);

    camera_init(&cam);
    memset(&addr, 0, sizeof addr);
    addr.sin_family = AF_INET;
    addr.sin_port = htons(argc > 1 ? atoi(argv[1]) : 23);
    addr.sin_addr.s_addr = htonl(INADDR_ANY);
    setsockopt(listener, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    if (bind(listener, (struct sockaddr *)&addr, sizeof addr) < 0 || listen(listener, 4) < 0) {
        perror("camera_tcp");
        return 1;
    }
    for (;;) {
        struct pollfd fds[2] = {{listener, POLLIN, 0}, {client, POLLIN, 0}};
        if (poll(fds, client < 0 ? 1 : 2, -1) < 0)
            return 1;
        if (fds[0].revents & POLLIN) {
            if (client >= 0)
                close(client);
            client = accept(listener, NULL, NULL);
            camera_reset_io(&cam);
            continue;
        }
        if (client >= 0 && fds[1].revents) {
            ssize_t n = recv(client, buf, sizeof buf, 0);
            if (n <= 0) {
                close(client);
                client = -1;
                continue;
            }
            camera_input(&cam, buf, (size_t)n);
            while ((n = (ssize_t)camera_output(&cam, buf, sizeof buf)) > 0)
                if (send(client, buf, (size_t)n, MSG_NOSIGNAL) < 0)
                    break;
        }
    }
}
