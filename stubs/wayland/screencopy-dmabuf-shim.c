/*
 * Part of the stand-in for a Wayland desktop (stubs/wayland), not of Lorsania: an LD_PRELOAD
 * shim for xdg-desktop-portal-wlr. With no GPU, wlroots renders with pixman and its screencopy
 * frames never send a linux_dmabuf event, so xdg-desktop-portal-wlr 0.7 finds no valid format
 * and fails ScreenCast Start. This shim answers each shared-memory `buffer` event of a
 * zwlr_screencopy_frame_v1 with a matching `linux_dmabuf` event; the portal then falls back to a
 * shared-memory stream. Built with gcc by start.sh.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <string.h>

struct wl_proxy;
const char *wl_proxy_get_class(struct wl_proxy *proxy);

/* zwlr_screencopy_frame_v1_listener, version 3. */
struct frame_listener {
    void (*buffer)(void *, struct wl_proxy *, uint32_t, uint32_t, uint32_t, uint32_t);
    void (*flags)(void *, struct wl_proxy *, uint32_t);
    void (*ready)(void *, struct wl_proxy *, uint32_t, uint32_t, uint32_t);
    void (*failed)(void *, struct wl_proxy *);
    void (*damage)(void *, struct wl_proxy *, uint32_t, uint32_t, uint32_t, uint32_t);
    void (*linux_dmabuf)(void *, struct wl_proxy *, uint32_t, uint32_t, uint32_t);
    void (*buffer_done)(void *, struct wl_proxy *);
};

/* The portal adds the same listener and data to every frame, so a few slots are enough. */
struct wrap { const struct frame_listener *orig; void *data; };
static struct wrap wraps[16];
static int wrap_count;

static void on_buffer(void *d, struct wl_proxy *f, uint32_t format, uint32_t w, uint32_t h, uint32_t stride)
{
    struct wrap *x = d;
    x->orig->buffer(x->data, f, format, w, h, stride);
    /* wl_shm codes its two 32-bit formats 0 (ARGB8888) and 1 (XRGB8888); the rest are DRM fourccs. */
    uint32_t fourcc = format == 0 ? 0x34325241 : format == 1 ? 0x34325258 : format;
    if (x->orig->linux_dmabuf)
        x->orig->linux_dmabuf(x->data, f, fourcc, w, h);
}

static void on_flags(void *d, struct wl_proxy *f, uint32_t flags)
{ struct wrap *x = d; if (x->orig->flags) x->orig->flags(x->data, f, flags); }

static void on_ready(void *d, struct wl_proxy *f, uint32_t hi, uint32_t lo, uint32_t ns)
{ struct wrap *x = d; if (x->orig->ready) x->orig->ready(x->data, f, hi, lo, ns); }

static void on_failed(void *d, struct wl_proxy *f)
{ struct wrap *x = d; if (x->orig->failed) x->orig->failed(x->data, f); }

static void on_damage(void *d, struct wl_proxy *f, uint32_t px, uint32_t py, uint32_t w, uint32_t h)
{ struct wrap *x = d; if (x->orig->damage) x->orig->damage(x->data, f, px, py, w, h); }

static void on_dmabuf(void *d, struct wl_proxy *f, uint32_t format, uint32_t w, uint32_t h)
{ struct wrap *x = d; if (x->orig->linux_dmabuf) x->orig->linux_dmabuf(x->data, f, format, w, h); }

static void on_done(void *d, struct wl_proxy *f)
{ struct wrap *x = d; if (x->orig->buffer_done) x->orig->buffer_done(x->data, f); }

static const struct frame_listener wrapped = { on_buffer, on_flags, on_ready, on_failed, on_damage, on_dmabuf, on_done };

int wl_proxy_add_listener(struct wl_proxy *proxy, void (**implementation)(void), void *data)
{
    static int (*real)(struct wl_proxy *, void (**)(void), void *);
    if (!real)
        real = (int (*)(struct wl_proxy *, void (**)(void), void *))dlsym(RTLD_NEXT, "wl_proxy_add_listener");
    if (strcmp(wl_proxy_get_class(proxy), "zwlr_screencopy_frame_v1") != 0)
        return real(proxy, implementation, data);

    const struct frame_listener *orig = (const struct frame_listener *)implementation;
    struct wrap *slot = NULL;
    for (int i = 0; i < wrap_count && !slot; i++)
        if (wraps[i].orig == orig && wraps[i].data == data)
            slot = &wraps[i];
    if (!slot) {
        if (wrap_count == 16)
            return real(proxy, implementation, data);
        slot = &wraps[wrap_count++];
        slot->orig = orig;
        slot->data = data;
    }
    return real(proxy, (void (**)(void))&wrapped, slot);
}
