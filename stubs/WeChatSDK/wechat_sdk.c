/* Stand-in for the iOS WeChat SDK glue that WeChatBinding reaches through [DllImport("__Internal")].
 * Built with gcc into lib__Internal.so beside the game (.NET looks for that name on Linux).
 * It keeps the registration, reports the app as installed and supported, and prints each share it receives. */
#include <stdio.h>
#include <string.h>

/* _init is also the ELF start-up symbol: the library is linked with -nostartfiles and its own init (wechat_sdk_load). */
void wechat_sdk_load(void) {}

static char app_id[128];
static char listener[128];

static void shared(const char *kind, const char *a, const char *b, const char *c, int timeline) {
    printf("WeChatSDK share %s to %s: %s | %s | %s\n", kind, timeline ? "timeline" : "session",
           a ? a : "", b ? b : "", c ? c : "");
    fflush(stdout);
}

void _init(const char *wechatAppId, const char *listenerGameObject) {
    strncpy(app_id, wechatAppId ? wechatAppId : "", sizeof app_id - 1);
    strncpy(listener, listenerGameObject ? listenerGameObject : "", sizeof listener - 1);
    printf("WeChatSDK registered app %s, listener %s\n", app_id, listener);
    fflush(stdout);
}
int _isWXAppInstalled(void) { return 1; }
int _isWXAppSupportApi(void) { return 1; }
void _openWXAppOnAppStore(void) { printf("WeChatSDK open app store page\n"); fflush(stdout); }
int _openWXApp(void) { printf("WeChatSDK open app\n"); fflush(stdout); return 1; }
void __shareTextContent(const char *text, int timeline) { shared("text", text, 0, 0, timeline); }
void __shareImageContent(const char *thumb, const char *content, int timeline) { shared("image", thumb, content, 0, timeline); }
void __shareMusicContent(const char *title, const char *desc, const char *thumb, const char *url, const char *dataUrl, int timeline) {
    shared("music", title, desc, url, timeline); (void)thumb; (void)dataUrl;
}
void __shareVideoContent(const char *title, const char *desc, const char *thumb, const char *url, int timeline) {
    shared("video", title, desc, url, timeline); (void)thumb;
}
void __shareNewsContent(const char *title, const char *desc, const char *thumb, const char *url, int timeline) {
    shared("news", title, desc, url, timeline); (void)thumb;
}
void __shareNonGifContent(const char *thumb, const char *content, int timeline) { shared("image", thumb, content, 0, timeline); }
void __shareGifContent(const char *thumb, const char *content, int timeline) { shared("gif", thumb, content, 0, timeline); }
