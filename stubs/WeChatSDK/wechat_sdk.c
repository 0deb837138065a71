/* Stand-in for the iOS WeChat SDK glue that WeChatBinding reaches through [DllImport("__Internal")].
 * Built with gcc into lib__Internal.so beside the game (.NET looks for that name on Linux).
 * It keeps the registration, reports the app as installed and supported, and prints each registration and share it
 * receives; it also keeps those lines, which wechat_sdk_received hands back (a test reads what the SDK was given). */
#include <stdarg.h>
#include <stdio.h>
#include <string.h>

/* _init is also the ELF start-up symbol: the library is linked with -nostartfiles and its own init (wechat_sdk_load). */
void wechat_sdk_load(void) {}

static char app_id[128];
static char listener[128];
static char received[8192], answer[8192];

/* Prints a line of what a call received and keeps it for wechat_sdk_received. */
static void got(const char *format, ...) {
    size_t n = strlen(received);
    va_list args;
    va_start(args, format);
    vsnprintf(received + n, sizeof received - n, format, args);
    va_end(args);
    printf("WeChatSDK %s", received + n);
    fflush(stdout);
}
#define S(s) ((s) ? (s) : "")
#define TO(timeline) ((timeline) ? "timeline" : "session")

/* The lines received since it was last asked, one a call. */
const char *wechat_sdk_received(void) { strcpy(answer, received); received[0] = 0; return answer; }

void _init(const char *wechatAppId, const char *listenerGameObject) {
    strncpy(app_id, S(wechatAppId), sizeof app_id - 1);
    strncpy(listener, S(listenerGameObject), sizeof listener - 1);
    got("registered app %s, listener %s\n", app_id, listener);
}
int _isWXAppInstalled(void) { return 1; }
int _isWXAppSupportApi(void) { return 1; }
void _openWXAppOnAppStore(void) { printf("WeChatSDK open app store page\n"); fflush(stdout); }
int _openWXApp(void) { printf("WeChatSDK open app\n"); fflush(stdout); return 1; }
void __shareTextContent(const char *text, int timeline) { got("share text to %s: %s\n", TO(timeline), S(text)); }
void __shareImageContent(const char *thumb, const char *content, int timeline) {
    got("share image to %s: %s | %s\n", TO(timeline), S(thumb), S(content));
}
void __shareMusicContent(const char *title, const char *desc, const char *thumb, const char *url, const char *dataUrl, int timeline) {
    got("share music to %s: %s | %s | %s | %s | %s\n", TO(timeline), S(title), S(desc), S(thumb), S(url), S(dataUrl));
}
void __shareVideoContent(const char *title, const char *desc, const char *thumb, const char *url, int timeline) {
    got("share video to %s: %s | %s | %s | %s\n", TO(timeline), S(title), S(desc), S(thumb), S(url));
}
void __shareNewsContent(const char *title, const char *desc, const char *thumb, const char *url, int timeline) {
    got("share news to %s: %s | %s | %s | %s\n", TO(timeline), S(title), S(desc), S(thumb), S(url));
}
void __shareNonGifContent(const char *thumb, const char *content, int timeline) {
    got("share image to %s: %s | %s\n", TO(timeline), S(thumb), S(content));
}
void __shareGifContent(const char *thumb, const char *content, int timeline) {
    got("share gif to %s: %s | %s\n", TO(timeline), S(thumb), S(content));
}
