/*
 * A plain stand-in for the game (SSFIV.exe): a native process named SSFIV, built non-PIE so its
 * image sits at 0x400000 like the game's. It maps read-write memory over every address
 * SF4Memory uses (game data and the code bytes it patches), lays the pointer skeleton its chains
 * walk with every field zeroed, ticks the frame counter at 60 Hz and, when a display is there,
 * shows a window titled SSFIVAE. It plays nothing itself: game values are written by whoever
 * plays the game.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/mman.h>
#include <sys/personality.h>
#include <unistd.h>
#include <time.h>
#include <X11/Xlib.h>

#define IMAGE 0x400000u
#define BASE (IMAGE + 0x6f40u)          /* SF4Memory.BaseAddress */
#define MEMORY 0x500000u                /* lowest patched code byte is 0x51013D */
#define HEAP 0xD00000u                  /* above the highest fixed address, BASE + 0x8B1A9C */
#define END 0x2000000u
#define BLOCK 0x10000u                  /* one game structure; the largest reach is 0x8430 */

#define U32(a) (*(volatile uint32_t *)(uintptr_t)(a))

static uint32_t next = HEAP;

/* Makes sure the 32-bit pointer at address points at a structure, and returns it. */
static uint32_t pointer(uint32_t address)
{
    if (!U32(address)) {
        U32(address) = next;
        next += BLOCK;
    }
    return U32(address);
}

/* Lays a chain the way SF4Memory follows it: the root pointer, then a pointer at every offset but the last. */
static void chain(uint32_t root, int count, const uint32_t *offsets)
{
    uint32_t p = pointer(root);
    for (int i = 0; i < count - 1; i++)
        p = pointer(p + offsets[i]);
}

#define CHAIN(root, ...) chain(root, sizeof((uint32_t[]){ __VA_ARGS__ }) / 4, (uint32_t[]){ __VA_ARGS__ })

static void lay_skeleton(void)
{
    const uint32_t stats = BASE + 0x6A0E8C;
    CHAIN(BASE + 0x6A0E9C, 0x130, 0);                               /* camera */
    CHAIN(BASE + 0x6A0E90, 0x130);                                  /* combo counter */
    CHAIN(BASE + 0x695498 + 0xAE00, 0x32C);                         /* camera lock on pause */
    CHAIN(BASE + 0x6A0EC4, 0x0);                                    /* match info */
    CHAIN(BASE + 0x8B1A9C, 0x14, 0x4, 0x44, 0x528);                 /* lobby kick slot */
    CHAIN(BASE + 0x680640, 0x0, 0x478, 0x0);                        /* lobby Steam IDs */
    CHAIN(BASE + 0x67FAFC, 0x0, 0x6B0);                             /* lobby owner */
    for (uint32_t slot = 0x8; slot <= 0xC; slot += 4) {
        CHAIN(stats, slot, 0xB0, 0x18);                             /* animation */
        for (uint32_t list = 0x130; list <= 0x13C; list += 4)
            CHAIN(stats, slot, list, 0x0, 0x0, 0x0);                /* proximity, hit, grab, palm boxes */
        CHAIN(stats + 0x1C, slot, 0x90, 0x0, 0x0, 0x0);             /* projectile proximity boxes */
        CHAIN(stats + 0x1C, slot, 0x90, 0x0, 0xF8, 0x1B0);          /* knife and kunai boxes */
        CHAIN(stats + 0x1C, slot, 0x98, 0x0, 0xF8, 0x1B0);          /* fireball boxes */
        CHAIN(stats + 0x1C, slot, 0x94, 0x20);                      /* other active boxes */
        CHAIN(stats + 0x1C, slot, 0x9C, 0x20);                      /* active projectile boxes */
        CHAIN(stats + 0x20, slot, 0x1594, 4);                       /* charge */
        CHAIN(stats - 0x56A0, slot, 0x138, 0x0, 0x1F8, 0x1B0);      /* yoga flame boxes */
    }
    CHAIN(BASE + 0x6A0EB0, 0x28);                                   /* frame counter, laid last: the skeleton is ready */
}

static void *tick(void *unused)
{
    uint32_t counter = U32(BASE + 0x6A0EB0) + 0x28;
    struct timespec at;
    clock_gettime(CLOCK_MONOTONIC, &at);
    for (;;) {
        at.tv_nsec += 1000000000L / 60;
        if (at.tv_nsec >= 1000000000L) {
            at.tv_nsec -= 1000000000L;
            at.tv_sec++;
        }
        clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &at, NULL);
        U32(counter)++;
    }
    return NULL;
}

int main(int argc, char **argv)
{
    /* A randomised heap may start inside the game memory: run once more without randomisation,
     * through the program's own path so the process keeps its name. */
    char self[4096];
    ssize_t length = readlink("/proc/self/exe", self, sizeof self - 1);
    if (length > 0 && !(personality(0xffffffff) & ADDR_NO_RANDOMIZE)
        && personality(personality(0xffffffff) | ADDR_NO_RANDOMIZE) != -1) {
        self[length] = 0;
        execv(self, argv);
    }
    if (mmap((void *)(uintptr_t)MEMORY, END - MEMORY, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0)
        != (void *)(uintptr_t)MEMORY) {
        fprintf(stderr, "SSFIV: cannot map the game memory at 0x%x: %d\n", MEMORY, errno);
        return 1;
    }
    lay_skeleton();

    pthread_t ticker;
    pthread_create(&ticker, NULL, tick, NULL);

    Display *display = XOpenDisplay(NULL);
    if (!display) {
        pthread_join(ticker, NULL);
        return 0;
    }
    Window window = XCreateSimpleWindow(display, DefaultRootWindow(display), 0, 0, 640, 480, 0, 0, BlackPixel(display, DefaultScreen(display)));
    XStoreName(display, window, "SSFIVAE");
    XSelectInput(display, window, StructureNotifyMask | KeyPressMask | KeyReleaseMask | ButtonPressMask | ExposureMask);
    XMapWindow(display, window);
    for (;;) {
        XEvent event;
        XNextEvent(display, &event);
        /* Like the game once started, the window takes the keyboard focus. */
        if (event.type == MapNotify)
            XSetInputFocus(display, window, RevertToParent, CurrentTime);
    }
}
