/* Stand-in for TestUP.dll, the USB licence key library behind UPLIB.UP_SDK. No key is ever
 * present here, so every call refuses with USBHK_NOT_FOUND. */
#define USBHK_NOT_FOUND 3

int UserFunc30(void *a, void *b, unsigned short c, unsigned int d) { (void)a; (void)b; (void)c; (void)d; return USBHK_NOT_FOUND; }
int UserFunc43(void *a, void *b) { (void)a; (void)b; return USBHK_NOT_FOUND; }
int UserFunc13(void *a, void *b, void *c, void *d) { (void)a; (void)b; (void)c; (void)d; return USBHK_NOT_FOUND; }
int UserFunc25(void *a, void *b, void *c, void *d) { (void)a; (void)b; (void)c; (void)d; return USBHK_NOT_FOUND; }
int UserFunc15(void *a, void *b, void *c, void *d, void *e) { (void)a; (void)b; (void)c; (void)d; (void)e; return USBHK_NOT_FOUND; }
int UserFunc03(void *a, void *b, void *c, void *d) { (void)a; (void)b; (void)c; (void)d; return USBHK_NOT_FOUND; }
